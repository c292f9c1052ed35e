/*
 * Wraps an answer dictionary, turning null into an empty one, and reads typed values from it
 * through GHTool. Nested dictionaries, and lists of dictionaries, come back as ServerResponses
 * carrying the same Sender, so callbacks can read deep answers the same way.
 */
using System.Collections.Generic;

/// <summary>
/// The server's answer to one request, or any dictionary read the same way. It failed when it holds an
/// error_code. Sender is the object the caller passed along with the request.
/// </summary>
public class ServerResponse
{
	private Dictionary<string, object> data;
	public object Sender { get; private set; }

	public ServerResponse(Dictionary<string, object> data, object sender = null)
	{
		this.data = data ?? new Dictionary<string, object>();
		this.Sender = sender;
	}

	public bool IsSuccess
	{
		// The key's presence alone means failure, whatever its value.
		get { return !data.ContainsKey("error_code"); }
	}

	public string ErrorCode
	{
		// On success this gives an empty string.
		get { return GetString("error_code", string.Empty); }
	}

	public string ErrorMessage
	{
		get { return GetString("error_message", string.Empty); }
	}

	public Dictionary<string, object> GetData()
	{
		// The held dictionary itself, so changes made to it show in this response.
		return data;
	}

	public bool ContainsKey(string key)
	{
		return data.ContainsKey(key);
	}

	public string GetString(string key, string defaultValue = null)
	{
		return GetValueOrDefault<string>(key, defaultValue);
	}

	public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
	{
		return GHTool.GetValueOrDefault<T>(key, data, defaultValue);
	}

	public T GetValueOrEmpty<T>(string key) where T : new()
	{
		return GHTool.GetValueOrEmpty<T>(key, data);
	}

	public List<object> GetList(string key)
	{
		return GetValueOrDefault<List<object>>(key, null);
	}

	public ServerResponse GetServerResponse(string key)
	{
		Dictionary<string, object> dict = GetValueOrDefault<Dictionary<string, object>>(key, null);
		// A missing key gives null, not an empty response.
		return dict == null ? null : new ServerResponse(dict, Sender);
	}

	public List<ServerResponse> GetServerResponseList(string key)
	{
		List<object> list = GetList(key);
		if (list == null) return null;
		List<ServerResponse> result = new List<ServerResponse>();
		foreach (object item in list)
		{
			Dictionary<string, object> dict = item as Dictionary<string, object>;
			// Items that are not dictionaries are skipped, so the result can be shorter than the
			// list; a missing key gives null rather than an empty list.
			if (dict != null) result.Add(new ServerResponse(dict, Sender));
		}
		return result;
	}

	public override string ToString()
	{
		return MiniJSON.Json.Serialize(data);
	}
}
