using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's account on the game server: registered at the first start, then synced at every start.
/// The support code is the player's id on the server.
/// </summary>
public class AccountModel : Singleton<AccountModel>, ISavable<ISavableGlobal>
{
	public string supportCode { get; private set; }
	public string displayName { get; private set; }
	public string countryCode { get; private set; }
	public DateTime registeredTime { get; private set; }
	private bool isSynced;

	public bool IsPlayerRegistered
	{
		get { return !string.IsNullOrEmpty(supportCode); }
	}

	public bool IsSyncedToServer()
	{
		return isSynced && GameServer.online;
	}

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		saveDict.Add("supportCode", supportCode);
		saveDict.Add("displayName", displayName);
		saveDict.Add("countryCode", countryCode);
		saveDict.Add("registeredTime", registeredTime);
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		supportCode = saveDict.GetValueOrDefault<string>("supportCode", null);
		displayName = saveDict.GetValueOrDefault<string>("displayName", "Player");
		countryCode = saveDict.GetValueOrDefault<string>("countryCode", "US");
		registeredTime = saveDict.GetValueOrDefault("registeredTime", DateTime.UtcNow);
	}

	/// <summary>
	/// Registers the player at the first start, then brings the server's data into every model that keeps
	/// data on the server.
	/// </summary>
	public void LoadPlayer()
	{
		if (!IsPlayerRegistered)
		{
			ServerAPI.Register(displayName, countryCode, delegate(ServerResponse response) {
				if (response.IsSuccess)
				{
					SetAccount(response);
					LoadPlayer();
				}
			});
			return;
		}
		ServerAPI.Sync(delegate(ServerResponse response) {
			if (!response.IsSuccess) return;
			SetAccount(response);
			isSynced = true;
			foreach (IServerSave model in GameController.FindAllInScene<IServerSave>()) model.LoadFromServer(response.GetData());
		}, GetClientData());
	}

	/// <summary>
	/// Syncs the player with the server again; each model takes the server's data as its sync rules say.
	/// </summary>
	public void SyncPlayer(bool showDiamondFlying)
	{
		ServerAPI.Sync(delegate(ServerResponse response) {
			if (!response.IsSuccess) return;
			isSynced = true;
			foreach (IServerSave model in GameController.FindAllInScene<IServerSave>()) model.SyncToServer(response.GetData());
		}, GetClientData());
	}

	public void ShowAccountPanel(bool fromStart)
	{
		Singleton<PanelModel>.instance.CreateAccountPanel();
	}

	void SetAccount(ServerResponse response)
	{
		supportCode = response.GetString("support_code", supportCode);
		displayName = response.GetString("name", displayName);
		countryCode = response.GetString("country_code", countryCode);
		registeredTime = response.GetValueOrDefault("registered_time", registeredTime);
	}

	Dictionary<string, object> GetClientData()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		foreach (IServerSave model in GameController.FindAllInScene<IServerSave>()) model.SaveToServer(data);
		return data;
	}
}
