using System.Collections.Generic;

/// <summary>
/// The saved values of one model, by key. Values keep their own types; GetValueOrDefault converts a stored value
/// to the type asked for (an int saved and read as a float, an ObscuredInt read from an int...).
/// </summary>
public class SaveDict<T> : Dictionary<string, object>
{
	public new void Add(string key, object value)
	{
		this[key] = value;
	}

	public V GetValueOrDefault<V>(string key, V defaultValue = default(V))
	{
		object value;
		V result;
		if (TryGetValue(key, out value) && value != null && value.TryConvert<V>(out result))
		{
			return result;
		}
		return defaultValue;
	}
}
