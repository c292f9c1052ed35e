// Stand-in for the game's server: keeps the player's account, clans, shop and tournaments, saved as JSON in dataPath, and answers each command from that state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

public static partial class GameServer
{
	public static bool online = true;
	public static string dataPath;
	static ServerState _state;
	static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

	public static ServerState state
	{
		get
		{
			if (_state == null)
			{
				string file = StateFile;
				_state = file != null && File.Exists(file) ? JsonSerializer.Deserialize<ServerState>(File.ReadAllText(file), jsonOptions) : new ServerState();
			}
			return _state;
		}
	}

	static string StateFile
	{
		get { return dataPath == null ? null : Path.Combine(dataPath, "server.json"); }
	}

	/// <summary>Forgets the loaded state; the next command loads it again from dataPath.</summary>
	public static void Reset()
	{
		_state = null;
		online = true;
	}

	/// <summary>Takes the connection down (false) or up again: GameHost's way to play offline.</summary>
	public static void SetOnline(bool value)
	{
		online = value;
	}

	public static void Save()
	{
		if (StateFile == null) return;
		Directory.CreateDirectory(dataPath);
		File.WriteAllText(StateFile, JsonSerializer.Serialize(state, jsonOptions));
	}

	public static Dictionary<string, object> Handle(string command, Dictionary<string, object> args)
	{
		MethodInfo method = typeof(GameServer).GetMethod(command, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(Dictionary<string, object>) }, null);
		if (method == null) return Error("404", "Unknown command " + command);
		args = args ?? new Dictionary<string, object>();
		if (command != "Register")
		{
			if (state.player == null || Get(args, "player_id", "") != state.player.id) return Error("401", "Player not registered");
			// The client keeps the books of its diamonds and relics; the server follows them.
			state.player.diamondsReceived = Get(args, "diamond_received_server", state.player.diamondsReceived);
			state.player.diamondsSpent = Get(args, "diamond_spent_server", state.player.diamondsSpent);
			state.player.relicsReceived = Get(args, "relics_received_server", state.player.relicsReceived);
			state.player.relicsSpent = Get(args, "relics_spent", state.player.relicsSpent);
		}
		Dictionary<string, object> answer;
		try
		{
			answer = (Dictionary<string, object>)method.Invoke(null, new object[] { args });
		}
		catch (TargetInvocationException e)
		{
			answer = Error("500", e.InnerException.Message);
		}
		Save();
		return answer;
	}

	public static Dictionary<string, object> Error(string code, string message)
	{
		return new Dictionary<string, object> { { "error_code", code }, { "error_message", message } };
	}

	/// <summary>Reads an argument as T (numbers of any kind, bools, strings), or gives the default.</summary>
	public static T Get<T>(Dictionary<string, object> args, string key, T defaultValue)
	{
		object value;
		if (args == null || !args.TryGetValue(key, out value) || value == null) return defaultValue;
		if (value is T) return (T)value;
		try
		{
			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			return (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}
		catch (Exception)
		{
			return defaultValue;
		}
	}

	static string NewCode()
	{
		const string letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		Random random = new Random();
		char[] code = new char[8];
		for (int i = 0; i < code.Length; i++) code[i] = letters[random.Next(letters.Length)];
		return new string(code);
	}

	static Dictionary<string, object> Register(Dictionary<string, object> args)
	{
		if (state.player == null)
		{
			state.player = new ServerPlayer();
			state.player.id = NewCode();
			state.player.name = Get(args, "name", "Player");
			state.player.countryCode = Get(args, "country_code", "US");
			state.player.registered = DateTime.UtcNow;
		}
		return PlayerData();
	}

	static Dictionary<string, object> Sync(Dictionary<string, object> args)
	{
		Dictionary<string, object> clientData = Get<Dictionary<string, object>>(args, "client_data", null);
		if (clientData != null) state.player.clientData = JsonSerializer.Serialize(clientData);
		return PlayerData();
	}

	/// <summary>
	/// The player's data as the client reads it at start and on sync; each feature adds its part through a
	/// static method named SyncData... taking (ServerPlayer, Dictionary).
	/// </summary>
	static Dictionary<string, object> PlayerData()
	{
		ServerPlayer p = state.player;
		Dictionary<string, object> data = new Dictionary<string, object>();
		if (p.clientData != null)
		{
			using (JsonDocument doc = JsonDocument.Parse(p.clientData))
			{
				foreach (JsonProperty property in doc.RootElement.EnumerateObject()) data[property.Name] = Plain(property.Value);
			}
		}
		data["player_id"] = p.id;
		data["support_code"] = p.id;
		data["name"] = p.name;
		data["country_code"] = p.countryCode;
		data["registered_time"] = p.registered.ToString("o");
		data["diamond_received_server"] = p.diamondsReceived;
		data["diamond_spent_server"] = p.diamondsSpent;
		data["relics_received_server"] = p.relicsReceived;
		data["relics_spent"] = p.relicsSpent;
		data["skill_points_received"] = p.skillPointsReceived;
		data["skill_points_spent"] = p.skillPointsSpent;
		data["max_skill_point_stage"] = p.maxSkillPointStage;
		if (p.avatar != null) data["current_avatar"] = p.avatar;
		foreach (MethodInfo method in typeof(GameServer).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Where(m => m.Name.StartsWith("SyncData")))
		{
			method.Invoke(null, new object[] { p, data });
		}
		return data;
	}

	/// <summary>A JSON value as plain objects: dictionaries, lists, long, double, string, bool, null.</summary>
	public static object Plain(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject()) dict[property.Name] = Plain(property.Value);
				return dict;
			case JsonValueKind.Array:
				return element.EnumerateArray().Select(Plain).ToList();
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long l;
				return element.TryGetInt64(out l) ? (object)l : element.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}
}

public partial class ServerState
{
	public ServerPlayer player;
}

public class ServerPlayer
{
	public string id;
	public string name;
	public string countryCode;
	public DateTime registered;
	public int diamondsReceived;
	public int diamondsSpent;
	public double relicsReceived;
	public double relicsSpent;
	public int skillPointsReceived;
	public int skillPointsSpent;
	public int maxSkillPointStage;
	public string avatar;
	public string clientData;
}
