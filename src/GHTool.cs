using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Static helpers: number and time texts, string formatting, dictionary reads with conversion,
/// enum parsing and the small tweens built on LeanTween.
/// </summary>
public static class GHTool
{
	const float UI_MOVE_TIME = 0.3f;

	//*************** Strings ***************
	/// <summary>
	/// Replaces {0}, {1}... with the arguments. Braces without a matching argument stay as they are.
	/// </summary>
	public static string Format(this string format, params object[] args)
	{
		if (format == null) return string.Empty;
		if (args == null) return format;
		for (int i = 0; i < args.Length; i++)
		{
			format = format.Replace("{" + i + "}", args[i] == null ? string.Empty : Convert.ToString(args[i], CultureInfo.InvariantCulture));
		}
		return format;
	}

	public static string ReplaceStringInString(this string text, string oldValue, string newValue)
	{
		if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue)) return text ?? string.Empty;
		return text.Replace(oldValue, newValue ?? string.Empty);
	}

	/// <summary>
	/// Short form of a number: below 1000 the number itself (one decimal, two with showDecimals),
	/// then K, M, B, T and aa, ab ... az, ba ... with one (or two) decimals, always rounded down.
	/// </summary>
	public static string ShowDoubleInShortString(this double value, bool showDecimals = false)
	{
		if (double.IsNaN(value) || double.IsInfinity(value)) return value.ToString(CultureInfo.InvariantCulture);
		if (value < 0) return "-" + ShowDoubleInShortString(-value, showDecimals);
		int decimals = showDecimals ? 2 : 1;
		double factor = Math.Pow(10, decimals);
		if (value < 1000)
		{
			return (Math.Floor(value * factor + 1e-6) / factor).ToString(showDecimals ? "0.##" : "0.#", CultureInfo.InvariantCulture);
		}
		int tier = (int)Math.Floor(Math.Log10(value) / 3);
		double scaled = value / Math.Pow(1000, tier);
		if (scaled >= 1000) { tier++; scaled /= 1000; }
		else if (scaled < 1) { tier--; scaled *= 1000; }
		scaled = Math.Floor(scaled * factor + 1e-6) / factor;
		return scaled.ToString("F" + decimals, CultureInfo.InvariantCulture) + GetNumberSuffix(tier);
	}

	static string GetNumberSuffix(int tier)
	{
		switch (tier)
		{
		case 0: return string.Empty;
		case 1: return "K";
		case 2: return "M";
		case 3: return "B";
		case 4: return "T";
		}
		int index = tier - 5;
		return string.Empty + (char)('a' + index / 26 % 26) + (char)('a' + index % 26);
	}

	/// <summary>
	/// hh:mm:ss with the total hours; a negative span shows 00:00:00.
	/// </summary>
	public static string ShowTimeSpanHoursMinutesSeconds(TimeSpan timeSpan)
	{
		if (timeSpan < TimeSpan.Zero) timeSpan = TimeSpan.Zero;
		return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
	}

	//*************** Enums ***************
	public static string GetEnumString(this Enum value)
	{
		return value == null ? string.Empty : value.ToString();
	}

	/// <summary>
	/// Parses an enum name (or number); anything else gives the enum's default (its first value).
	/// </summary>
	public static T GetEnum<T>(this string text) where T : struct
	{
		T result;
		if (!string.IsNullOrEmpty(text) && Enum.TryParse<T>(text.Trim(), true, out result)) return result;
		return default(T);
	}

	//*************** Dictionaries ***************
	public static T GetValueOrDefault<T>(string key, Dictionary<string, object> dict, T defaultValue)
	{
		object value;
		T result;
		if (dict != null && key != null && dict.TryGetValue(key, out value) && value.TryConvert<T>(out result)) return result;
		return defaultValue;
	}

	/// <summary>
	/// The value as T, or an empty T (a new list or dictionary, "" for strings, default otherwise).
	/// </summary>
	public static T GetValueOrEmpty<T>(string key, Dictionary<string, object> dict)
	{
		object value;
		T result;
		if (dict != null && key != null && dict.TryGetValue(key, out value) && value.TryConvert<T>(out result)) return result;
		return GetEmpty<T>();
	}

	public static T GetEmpty<T>()
	{
		if (typeof(T) == typeof(string)) return (T)(object)string.Empty;
		if (!typeof(T).IsValueType && !typeof(T).IsAbstract && typeof(T).GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance<T>();
		return default(T);
	}

	public static string GetStringFromDict(string key, Dictionary<string, object> dict)
	{
		return GetValueOrEmpty<string>(key, dict);
	}

	public static List<T> ParseJsonToList<T>(string json)
	{
		List<T> result = new List<T>();
		List<object> list = string.IsNullOrEmpty(json) ? null : MiniJSON.Json.Deserialize(json) as List<object>;
		if (list == null) return result;
		foreach (object item in list)
		{
			T converted;
			if (item.TryConvert<T>(out converted)) result.Add(converted);
		}
		return result;
	}

	/// <summary>
	/// Converts a boxed value (as read from JSON, a save file or a CSV cell) to T. Returns false and
	/// default(T) when it can't.
	/// </summary>
	public static bool TryConvert<T>(this object value, out T result)
	{
		object converted;
		if (TryConvert(value, typeof(T), out converted))
		{
			result = (T)converted;
			return true;
		}
		result = default(T);
		return false;
	}

	public static bool TryConvert(object value, Type type, out object result)
	{
		result = null;
		if (value == null) return false;
		type = Nullable.GetUnderlyingType(type) ?? type;
		if (type.IsInstanceOfType(value))
		{
			result = value;
			return true;
		}
		CultureInfo inv = CultureInfo.InvariantCulture;
		string text = value as string;
		try
		{
			if (type == typeof(string))
			{
				IFormattable formattable = value as IFormattable;
				result = formattable != null && !(value is Enum) ? formattable.ToString(value is DateTime ? "o" : null, inv) : value.ToString();
				return true;
			}
			if (type.IsEnum)
			{
				if (text != null)
				{
					text = text.Trim();
					double number;
					if (double.TryParse(text, NumberStyles.Float, inv, out number)) return TryConvert(number, type, out result);
					if (!Enum.IsDefined(type, text))
					{
						foreach (string name in Enum.GetNames(type))
						{
							if (string.Equals(name, text, StringComparison.OrdinalIgnoreCase)) text = name;
						}
					}
					if (!Enum.IsDefined(type, text)) return false;
					result = Enum.Parse(type, text);
					return true;
				}
				if (IsNumber(value))
				{
					result = Enum.ToObject(type, Convert.ToInt64(value, inv));
					return true;
				}
				return false;
			}
			if (type == typeof(bool))
			{
				if (text != null)
				{
					bool flag;
					double number;
					if (bool.TryParse(text.Trim(), out flag)) { result = flag; return true; }
					if (double.TryParse(text, NumberStyles.Float, inv, out number)) { result = number != 0; return true; }
					return false;
				}
				if (IsNumber(value)) { result = Convert.ToDouble(value, inv) != 0; return true; }
				return false;
			}
			if (type == typeof(DateTime))
			{
				if (text != null)
				{
					DateTime date;
					long seconds;
					if (long.TryParse(text, NumberStyles.Integer, inv, out seconds)) return TryConvert(seconds, type, out result);
					if (!DateTime.TryParse(text, inv, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date)) return false;
					result = DateTime.SpecifyKind(date, DateTimeKind.Utc);
					return true;
				}
				if (IsNumber(value))
				{
					result = DateTimeOffset.FromUnixTimeMilliseconds((long)(Convert.ToDouble(value, inv) * 1000)).UtcDateTime;
					return true;
				}
				return false;
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				if (text != null)
				{
					double number;
					if (!double.TryParse(text, NumberStyles.Float, inv, out number)) return false;
					value = number;
				}
				if (value is bool) value = (bool)value ? 1 : 0;
				if (!IsNumber(value)) return false;
				if (type != typeof(double) && type != typeof(float) && type != typeof(decimal)) value = Math.Round(Convert.ToDouble(value, inv));
				result = Convert.ChangeType(value, type, inv);
				return true;
			}
			// Types with an implicit conversion (e.g. the obscured number types).
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				if (method.Name != "op_Implicit" || method.ReturnType != type) continue;
				Type parameterType = method.GetParameters()[0].ParameterType;
				object parameter;
				if (parameterType != type && TryConvert(value, parameterType, out parameter))
				{
					result = method.Invoke(null, new object[] { parameter });
					return true;
				}
			}
		}
		catch (Exception)
		{
			result = null;
		}
		return false;
	}

	static bool IsNumber(object value)
	{
		return value is int || value is long || value is double || value is float || value is decimal
			|| value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte;
	}

	//*************** Tweens ***************
	public static void MoveToLocal(GameObject gameObject, Vector3 to, float time, float delay, LeanTweenType easeType, Action onStart = null, Action onComplete = null)
	{
		LTDescr tween = LeanTween.moveLocal(gameObject, to, time).setEase(easeType);
		if (delay > 0) tween.setDelay(delay);
		if (onStart != null) tween.setOnStart(onStart);
		if (onComplete != null) tween.setOnComplete(onComplete);
	}

	public static void ScaleTo(GameObject gameObject, Vector3 to, float time)
	{
		LeanTween.scale(gameObject, to, time);
	}

	/// <summary>
	/// Fades the object's sprite (or text) colour to the given colour.
	/// </summary>
	public static void FadeTo(GameObject gameObject, Color to, float time)
	{
		tk2dBaseSprite sprite = gameObject.GetComponent<tk2dBaseSprite>();
		TMPro.TextMeshPro text = gameObject.GetComponent<TMPro.TextMeshPro>();
		if (sprite == null && text == null) return;
		Color from = sprite != null ? sprite.color : text.color;
		LeanTween.value(gameObject, (float t) =>
		{
			if (sprite != null) sprite.color = Color.Lerp(from, to, t);
			else if (text != null) text.color = Color.Lerp(from, to, t);
		}, 0f, 1f, time);
	}

	/// <summary>
	/// Turns the object from one set of Euler angles to another over the time. A rotation still
	/// running on the object is stopped first.
	/// </summary>
	public static void Rotate(GameObject gameObject, Vector3 fromEuler, Vector3 toEuler, float time)
	{
		LeanTween.cancel(gameObject);
		Transform target = gameObject.transform;
		target.rotation = Quaternion.Euler(fromEuler);
		LeanTween.value(gameObject, (float t) =>
		{
			if (target != null) target.rotation = Quaternion.Euler(Vector3.Lerp(fromEuler, toEuler, t));
		}, 0f, 1f, time);
	}

	/// <summary>
	/// Moves a UI list into view (to its UILocationInfo's baked position) or out of view (one
	/// screen height below it).
	/// </summary>
	public static void MoveUI(GameObject gameObject, bool show, bool animate, Action onStart = null, Action onComplete = null)
	{
		UILocationInfo location = gameObject.GetComponent<UILocationInfo>();
		Vector3 shownPos = location != null ? location.GetBakedPosition() : gameObject.transform.position;
		float screenHeight = 20f;
		HUD hud = Singleton<HUD>.instance;
		if (hud != null && hud.HUDCamera != null) screenHeight = 2f * hud.HUDCamera.orthographicSize;
		Vector3 target = show ? shownPos : shownPos + Vector3.down * screenHeight;

		LeanTween.cancel(gameObject);
		if (onStart != null) onStart();
		if (!animate)
		{
			gameObject.transform.position = target;
			if (onComplete != null) onComplete();
			return;
		}
		Transform moved = gameObject.transform;
		Vector3 from = moved.position;
		LTDescr tween = LeanTween.value(gameObject, (float t) =>
		{
			if (moved != null) moved.position = Vector3.Lerp(from, target, t);
		}, 0f, 1f, UI_MOVE_TIME).setEase(LeanTweenType.easeOutSine);
		if (onComplete != null) tween.setOnComplete(onComplete);
	}

	/// <summary>
	/// Stops the tweens running on the object (and on its children with includeChildren).
	/// </summary>
	public static void StopAnimation(GameObject gameObject, bool includeChildren)
	{
		if (gameObject == null) return;
		LeanTween.cancel(gameObject);
		if (!includeChildren) return;
		for (int i = 0; i < gameObject.transform.childCount; i++)
		{
			StopAnimation(gameObject.transform.GetChild(i).gameObject, true);
		}
	}
}
