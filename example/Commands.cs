/*
 * Reads one text command per line and drives a running Unity scene with it: it taps buttons,
 * swipes, answers the open keyboard, prints the object tree, adds components and calls any public
 * member by reflection. Run splits the line with Split, dispatches on the first word and, after
 * most commands, advances the scene one frame. Every failure ends in Report, so one bad line never
 * stops the host. Argument words become typed values through Convert, which Bind uses for method
 * parameters and SetMember for fields, and results come back through PrintResult and Format. Types
 * are found by name through FindType, and live objects through Instance or the Scene lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;

namespace GameHost
{
	/// <summary>A command that can't run; its message is printed as "error: ...".</summary>
	public class HostError : Exception
	{
		public HostError(string message) : base(message) { }
	}

	/// <summary>The host's commands (see Program), one input line each.</summary>
	public static class Commands
	{
		/// <summary>Runs one command line; false once the host should quit.</summary>
		public static bool Run(string line)
		{
			// Any exception thrown below, including one from game code reached by reflection, goes
			// to Report, and Run still returns true so the host keeps reading lines.
			try
			{
				// A blank line gives no words, so reading words[0] throws and the catch below
				// reports it.
				List<string> words = Split(line);
				// rest is everything after the command word, trimmed, or null when the line is the
				// word alone; for example "show Main Camera" gives "Main Camera" as one name,
				// which words would have split in two.
				string rest = line.Trim().Length > words[0].Length ? line.Trim().Substring(words[0].Length).Trim() : null;
				switch (words[0])
				{
					case "quit": return false;
					case "tap": Tap(Arg(words, 1, "tap NAME")); break;
					case "swipe": Swipe(ToFloat(Arg(words, 1, "swipe X Y")), ToFloat(Arg(words, 2, "swipe X Y"))); break;
					// With no text, null is passed, which cancels the keyboard instead of typing.
					case "type": TypeText(rest == null ? null : Unquote(rest)); break;
					case "wait":
						// The seconds are turned into whole frames; for example "wait 1.5" gives
						// 45 frames.
						int frames = (int)Math.Round(ToFloat(Arg(words, 1, "wait SECONDS")) * 30f);
						// Frames run at 30 a second of real time, so the wall clock that dates are read from moves too.
						System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
						for (int i = 0; i < frames; i++)
						{
							Scene.Frame();
							// due is the time left until i + 1 frames of Scene.FrameTime have
							// passed since the start, so a late frame is made up by a shorter
							// sleep on the next instead of the delay adding up.
							int due = (int)((i + 1) * Scene.FrameTime * 1000 - clock.ElapsedMilliseconds);
							if (due > 0) System.Threading.Thread.Sleep(due);
						}
						// wait, show and add return here and skip the extra frame below; wait has
						// already run its own frames.
						return true;
					case "show": Show(rest); return true;
					case "add": Add(words); return true;
					case "call": Call(words); break;
					default: throw new HostError("unknown command " + words[0]);
				}
				// tap, swipe, type and call get one frame, so their effects are in the scene
				// before the next command reads it.
				Scene.Frame();
			}
			catch (Exception e)
			{
				Report(e);
			}
			return true;
		}

		/// <summary>
		/// A HostError prints only its message. Any other exception is unwrapped to its innermost
		/// cause, such as the one inside the wrapper that reflection's Invoke throws, and is
		/// printed with its type name and first stack frame.
		/// </summary>
		public static void Report(Exception e)
		{
			if (e is HostError)
			{
				Console.WriteLine("error: " + e.Message);
				return;
			}
			while (e.InnerException != null) e = e.InnerException;
			// Takes the first non-blank line of the stack trace, and drops the part in brackets
			// when there is no trace.
			string frame = (e.StackTrace ?? "").Split('\n').Select(s => s.Trim()).FirstOrDefault(s => s.Length > 0);
			Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message + (frame == null ? "" : " (" + frame + ")"));
		}

		static string Arg(List<string> words, int index, string usage)
		{
			// A missing argument prints the command's usage, such as "usage: tap NAME".
			if (index >= words.Count) throw new HostError("usage: " + usage);
			return words[index];
		}

		/// <summary>Splits on spaces (or on sep), keeping "quoted strings" and [lists] together (quotes kept).</summary>
		public static List<string> Split(string line, char sep = ' ')
		{
			// Quotes toggle quoted mode, and brackets change depth only outside quotes. A
			// separator splits only at the top level, and the quote and bracket characters stay in
			// the word. Pieces are trimmed and empty ones dropped; for example add Foo "My Obj"
			// list=[1, 2] gives add, Foo, "My Obj" and list=[1, 2]. With sep ' ' any whitespace
			// splits.
			List<string> words = new List<string>();
			StringBuilder word = new StringBuilder();
			bool quoted = false;
			int depth = 0;
			foreach (char c in line.Trim())
			{
				if (c == '"') quoted = !quoted;
				else if (!quoted && c == '[') depth++;
				else if (!quoted && c == ']') depth--;
				if ((sep == ' ' ? char.IsWhiteSpace(c) : c == sep) && !quoted && depth == 0)
				{
					if (word.ToString().Trim().Length > 0) words.Add(word.ToString().Trim());
					word.Clear();
				}
				else word.Append(c);
			}
			if (word.ToString().Trim().Length > 0) words.Add(word.ToString().Trim());
			return words;
		}

		static string Unquote(string s)
		{
			// Strips one pair of quotes only when both ends are quotes; a lone quote stays.
			return s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
		}

		static void Tap(string name)
		{
			// Each match is tried in turn, and the first that has a tap handler decides the
			// outcome.
			List<GameObject> found = Scene.FindAll(name, true);
			if (found.Count == 0) throw new HostError("no active object " + name);
			foreach (GameObject obj in found)
			{
				bool? fired = null;
				tk2dUIItem item = obj.GetComponent<tk2dUIItem>();
				// tk2dUIItem reports through SimulateTap whether the tap fired.
				if (item != null) fired = item.SimulateTap();
				else
				{
					// Otherwise the first component with a public parameterless SimulateTap is
					// used; a return value that is not a bool counts as fired.
					foreach (Component c in obj.GetComponents<Component>())
					{
						MethodInfo tap = c.GetType().GetMethod("SimulateTap", Type.EmptyTypes);
						if (tap == null) continue;
						object result = tap.Invoke(c, null);
						fired = !(result is bool) || (bool)result;
						break;
					}
				}
				// Objects without any handler are skipped, and the error below names the first
				// match only when none had one.
				if (fired == null) continue;
				Console.WriteLine((fired.Value ? "tapped " : "not tapped (button disabled) ") + Scene.PathOf(obj));
				return;
			}
			throw new HostError("no button on " + Scene.PathOf(found[0]));
		}

		static void Swipe(float x, float y)
		{
			// Prefers SwipeAttack(Vector3), else any public method taking one Vector3; a missing
			// type or method prints a message instead of raising an error.
			Type type = FindType("TouchController");
			MethodInfo swipe = type == null ? null : (type.GetMethod("SwipeAttack", new[] { typeof(Vector3) })
				?? type.GetMethods().FirstOrDefault(m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(Vector3)));
			if (swipe == null)
			{
				Console.WriteLine("swipes are not available");
				return;
			}
			// Only an instance method needs a live TouchController, found through Instance.
			object target = swipe.IsStatic ? null : (Instance(type) ?? throw new HostError("no TouchController in the scene"));
			swipe.Invoke(target, new object[] { new Vector3(x, y, 0f) });
			// The invariant culture keeps a dot as the decimal point whatever the machine's
			// locale.
			Console.WriteLine("swiped at " + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture));
		}

		static void TypeText(string text)
		{
			// Works only on the keyboard currently open: null text cancels it, and any other text
			// finishes it with that text.
			TouchScreenKeyboard keyboard = TouchScreenKeyboard.current;
			if (keyboard == null) Console.WriteLine("no keyboard is open");
			else if (text == null)
			{
				keyboard.Cancel();
				Console.WriteLine("keyboard cancelled");
			}
			else
			{
				keyboard.Finish(text);
				Console.WriteLine("typed " + text);
			}
		}

		static void Show(string name)
		{
			if (name == null)
			{
				// With no name, the tree under every active root object is printed.
				foreach (GameObject root in Engine.rootObjects.ToList().Where(o => o != null && o.activeSelf)) ShowTree(root, 0);
				return;
			}
			name = Unquote(name);
			GameObject obj = Scene.Find(name) ?? throw new HostError("no active object " + name);
			Transform t = obj.transform;
			// Shows world position, Euler rotation and local scale, and both the object's own
			// active flag and whether it is active in the hierarchy.
			Console.WriteLine(Scene.PathOf(obj) + ": position " + Format(t.position) + ", rotation " + Format(t.eulerAngles)
				+ ", scale " + Format(t.localScale) + ", active " + Format(obj.activeSelf) + " (in hierarchy " + Format(obj.activeInHierarchy) + ")");
			ShowTree(obj, 0);
		}

		static void ShowTree(GameObject obj, int depth)
		{
			string shown = Shown(obj);
			// Indents two spaces per level; children that are not active themselves are not
			// walked, so an inactive child hides its whole subtree.
			Console.WriteLine(new string(' ', depth * 2) + obj.name + (shown == null ? "" : " " + shown));
			for (int i = 0; i < obj.transform.childCount; i++)
			{
				GameObject child = obj.transform.GetChild(i).gameObject;
				if (child.activeSelf) ShowTree(child, depth + 1);
			}
		}

		/// <summary>The object's text ("quoted") or sprite name ([in brackets]), if it has one.</summary>
		static string Shown(GameObject obj)
		{
			// The checks run in order and the first match wins, so text is shown before a sprite
			// name when an object has both.
			TextMeshPro tmp = obj.GetComponent<TextMeshPro>();
			if (tmp != null) return "\"" + tmp.text + "\"";
			tk2dTextMesh tk2dText = obj.GetComponent<tk2dTextMesh>();
			if (tk2dText != null) return "\"" + tk2dText.text + "\"";
			TextMesh textMesh = obj.GetComponent<TextMesh>();
			if (textMesh != null) return "\"" + textMesh.text + "\"";
			UnityEngine.UI.Text uiText = obj.GetComponent<UnityEngine.UI.Text>();
			if (uiText != null) return "\"" + uiText.text + "\"";
			tk2dBaseSprite sprite = obj.GetComponent<tk2dBaseSprite>();
			// A sprite with no current sprite definition shows nothing.
			if (sprite != null && sprite.CurrentSprite != null) return "[" + sprite.CurrentSprite.name + "]";
			return null;
		}

		static void Add(List<string> words)
		{
			// Arg for index 2 runs first, so words[1] below is known to exist.
			string name = Unquote(Arg(words, 2, "add COMPONENT NAME [field=value ...]"));
			Type type = FindType(words[1]);
			// Only concrete Component types can be added.
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) throw new HostError("no component type " + words[1]);
			GameObject obj = Scene.FindAny(name);
			// A new object is made inactive, so the new component's Awake and OnEnable wait until
			// the field values below are set, at the SetActive(true) that follows.
			bool created = obj == null;
			if (created)
			{
				obj = new GameObject(name);
				obj.SetActive(false);
			}
			Component component = obj.AddComponent(type);
			// Runs before the field=value pairs, so a pair overrides anything it set.
			PrefabLoader.FillEmptyFields(obj);
			foreach (string pair in words.Skip(3))
			{
				int eq = pair.IndexOf('=');
				if (eq <= 0) throw new HostError("expected field=value, got " + pair);
				string member = pair.Substring(0, eq);
				// The object's own values (position, localScale, active...) are set as a prefab description sets them.
				if (component.GetType().GetMember(member, BindingFlags.Public | BindingFlags.Instance).Length == 0 && PrefabLoader.SetValue(obj, member, pair.Substring(eq + 1))) continue;
				SetMember(component, member, pair.Substring(eq + 1));
			}
			// An object that already existed keeps its active state.
			if (created) obj.SetActive(true);
			Console.WriteLine("added " + type.Name + " to " + Scene.PathOf(obj));
		}

		static void SetMember(object target, string member, string value)
		{
			// Public instance fields are tried first, then writable public properties of that
			// name; the text is converted to the member's type by Convert.
			Type type = target.GetType();
			FieldInfo field = type.GetField(member, BindingFlags.Public | BindingFlags.Instance);
			if (field != null)
			{
				field.SetValue(target, Convert(value, field.FieldType));
				return;
			}
			PropertyInfo property = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == member && p.CanWrite);
			if (property == null) throw new HostError(type.Name + " has no public field " + member);
			property.SetValue(target, Convert(value, property.PropertyType));
		}

		static void Call(List<string> words)
		{
			string spec = Arg(words, 1, "call TARGET.MEMBER [args]");
			// Splits at the last dot, so a namespaced type keeps its dots; for example
			// UnityEngine.Time.timeScale gives the type UnityEngine.Time and the member timeScale.
			int dot = spec.LastIndexOf('.');
			if (dot <= 0 || dot == spec.Length - 1) throw new HostError("usage: call TARGET.MEMBER [args]");
			string targetName = spec.Substring(0, dot), member = spec.Substring(dot + 1);
			string[] args = words.Skip(2).ToArray();
			// The name is tried as a type first, and as an object name only when no type matches.
			Type type = FindType(targetName);
			object target = null;
			if (type != null)
			{
				// Static members are called with no target. Otherwise a live instance is needed,
				// and its runtime type is used so members of a subclass are visible.
				if (!HasMember(type, member, BindingFlags.Static))
				{
					target = Instance(type) ?? throw new HostError("no " + type.Name + " instance for " + member);
					type = target.GetType();
				}
			}
			else
			{
				GameObject obj = Scene.FindAny(targetName) ?? throw new HostError("no type or object " + targetName);
				// The first component with the member wins, and the GameObject itself is used only
				// when no component has it.
				target = obj.GetComponents<Component>().FirstOrDefault(c => HasMember(c.GetType(), member, BindingFlags.Instance | BindingFlags.Static));
				if (target == null && HasMember(typeof(GameObject), member, BindingFlags.Instance)) target = obj;
				if (target == null) throw new HostError("nothing on " + Scene.PathOf(obj) + " has " + member);
				type = target.GetType();
			}
			PrintResult(Invoke(type, target, member, args));
		}

		static bool HasMember(Type type, string member, BindingFlags flags)
		{
			// Counts public members, inherited statics included, and only methods, properties and
			// fields; events and nested types do not count.
			return type.GetMember(member, flags | BindingFlags.Public | BindingFlags.FlattenHierarchy).Any(m => m is MethodInfo || m is PropertyInfo || m is FieldInfo);
		}

		/// <summary>The live instance of a type: its static "instance" (singletons), else the scene's object.</summary>
		static object Instance(Type type)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
			// A static property named instance is preferred over a field of that name.
			PropertyInfo property = type.GetProperties(flags).FirstOrDefault(p => p.Name == "instance" && p.GetIndexParameters().Length == 0);
			FieldInfo field = type.GetField("instance", flags);
			object instance = property != null ? property.GetValue(null) : field != null ? field.GetValue(null) : null;
			// A destroyed Unity object compares equal to null through Unity's ==, so it is treated
			// as missing and the scene is searched instead.
			if (instance is UnityEngine.Object && (UnityEngine.Object)instance == null) instance = null;
			if (instance == null && typeof(Component).IsAssignableFrom(type)) instance = UnityEngine.Object.FindObjectOfType(type);
			return instance is UnityEngine.Object && (UnityEngine.Object)instance == null ? null : instance;
		}

		static object Invoke(Type type, object target, string member, string[] args)
		{
			// With no target, only static members are looked at.
			BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy | (target == null ? 0 : BindingFlags.Instance);
			// Overloads whose parameter count equals the argument count come first, then the rest
			// by fewest parameters; with 2 arguments and overloads of 3, 2 and 1 parameters, the
			// order is 2, 1, 3.
			List<MethodInfo> methods = type.GetMethods(flags).Where(m => m.Name == member && !m.ContainsGenericParameters)
				.OrderBy(m => m.GetParameters().Length != args.Length).ThenBy(m => m.GetParameters().Length).ToList();
			if (methods.Count > 0)
			{
				Exception failure = null;
				foreach (MethodInfo method in methods)
				{
					object[] values;
					try
					{
						// A conversion error is remembered, only the first one, and the next
						// overload is tried; null from Bind means the count doesn't fit.
						values = Bind(method.GetParameters(), args);
					}
					catch (Exception e)
					{
						failure = failure ?? e;
						continue;
					}
					if (values == null) continue;
					// Exceptions from the called method are not caught here; they reach Run's
					// catch, where Report unwraps them.
					object result = method.Invoke(method.IsStatic ? null : target, values);
					// The Void marker lets PrintResult print "ok" for a void method and "= null"
					// for one that returned null.
					return method.ReturnType == typeof(void) ? Void : result;
				}
				if (failure != null) throw failure is HostError ? failure : new HostError(failure.Message);
				throw new HostError(type.Name + "." + member + " takes no " + args.Length + " arguments");
			}
			// Properties and fields take no arguments.
			if (args.Length > 0) throw new HostError(type.Name + "." + member + " is not a method");
			PropertyInfo property = type.GetProperties(flags).FirstOrDefault(p => p.Name == member && p.GetIndexParameters().Length == 0);
			if (property != null) return property.GetValue(property.GetGetMethod().IsStatic ? null : target);
			FieldInfo field = type.GetField(member, flags);
			if (field != null) return field.GetValue(field.IsStatic ? null : target);
			throw new HostError(type.Name + " has no public member " + member);
		}

		/// <summary>
		/// Compared by reference only, so no returned value can be mistaken for it.
		/// </summary>
		static readonly object Void = new object();

		/// <summary>Converts the arguments for these parameters; null if the count does not fit.</summary>
		static object[] Bind(ParameterInfo[] parameters, string[] args)
		{
			// A trailing params array takes all leftover arguments; for M(int a, params string[]
			// b), the words 1 x y give a = 1 and b = [x, y], and 1 alone gives an empty b.
			bool hasParams = parameters.Length > 0 && parameters[parameters.Length - 1].IsDefined(typeof(ParamArrayAttribute), false);
			int fixedCount = hasParams ? parameters.Length - 1 : parameters.Length;
			if (args.Length > fixedCount && !hasParams) return null;
			object[] values = new object[parameters.Length];
			for (int i = 0; i < fixedCount; i++)
			{
				if (i < args.Length) values[i] = Convert(args[i], parameters[i].ParameterType);
				else if (parameters[i].IsOptional) values[i] = Type.Missing;
				// a callback left out gets one that prints what it receives
				else if (typeof(Delegate).IsAssignableFrom(parameters[i].ParameterType)) values[i] = Callback(parameters[i].ParameterType);
				else return null;
			}
			if (hasParams)
			{
				Type element = parameters[fixedCount].ParameterType.GetElementType();
				string[] rest = args.Skip(fixedCount).ToArray();
				Array array = Array.CreateInstance(element, rest.Length);
				for (int i = 0; i < rest.Length; i++) array.SetValue(Convert(rest[i], element), i);
				values[fixedCount] = array;
			}
			return values;
		}

		/// <summary>Reads a value of the given type from one argument word.</summary>
		public static object Convert(string word, Type type)
		{
			// quoted is read from the raw word before Unquote, so for an object parameter "5" in
			// quotes stays a string while 5 becomes an int.
			bool quoted = word.Length >= 2 && word[0] == '"' && word[word.Length - 1] == '"';
			string text = Unquote(word);
			CultureInfo inv = CultureInfo.InvariantCulture;
			// Only the unquoted word null means null; value types that are not nullable reject it.
			if (word == "null")
			{
				if (type.IsValueType && Nullable.GetUnderlyingType(type) == null) throw new HostError(type.Name + " can't be null");
				return null;
			}
			type = Nullable.GetUnderlyingType(type) ?? type;
			// ref and out parameters are filled from their element type.
			if (type.IsByRef) type = type.GetElementType();
			if (type == typeof(string)) return text;
			// A delegate parameter always gets the printing callback, whatever the word says.
			if (typeof(Delegate).IsAssignableFrom(type)) return Callback(type);
			if (type == typeof(object))
			{
				if (quoted) return text;
				if (text == "true" || text == "false") return text == "true";
				int i;
				if (int.TryParse(text, NumberStyles.Integer, inv, out i)) return i;
				long l;
				if (long.TryParse(text, NumberStyles.Integer, inv, out l)) return l;
				double d;
				if (double.TryParse(text, NumberStyles.Float, inv, out d)) return d;
				return text;
			}
			if (type == typeof(bool))
			{
				if (text == "true" || text == "false") return text == "true";
				throw new HostError("expected true or false, got " + word);
			}
			if (type.IsEnum)
			{
				// A prefix is dropped, so EquipmentCategory.Hat reads as Hat; numeric text is
				// accepted even when no value has that number.
				string value = text.Substring(text.LastIndexOf('.') + 1);
				if (Enum.IsDefined(type, value) || long.TryParse(value, out _)) return Enum.Parse(type, value);
				throw new HostError(type.Name + " has no value " + value);
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				try
				{
					bool real = type == typeof(float) || type == typeof(double) || type == typeof(decimal);
					// Whole-number types parse through long and real ones through double, then
					// ChangeType narrows, so 1.5 for an int or 300 for a byte fails and gives the
					// HostError below.
					return System.Convert.ChangeType(real ? (object)double.Parse(text, NumberStyles.Float, inv) : long.Parse(text, NumberStyles.Integer, inv), type, inv);
				}
				catch (Exception)
				{
					throw new HostError("expected " + type.Name + ", got " + word);
				}
			}
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color))
			{
				string[] parts = text.Split(',');
				// The part count picks the constructor; Vector3 from 1,2 uses the two-float
				// constructor, and Color takes 3 or 4 parts.
				ConstructorInfo ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == parts.Length && c.GetParameters().All(p => p.ParameterType == typeof(float)));
				if (ctor == null) throw new HostError("expected x,y[,z] for " + type.Name + ", got " + word);
				return ctor.Invoke(parts.Select(p => (object)ToFloat(p)).ToArray());
			}
			// Lists are read for arrays and for any one-argument generic type that a List of that
			// element can be assigned to.
			Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericArguments().Length == 1
				&& type.IsAssignableFrom(typeof(List<>).MakeGenericType(type.GetGenericArguments())) ? type.GetGenericArguments()[0] : null;
			if (element != null)
			{
				if (!text.StartsWith("[") || !text.EndsWith("]")) throw new HostError("expected [a, b, ...] for " + type.Name + ", got " + word);
				// Items are split on top-level commas, so nested lists and quoted commas stay
				// whole, and [] gives an empty list.
				List<string> parts = Split(text.Substring(1, text.Length - 2), ',');
				IList list = type.IsArray ? Array.CreateInstance(element, parts.Count) : (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
				for (int i = 0; i < parts.Count; i++)
				{
					if (type.IsArray) list[i] = Convert(parts[i], element);
					else list.Add(Convert(parts[i], element));
				}
				return list;
			}
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject obj = Scene.FindAny(text) ?? throw new HostError("no object " + text);
				if (type == typeof(GameObject)) return obj;
				if (type == typeof(Transform)) return obj.transform;
				// Transform is returned directly; any other component must be on the named object.
				return obj.GetComponent(type) ?? throw new HostError(Scene.PathOf(obj) + " has no " + type.Name);
			}
			// value wrappers (e.g. the anti-cheat types) convert from a plain value
			MethodInfo implicitOp = type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type
				&& (m.GetParameters()[0].ParameterType.IsPrimitive || m.GetParameters()[0].ParameterType == typeof(string)));
			// The whole word is converted again, to the implicit operator's parameter type, before
			// the operator is called.
			if (implicitOp != null) return implicitOp.Invoke(null, new[] { Convert(word, implicitOp.GetParameters()[0].ParameterType) });
			throw new HostError("can't read " + word + " as " + type.Name);
		}

		static float ToFloat(string s)
		{
			float f;
			// Always parses with the invariant culture, so a dot is the decimal separator.
			if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) throw new HostError("expected a number, got " + s);
			return f;
		}

		/// <summary>A delegate of the given type that prints what it receives.</summary>
		static Delegate Callback(Type type)
		{
			// Builds a lambda with the delegate's own signature that boxes every argument into an
			// object array for PrintCallback; a delegate with a return value returns that type's
			// default. For example, an Action of int and string called with 3 and a prints
			// "callback: 3, a".
			MethodInfo invoke = type.GetMethod("Invoke");
			ParameterExpression[] parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
			Expression body = Expression.Call(typeof(Commands).GetMethod(nameof(PrintCallback), BindingFlags.NonPublic | BindingFlags.Static),
				Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
			if (invoke.ReturnType != typeof(void)) body = Expression.Block(body, Expression.Default(invoke.ReturnType));
			return Expression.Lambda(type, body, parameters).Compile();
		}

		static void PrintCallback(object[] args)
		{
			Console.WriteLine("callback: " + string.Join(", ", args.Select(a => Format(a))));
		}

		static void PrintResult(object result)
		{
			// Enumerables other than strings print a count line and then one item per line.
			if (result == Void) Console.WriteLine("ok");
			else if (result is IEnumerable && !(result is string))
			{
				List<object> items = ((IEnumerable)result).Cast<object>().ToList();
				Console.WriteLine("= " + items.Count + " item" + (items.Count == 1 ? "" : "s"));
				foreach (object item in items) Console.WriteLine("  " + Format(item));
			}
			else Console.WriteLine("= " + Format(result));
		}

		public static string Format(object value, int depth = 0)
		{
			// depth limits nested lists to three levels, and a deeper one falls through to
			// IFormattable or ToString.
			if (value == null) return "null";
			if (value is UnityEngine.Object && (UnityEngine.Object)value == null) return "null (destroyed)";
			// Strings are checked before IEnumerable, so a string is never printed as a list of
			// characters.
			if (value is string) return (string)value;
			if (value is bool) return (bool)value ? "true" : "false";
			if (value is GameObject) return Scene.PathOf((GameObject)value);
			if (value is Component) return value.GetType().Name + " on " + Scene.PathOf(((Component)value).gameObject);
			if (value is Vector2 || value is Vector3 || value is Vector4 || value is Color)
			{
				// Adding 0f turns -0 into 0, so a zeroed component never prints as -0.
				return string.Join(",", value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType == typeof(float))
					.Select(f => ((float)f.GetValue(value) + 0f).ToString(CultureInfo.InvariantCulture)));
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
				return Format(type.GetProperty("Key").GetValue(value), depth) + ": " + Format(type.GetProperty("Value").GetValue(value), depth);
			if (value is DictionaryEntry) return Format(((DictionaryEntry)value).Key, depth) + ": " + Format(((DictionaryEntry)value).Value, depth);
			if (value is IEnumerable && depth < 3)
			{
				string items = string.Join(", ", ((IEnumerable)value).Cast<object>().Select(o => Format(o, depth + 1)));
				return (value is IDictionary ? "{" : "[") + items + (value is IDictionary ? "}" : "]");
			}
			if (value is IFormattable) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			// a game object with a name (a clan...) shows it
			PropertyInfo named = type.GetProperty("name");
			// The name is used only when ToString is left at its default, which returns the full
			// type name.
			if (named != null && named.PropertyType == typeof(string) && value.ToString() == type.FullName) return type.Name + " " + named.GetValue(value);
			return value.ToString();
		}

		/// <summary>A type by name or full name: the game's first, then the stand-ins', then the rest.</summary>
		public static Type FindType(string name)
		{
			// Scene.GameAssembly is searched first, then the other loaded assemblies, with those
			// whose names start with System or Microsoft last.
			IEnumerable<Assembly> assemblies = new[] { Scene.GameAssembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => a != Scene.GameAssembly).OrderBy(a => a.GetName().Name.StartsWith("System") || a.GetName().Name.StartsWith("Microsoft")));
			foreach (Assembly assembly in assemblies)
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					// When some types in an assembly fail to load, the ones that did load are
					// still searched.
					types = e.Types.Where(t => t != null).ToArray();
				}
				// A full name or a non-nested simple name is preferred, and a nested type of that
				// name is used only when no other match exists; open generic types are never
				// returned.
				Type found = types.FirstOrDefault(t => !t.ContainsGenericParameters && (t.FullName == name || (t.Name == name && !t.IsNested)))
					?? types.FirstOrDefault(t => !t.ContainsGenericParameters && t.Name == name);
				if (found != null) return found;
			}
			return null;
		}
	}
}
