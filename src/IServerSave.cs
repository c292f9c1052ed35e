using System.Collections.Generic;

/// <summary>
/// A model whose data is also kept by the game server. LoadFromServer takes the server's data at start,
/// SyncToServer when the player is synced again, SaveToServer adds what the client sends.
/// </summary>
public interface IServerSave
{
	void SaveToServer(Dictionary<string, object> saveDict);
	void LoadFromServer(Dictionary<string, object> saveDict);
	void SyncToServer(Dictionary<string, object> saveDict);
}
