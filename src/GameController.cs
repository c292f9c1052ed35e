/*
 * Loads the game at Start and writes it back on pause and quit. Every ISavable<ISavableGlobal>
 * component in the scene fills a SaveDict, which becomes one JSON object under the component's
 * class name. Each value is stored with its assembly-qualified type, so loading can rebuild it as
 * that type. Loading runs before the bonus-loaded and game-loaded events and before AccountModel
 * loads the player, and saving is refused until it has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

/// <summary>
/// Starts the game: loads the saved game into every saved model, brings in the server's data, then tells
/// everyone that the game is loaded. Saves on pause and quit.
/// </summary>
public class GameController : Singleton<GameController>
{
	/// <summary>
	/// Static and reset in Awake. It becomes true only after LoadGame and the bonus event, so
	/// SaveGame does nothing until the models are loaded, while GameLoadedDelegate handlers already
	/// see true.
	/// </summary>
	public static bool isGameLoaded;
	public System.Action GameLoadedDelegate;
	public System.Action GameResetDelegate;
	public System.Action BonusModelLoadedDelegate;
	public System.Action<float> GameResumeDelegate;

	private DateTime pauseTime;
	private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

	public static string SaveFilePath
	{
		get { return Path.Combine(Application.persistentDataPath, "save.json"); }
	}

	void Awake()
	{
		isGameLoaded = false;
	}

	void Start()
	{
		LoadGame();
		if (BonusModelLoadedDelegate != null) BonusModelLoadedDelegate();
		isGameLoaded = true;
		if (GameLoadedDelegate != null) GameLoadedDelegate();
		Singleton<AccountModel>.instance.LoadPlayer();
	}

	void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			pauseTime = DateTime.UtcNow;
			SaveGame();
		}
		else if (isGameLoaded && GameResumeDelegate != null)
		{
			// Only once the game is loaded; a pause of two and a half minutes passes 150.
			GameResumeDelegate((float)(DateTime.UtcNow - pauseTime).TotalSeconds);
		}
	}

	void OnApplicationQuit()
	{
		SaveGame();
	}

	/// <summary>
	/// Every component in the scene that is a T, active or not, each once.
	/// </summary>
	public static List<T> FindAllInScene<T>() where T : class
	{
		List<T> found = new List<T>();
		foreach (GameObject root in Engine.rootObjects)
		{
			foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
			{
				T item = behaviour as T;
				if (item != null && !found.Contains(item)) found.Add(item);
			}
		}
		return found;
	}

	public void SaveGame()
	{
		if (!isGameLoaded) return;
		JsonObject file = new JsonObject();
		foreach (ISavable<ISavableGlobal> savable in FindAllInScene<ISavable<ISavableGlobal>>())
		{
			SaveDict<ISavableGlobal> saveDict = new SaveDict<ISavableGlobal>();
			savable.SaveToSaveDict(saveDict);
			JsonObject entries = new JsonObject();
			foreach (KeyValuePair<string, object> kvp in saveDict)
			{
				JsonObject entry = new JsonObject();
				if (kvp.Value != null)
				{
					// An int 3 is stored as t = System.Int32 with its assembly and v = 3. A null
					// value leaves the entry empty, and LoadGame reads it back as null.
					entry["t"] = kvp.Value.GetType().AssemblyQualifiedName;
					entry["v"] = JsonSerializer.SerializeToNode(kvp.Value, kvp.Value.GetType(), jsonOptions);
				}
				entries[kvp.Key] = entry;
			}
			// Two instances of one class share this key, so the one written later replaces the
			// earlier.
			file[savable.GetType().Name] = entries;
		}
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(SaveFilePath, file.ToJsonString());
	}

	void LoadGame()
	{
		JsonObject file = null;
		if (File.Exists(SaveFilePath))
		{
			try
			{
				// A missing, unparseable or non-object file leaves file null, and every savable
				// then loads from an empty SaveDict.
				file = JsonNode.Parse(File.ReadAllText(SaveFilePath)) as JsonObject;
			}
			catch (JsonException e)
			{
				GHDebug.LogError("Save file unreadable: " + e.Message);
			}
		}
		foreach (ISavable<ISavableGlobal> savable in FindAllInScene<ISavable<ISavableGlobal>>())
		{
			SaveDict<ISavableGlobal> saveDict = new SaveDict<ISavableGlobal>();
			JsonObject entries = file == null ? null : file[savable.GetType().Name] as JsonObject;
			if (entries != null)
			{
				foreach (KeyValuePair<string, JsonNode> kvp in entries)
				{
					JsonObject entry = kvp.Value as JsonObject;
					// An entry without t, or whose type Type.GetType cannot find, still loads: it
					// becomes null under its key.
					Type type = entry == null || entry["t"] == null ? null : Type.GetType((string)entry["t"]);
					saveDict[kvp.Key] = type == null ? null : entry["v"].Deserialize(type, jsonOptions);
				}
			}
			savable.LoadFromSaveDict(saveDict);
		}
	}
}
