/*
 * Tracks the player's tournament lifecycle. It keeps the joined tournament and the announced next
 * one, works out a status from them and the UTC clock, and calls the server to join, report stage
 * progress, fetch the leaderboard and claim rewards. RefreshTournamentStatus is the hub: game
 * load, resume, join, retire, claim and next-date updates all end in it, and it reschedules itself
 * with Unity Invoke for the next boundary. Prize rows are read per bracket from an info doc,
 * cached by key and dropped on language change. The bracket comes from PrestigeModel's
 * maxPrestigeStageCount through bucket rows parsed in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

///<summary>
///A model that controls data about Tournaments
///
///This model releases the following delegates:
///onStatusUpdate(TournamentStatus status) - Called when the tournament status updates
///onProgressReported(int progress) - Called when the server confirms that progress has been saved (used for updating leaderboard screen)
/// </summary>
public class TournamentModel : Singleton<TournamentModel>, ISavable<ISavableGlobal>, ISavableGlobal, IServerSave
{
	/// <summary>
	/// Raised from RefreshTournamentStatus only when the computed status differs from the last one
	/// raised, so listeners see changes rather than every refresh.
	/// </summary>
	public Action<TournamentStatus> onStatusUpdate;
	/// <summary>
	/// Raised with the stage that was sent once the server accepts a score save. A late response
	/// still raises its own stage even when a higher one was already recorded.
	/// </summary>
	public Action<int> onProgressReported;
	/// <summary>
	/// Set by joining, by a server sync that carries an end date, or by loading a save. Cleared by
	/// retiring, by a successful claim, or by a claim answered with a 404 error code. Null means no
	/// tournament is joined.
	/// </summary>
	public TournamentInfo currentTournament { get; private set; }
	/// <summary>
	/// Replaced only by a successful TournamentGetNext response. The Available and None statuses
	/// describe this record.
	/// </summary>
	public TournamentInfo nextTournament { get; private set; }

	/// <summary>
	/// Compared against tournamentStatus so that onStatusUpdate fires once per change.
	/// </summary>
	private TournamentStatus lastTournamentStatus;
	public TournamentStatus tournamentStatus { get; private set; }

	/// <summary>
	/// RetireCurrentTournament sets this from the retired tournament's endTime. While the clock is
	/// at or before it and nothing is joined, the status is Retired.
	/// </summary>
	DateTime retiredUntil = DateTime.MinValue; // Can't start another tournament when a user has abandoned a previous tournament in progress. This keeps track of the tourney start time for when we can next start a tournament.
	/// <summary>
	/// Keys have the form "&lt;type&gt;_&lt;bracket&gt;", e.g. "Standard_2". An empty list marks a
	/// bracket with no rows, and lookups for it fall back to lower brackets.
	/// </summary>
	Dictionary<string, List<PrizeInfo>> allPrizeInfos = new Dictionary<string, List<PrizeInfo>>();
	/// <summary>
	/// Keyed by BucketID and filled from the TournamentBucketInfo doc by ParseTournamentBuckets in
	/// Awake.
	/// </summary>
	Dictionary<int, TournamentBucketInfo> allTournamentBuckets = new Dictionary<int, TournamentBucketInfo>();
	/// <summary>
	/// Holds -1 until first computed; GetTournamentBracket treats any value below 1 as not yet
	/// calculated.
	/// </summary>
	int bucketID = -1;

    #region ISavable
	/// <summary>
	/// SaveToServer sends nothing, so these three values come back only through LoadFromSaveDict or
	/// a server sync.
	/// </summary>
	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		saveDict["currentTournament"] = currentTournament;
		saveDict["nextTournament"] = nextTournament;
		saveDict["retiredUntil"] = retiredUntil;
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		currentTournament = saveDict.GetValueOrDefault<TournamentInfo>("currentTournament");
		nextTournament = saveDict.GetValueOrDefault<TournamentInfo>("nextTournament");
		retiredUntil = saveDict.GetValueOrDefault<DateTime>("retiredUntil");
	}
    #endregion

    #region IServerSave
	public void SaveToServer(Dictionary<string, object> saveDict)
	{
		// No save
	}

	/// <summary>
	/// Server data can change only the next date and the current tournament. The rebuilt record
	/// gets type, id, start and end from the response but no progress values, so those keep
	/// whatever a new TournamentInfo holds.
	/// </summary>
	public void LoadFromServer(Dictionary<string, object> saveDict)
	{
		// UpdateNextTournamentDate asks the server again only when this date differs from the
		// cached start, and it refreshes the status on every path.
		if (saveDict.ContainsKey("next_tournament"))
			UpdateNextTournamentDate(GHTool.GetValueOrDefault<DateTime>("next_tournament", saveDict, default(DateTime)));

		if (saveDict.ContainsKey("tournament_end_utc")) // Don't try to sync anything without an end date. (i.e. no current tournament in progress)
		{
			// A fresh record replaces any cached one whenever an end date is present.
			currentTournament = new TournamentInfo();
			currentTournament.tournamentType    = GHTool.GetValueOrDefault<TournamentType>("tournament_type", saveDict, TournamentType.None);
			currentTournament.tournamentID      = GHTool.GetValueOrDefault<string>("tournament_id", saveDict, null);
			currentTournament.startTime         = GHTool.GetValueOrDefault<DateTime>("tournament_start", saveDict, default(DateTime));
			currentTournament.endTime           = GHTool.GetValueOrDefault<DateTime>("tournament_end_utc", saveDict, default(DateTime));
		}
	}

	/// <summary>
	/// Server sync and server load follow the same path.
	/// </summary>
	public void SyncToServer(Dictionary<string, object> data)
	{
		LoadFromServer(data);
	}
    #endregion
    //---------------------------------------------------------------------------------------
	#region Tournament Status

	void Awake()
	{
		// GameLoaded runs after saves load, so the first status computation sees the restored
		// tournaments and retiredUntil.
		GameController.instance.GameLoadedDelegate += GameLoadedHandler;
		GameController.instance.GameResumeDelegate += GameResumeHandler;
		LocalizationModel.instance.LanguageChangedDelegate += LanguageChangedHandler;
		// Buckets must exist before RefreshBucketID, which runs at the top of every status
		// refresh.
		ParseTournamentBuckets();
	}

	void OnDestroy()
	{
		// Removes the same three handlers so the destroyed model receives no more events.
		GameController.instance.GameLoadedDelegate -= GameLoadedHandler;
		GameController.instance.GameResumeDelegate -= GameResumeHandler;
		LocalizationModel.instance.LanguageChangedDelegate -= LanguageChangedHandler;
	}

	void GameLoadedHandler() // This gets called after saves have been loaded, i.e. after everything else has spun up. 
	{
		RefreshTournamentStatus();
	}

	void GameResumeHandler(float timeElapsed) // If the app comes back into the foreground, refresh the status
	{
		RefreshTournamentStatus();
	}

	void LanguageChangedHandler(Language newLanguage)
	{
		// Cached prize rows hold localized text, so a language change drops them and the next
		// lookup rebuilds them in the new language.
		ClearPrizeInfoCache();
	}

	/// <summary>
	/// The status is chosen in priority order: the retired window first, then the next tournament's
	/// window when nothing is joined, then Ended or Active for a joined tournament. Each branch
	/// with a future boundary schedules another run 0.05 seconds before that boundary. A run that
	/// lands before the boundary takes the same branch again and schedules for the remainder.
	/// </summary>
	public void RefreshTournamentStatus()
	{
		RefreshBucketID();
		// Removes any pending scheduled refresh so repeated calls never stack timers; each branch
		// below schedules at most one.
		CancelInvoke("RefreshTournamentStatus");

		DateTime currentUTCTime = GHTime.currentTimeUTC;

		if (currentTournament == null)
		{
			// Example: retiring at 10:00 from a tournament that ends at 18:00 gives Retired until
			// 18:00, with the next run scheduled about eight hours out.
			if (currentUTCTime <= retiredUntil)
			{
				tournamentStatus = TournamentStatus.Retired;
				Invoke("RefreshTournamentStatus", (float)(retiredUntil - currentUTCTime).TotalSeconds - 0.05f);
			}
			else if (nextTournament != null)
			{
				double secondsTillTourneyStarts = (nextTournament.startTime - currentUTCTime).TotalSeconds;
				double secondsTillTourneyEnds = (nextTournament.endTime - currentUTCTime).TotalSeconds;

				// Available only when the next tournament has started and not yet ended. Example:
				// start 12:00, end 20:00, now 13:00 gives -3600 and 25200 seconds, so the status
				// is Available.
				if (secondsTillTourneyStarts <= 0 && secondsTillTourneyEnds > 0)
				{
					tournamentStatus = TournamentStatus.Available;
				}
				else
				{
					tournamentStatus = TournamentStatus.None;
					// Only a future start is scheduled. A window that has already ended leaves the
					// status at None with no timer until the next date changes.
					if (secondsTillTourneyStarts > 0)
						Invoke("RefreshTournamentStatus", (float)secondsTillTourneyStarts - 0.05f);
				}
			}
			else
				tournamentStatus = TournamentStatus.None;	// Never loaded nextTournament info from server.
		}
		else if (currentUTCTime >= currentTournament.endTime)
		{
			// Ended schedules no further refresh; the tournament stays until CollectReward clears
			// it.
			tournamentStatus = TournamentStatus.Ended;
			// The final rank, which CollectReward's prize lookup reads, comes with the leaderboard.
			GetTournamentLeaderboard();
		}
		else
		{
			tournamentStatus = TournamentStatus.Active;
			// Sends the current stage each time the status computes as Active. UpdateProgress
			// skips the server call when nothing is past what was already reported.
			TournamentModel.instance.UpdateProgress(StageLogicController.instance.currentStage);    	// Report latest stage in background
			Invoke("RefreshTournamentStatus", (float)(currentTournament.endTime - currentUTCTime).TotalSeconds - 0.05f);
		}

		// The first computed status raises the event only if it differs from the field's default
		// value.
		if (lastTournamentStatus != tournamentStatus)
		{
			lastTournamentStatus = tournamentStatus;
			if (onStatusUpdate != null)
				onStatusUpdate(tournamentStatus);
		}
	}

	#endregion
    //---------------------------------------------------------------------------------------
	#region API

	// Returns time left in the current tournament. If there is no tournament right now, then TimeSpan.Zero.
	public TimeSpan GetRemainingActiveTime()
	{
		// Clamped so that an overdue end time reads as zero, never as a negative span.
		TimeSpan currentTournamentTimeLeft = TimeSpan.Zero;

		if (currentTournament != null)
			currentTournamentTimeLeft = currentTournament.timeLeft;

		if (currentTournamentTimeLeft < TimeSpan.Zero)
			currentTournamentTimeLeft = TimeSpan.Zero;

		return currentTournamentTimeLeft;
	}

	public TimeSpan GetRemainingJoinTime()
	{
		// Applies the same clamp to the next tournament's timeLeft, and gives zero when no next
		// tournament is known.
		TimeSpan timeLeftToJoinTourney = TimeSpan.Zero;

		if (nextTournament != null)
			timeLeftToJoinTourney = nextTournament.timeLeft;

		if (timeLeftToJoinTourney < TimeSpan.Zero)
			timeLeftToJoinTourney = TimeSpan.Zero;

		return timeLeftToJoinTourney;
	}

	public int GetReportedScore()
	{
		// Returns the highest stage the server has confirmed, not the local progress.
		if (currentTournament != null)
			return currentTournament.progressReported;

		return 0;
	}

	public string GetTournamentRules()
	{
		TournamentInfo infoForRules = null;
		// Available and None describe the upcoming tournament. Retired, Active and Ended describe
		// the joined one, which is null while Retired, so Retired yields an empty string.
		if (tournamentStatus == TournamentStatus.Available || tournamentStatus == TournamentStatus.None)
			infoForRules = TournamentModel.instance.nextTournament;
		else
			infoForRules = TournamentModel.instance.currentTournament;

        if (infoForRules != null)
    		switch (infoForRules.tournamentType)
    		{
    			case TournamentType.Standard: return LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_STANDARD"); 
    			case TournamentType.Helper: return LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_HELPER").ReplaceStringInString("{0}", ServerVarsModel.tournamentBonusHelper.ToString()); 
    			case TournamentType.MeleeHelper: return LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_MELEEHELPER").ReplaceStringInString("{0}", ServerVarsModel.tournamentBonusMeleeHelper.ToString());
    			case TournamentType.RangeHelper: return LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_RANGEHELPER").ReplaceStringInString("{0}", ServerVarsModel.tournamentBonusRangeHelper.ToString()); 
    			case TournamentType.SpellHelper: return LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_SPELLHELPER").ReplaceStringInString("{0}", ServerVarsModel.tournamentBonusSpellHelper.ToString()); 
    			// Crit chance and double fairy bonuses are multiplied by 100 before insertion, so
    			// 0.25 becomes "25".
    			case TournamentType.CritChance: return LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_CRITCHANCE").ReplaceStringInString("{0}", (ServerVarsModel.tournamentBonusCritChance * 100.0).ToString()); 
    			case TournamentType.DoubleFairy: return LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_DOUBLEFAIRY").ReplaceStringInString("{0}", (ServerVarsModel.tournamentBonusDoubleFairy * 100.0).ToString()); 
    			case TournamentType.ManaPool: return LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_MANAPOOL").ReplaceStringInString("{0}", (ServerVarsModel.tournamentBonusManaPool).ToString()); 
    			case TournamentType.ManaRegen: return LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_MANAREGEN").ReplaceStringInString("{0}", ServerVarsModel.tournamentBonusManaRegen.ShowDoubleInShortString());  
    			case TournamentType.TapDamage: return LocalizationModel.GetLocalizedString("TOURNAMENT_RULES_TAPDAMAGE").ReplaceStringInString("{0}", ServerVarsModel.tournamentBonusTapDamage.ToString()); 
    		}

		// Reached when no tournament record applies or its type has no rules entry.
		return string.Empty;
	}

	public int GetCurrentRank()
	{
		// Rank comes only from the leaderboard cached on the joined tournament.
		// RefreshTournamentStatus requests that leaderboard on Ended.
		if (tournamentStatus != TournamentStatus.Active && tournamentStatus != TournamentStatus.Ended)
			return 0;

		if (currentTournament == null || currentTournament.cachedTournamentData == null)
			return 0;

		// Reads rank from the player_self entry, giving 0 when that entry has no rank.
		return GHTool.GetValueOrDefault<int>("rank", currentTournament.cachedTournamentData["player_self"] as Dictionary<string, object>, 0);
	}

	public void JoinTournament(Action onSuccess = null, Action onFail = null)
	{
		// Blocks input for up to 30 seconds while the join call runs; the callback removes the
		// blocker on both outcomes.
		int blockerID = ScreenBlocker.Add(30.0f);

		ServerAPI.TournamentJoin(StageLogicController.instance.currentStage, delegate (ServerResponse response) {
			ScreenBlocker.Remove(blockerID);
			if (response.IsSuccess)
			{
				// Copy tournament info server response to cached info.
				currentTournament = new TournamentInfo();
				currentTournament.tournamentType    = response.GetValueOrDefault<TournamentType>("tournament_type", TournamentType.None);
				currentTournament.tournamentID      = response.GetValueOrDefault<string>("tournament_id");
				currentTournament.startTime         = response.GetValueOrDefault<DateTime>("tournament_start");
				currentTournament.endTime           = response.GetValueOrDefault<DateTime>("tournament_end_utc");
				// Defaults to 1 when absent. It seeds progressReported, so UpdateProgress reports
				// only stages beyond it.
				currentTournament.progressReported 	= response.GetValueOrDefault<int>("start_stage", 1);
				// Update achievement, prestige
				AchievementModel.instance.AddProgress(AchievementType.ParticipatedTournament, 1);
				PrestigeModel.instance.TournamentPrestige(response);
				// This refresh now sees an Active tournament, so it reports the current stage and
				// schedules the end-time refresh before onSuccess runs.
				RefreshTournamentStatus();

				if (onSuccess != null)
					onSuccess();
			}
			else 
			{
				PanelModel.instance.CreateAlertPanel("ERROR", LocalizationModel.GetLocalizedString("TOURNAMENT_NOT_AVAILABLE") + " (" + response.ErrorCode + ")");
				if (onFail != null)
					onFail();
			}
		}, null);
	}

    // On Success is called if the update goes through, or if an update isn't needed (progress already ahead of server)
	public void UpdateProgress(int progress, bool showError = false, Action onSuccess = null, Action onFail = null)
	{
		// Nothing is reported while no tournament is joined or a prestige is running, and onFail
		// signals this.
		if (currentTournament == null || PrestigeModel.instance.isPrestiging)
		{
			if (onFail != null)
				onFail();
			return;
		}

		// Progress only rises; a lower stage is ignored.
		if (currentTournament.progress < progress)
			currentTournament.progress = progress;

		// See if there is a need to update server
		if (currentTournament.progress > currentTournament.progressReported)
		{
			// Captured so the callback records the stage that was actually sent, not any later
			// progress.
			int reportedStage = currentTournament.progress;

			ServerAPI.TournamentSaveScore(currentTournament.progress, delegate (ServerResponse result) {
				if (result.IsSuccess)
				{
					// Two saves for stages 12 and 15 may answer out of order. If 15 lands first,
					// the later response for 12 leaves progressReported at 15. The null check
					// covers a tournament cleared while the call was out.
					if (currentTournament != null && currentTournament.progressReported < reportedStage) // If this is the higest-reported stage thus far, update what has been reported.
						currentTournament.progressReported = reportedStage;
					
					if (onSuccess != null)
						onSuccess();
					
					if (onProgressReported != null)
						onProgressReported(reportedStage);
				}
				else 
				{
					if (showError)
						PanelModel.instance.CreateAlertPanel("ERROR", LocalizationModel.GetLocalizedString("TOURNAMENT_NOT_AVAILABLE") + " (" + result.ErrorCode + ")");
					
					if (onFail != null)
						onFail();	
				}
			}, null);
		}
		else if (onSuccess != null)
			onSuccess();
	}

	public void RetireCurrentTournament()
	{
		// Only an Active tournament can be retired. After it is cleared, the refresh finds the
		// clock before retiredUntil and reports Retired until that tournament's end time.
		if (tournamentStatus != TournamentStatus.Active)
			return;

		retiredUntil = currentTournament.endTime;
		currentTournament = null;
		RefreshTournamentStatus();
	}

	public void GetTournamentLeaderboard(Action<Dictionary<string, object>> onSuccess = null, Action onFail = null)
	{
		// The Ended branch of RefreshTournamentStatus also calls this with no callbacks, only to
		// cache the data.
		ServerAPI.TournamentLeaderboard(delegate (ServerResponse result) {
			if (result.IsSuccess)
			{
				// Kept for GetCurrentRank, which reads player_self from it.
				if (currentTournament != null)
					currentTournament.cachedTournamentData = result.GetData();
				if (onSuccess != null)
					onSuccess(result.GetData());
			}
			else if (onFail != null)
				onFail();
		}, null);
	}

	public void CollectReward(Action onSuccess = null, Action onFail = null)
	{
		// Blocks input for up to 30 seconds; the blocker is removed first thing in the server
		// callback.
		int blockerID = ScreenBlocker.Add(30.0f);

		// Rank is 0 unless a leaderboard was cached while Active or Ended, and rank 0 finds a
		// prize only if some row's range covers 0.
		PrizeInfo rankPrize = GetTournamentPrize(GetCurrentRank());

		// Without a known rank or a prize row for it, no backpack room is asked for.
		int equipmentCount = rankPrize != null ? rankPrize.equipmentCount : 0;
        GHDebug.Log(equipmentCount);
		// The tokens are sent to the server and also passed as the request's sender, where
		// parseServerRewards reads them back to remove those items. A row with equipmentCount 3
		// asks for three removable tokens.
		List<int> equipmentTokensRemoved = EquipmentModel.instance.GetRemoveAbleList(equipmentCount);
        
		ServerAPI.TournamentClaimRewards(equipmentTokensRemoved, delegate (ServerResponse result) {
            ScreenBlocker.Remove(blockerID);
			if (result.IsSuccess)
			{
				// Rewards are applied before the tournament is cleared, so the refresh that
				// follows works from nextTournament or retirement.
				parseServerRewards(result);

				currentTournament = null;
				RefreshTournamentStatus();
				if (onSuccess != null)
					onSuccess();
			}
			else
			{
                // Any other failure keeps the tournament, so the claim can be tried again.
                if (result.ErrorCode.Contains("404")) // Client / server tournament both think this is over, start a new one.
                {
                    currentTournament = null;
                    RefreshTournamentStatus();
                }
				if (onFail != null)
					onFail();
                
    			// The alert shows on every failure, after onFail has run.
    			PanelModel.instance.CreateAlertPanel("ERROR", result.ErrorMessage);
			}
		}, equipmentTokensRemoved);
	}

    #region TournamentBucketInfo
	public void ParseTournamentBuckets()
	{
		// Rebuilds the map from scratch. Rows without a readable BucketID are skipped, and a
		// repeated ID keeps the last row.
		allTournamentBuckets = new Dictionary<int, TournamentBucketInfo>();
		InfoDoc doc = InfoDocs.GetInfoDoc("TournamentBucketInfo");

		for (int i = 0; i < doc.GetRowCount(); i++)
		{
			TournamentBucketInfo bucketInfo = new TournamentBucketInfo();

			if (!doc.TryGetCell<int>(i, "BucketID", out bucketInfo.bucketID))
				continue;

			doc.TryGetCell<int>(i, "StartStage", out bucketInfo.startStage);
			doc.TryGetCell<int>(i, "EndStage", out bucketInfo.endStage);

			allTournamentBuckets[bucketInfo.bucketID] = bucketInfo;
		}
	}

	public int GetTournamentBracket()
	{
		if (bucketID < 1) // AKA if bucket hasn't been calculated yet
			RefreshBucketID();

		return bucketID;
	}

	public void RefreshBucketID()
	{
		// The bracket follows maxPrestigeStageCount and is recomputed at each status refresh.
		bucketID = CalculateBucketIDFromStage(PrestigeModel.instance.maxPrestigeStageCount);
	}

	/// <summary>
	/// Returns the key of the last bucket visited whose StartStage is at or below the stage;
	/// EndStage is not read. Example: buckets 1, 2 and 3 starting at 0, 100 and 500, with stage
	/// 250, give 2 when visited in that order. With no buckets, or none matching, the result is 1.
	/// Visit order is the dictionary's enumeration order.
	/// </summary>
	public int CalculateBucketIDFromStage(int stage)
	{
		int castStageToBucketID = 1;

		foreach (int bucketInfoID in allTournamentBuckets.Keys)
		{
			TournamentBucketInfo bucketInfo = allTournamentBuckets[bucketInfoID];
			
			if (stage >= bucketInfo.startStage)
				castStageToBucketID = bucketInfoID;
		}

		return castStageToBucketID;
	}
    #endregion
	/// <summary>
	/// Applies each reward kind in the response's rewards object to its model, adds a display line
	/// for each to an animation list, then plays the list. Diamonds alone are granted later, in the
	/// animation's completion callback. Nothing happens when there is no rewards object.
	/// </summary>
	public void parseServerRewards(ServerResponse result)
	{
		ServerResponse rewards = result.GetServerResponse("rewards");
		
		if(rewards != null)
		{
			List<RewardAnimationInfo> rewardsList = new List<RewardAnimationInfo>();
            
//-------------DIAMONDS------------
			int diamonds = 0;
			if(rewards.GetData().ContainsKey("diamonds"))
			{
				// Save Diamonds for update after Reward Animation Panel
				diamonds = rewards.GetValueOrDefault<int>("diamonds", 0);
				
				// Zero or negative diamonds add no entry and grant nothing.
				if(diamonds > 0)
				{
					string diamondsStirng = diamonds + " " + LocalizationModel.GetLocalizedString("DIAMONDS");
					rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.Diamond, diamondsStirng));
				}
			}
 //--------------EQUIPMENT----------------
			if(rewards.GetData().ContainsKey("equipment"))
			{
				List<ServerResponse> equipmentList = rewards.GetServerResponseList("equipment");

				if(equipmentList != null)
				{
					// Sender holds the token list that CollectReward attached, so those backpack
					// items are removed before the new equipment is added.
					List<int> removedTokens = (List<int>)result.Sender;
					if(removedTokens.Count > 0)
						EquipmentModel.instance.RemoveFromBackpack(removedTokens);
                
					foreach(ServerResponse item in equipmentList) 
					{
						EquipmentID typeID = item.GetValueOrDefault<EquipmentID>("id", EquipmentID.WeaponDefault);
						int level = item.GetValueOrDefault<int>("level", 0);
						int slot = item.GetValueOrDefault<int>("slot", 0);
						
						EquipmentModel.instance.AddTournamentEquipment(typeID, level, slot);
						EquipmentInfo einfo = EquipmentModel.instance.GetEquipmentInfo(typeID);
						// Missing equipment info counts as rare. Rarities other than rare and epic
						// get no colored prefix, so their label is just a newline and the item
						// name.
						int rarity = (einfo != null) ? einfo.rarity : EquipmentRarity.RARE;			// 2=Rare
						
						string equipmentStirng = string.Empty;
						if(rarity == EquipmentRarity.RARE)			// Rare
						{
							equipmentStirng = ("<#5F8EED>" + LocalizationModel.GetLocalizedString("RARE").Format(string.Empty) + "</color>").Format();
						}
						else if(rarity == EquipmentRarity.EPIC)	// Legendary
						{
							equipmentStirng = ("<#F9D224>" + LocalizationModel.GetLocalizedString("LEGENDARY").Format(string.Empty) + "</color>").Format();
						}
						
						equipmentStirng = equipmentStirng + "\n" + LocalizationModel.GetLocalizedString(typeID.GetEnumString());
						
						rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.Equipment, equipmentStirng, typeID.GetEnumString(), null, rarity));
					}
				}
			}
 //--------------WEAPON_UPGRADE--------------
			// No Weapon Upgrade rewards for Tournament
 //--------------HELPERWEAPONS--------------
			if(rewards.GetData().ContainsKey("helper_weapons"))
			{
				List<object> helperWeaponList = rewards.GetList("helper_weapons");
				if(helperWeaponList != null)
				{
					foreach(object helperWrap in helperWeaponList)
					{
						HelperID helperWrapType = HelperID.None;
						// Entries that do not convert to HelperID are skipped silently.
						if(helperWrap.TryConvert<HelperID>(out helperWrapType))
						{
							HelperModel.instance.AddHelperWeapon(helperWrapType);
							
							string helperWrapName = LocalizationModel.GetLocalizedString("HELPERNAME_" + helperWrapType.ToString());
							rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.HelperWeapon, helperWrapName, helperWrapType.ToString()));                        
						}
					}                    
				}       
			}
//--------------PETS--------------
			if(rewards.GetData().ContainsKey("pets"))
			{
				List<ServerResponse> petList = rewards.GetServerResponseList("pets");
				if(petList != null)
				{
					foreach(ServerResponse petDict in petList)
					{
						PetID petDictType = petDict.GetValueOrDefault<PetID>("id");
						int petDictLevel = petDict.GetValueOrDefault<int>("level", 0);
						
						// Adds the given level to the pet. The label appends the localized short
						// level with {0} filled, e.g. "3".
						PetModel.instance.AddPetLevel(petDictType, petDictLevel);
						
						string petStirng = LocalizationModel.GetLocalizedString("PET_NAME_" + petDictType);
						petStirng = petStirng + " (" + LocalizationModel.GetLocalizedString("LEVEL_SHORT").ReplaceStringInString("{0}",petDictLevel.ToString()) + ")";
						
						rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.Pet, petStirng, petDictType.ToString()));
					}
				}
			}
//--------------GOLD--------------
			if(rewards.GetData().ContainsKey("monster_gold"))
			{
				// Gold is gained instant
				double goldAmount = rewards.GetValueOrDefault<int>("monster_gold", 0) * MonsterModel.instance.GetMonsterCurrentGold();
				string goldString = goldAmount.ShowDoubleInShortString() + " " + LocalizationModel.GetLocalizedString("GOLD");
				rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.Gold, goldString, "goldReward", delegate(){
					CoinsQueue.FlyInGame(goldAmount, Vector3.zero, 10);
				}));

			}
//--------------PERKS--------------
			if(rewards.ContainsKey("perks"))
			{
				ServerResponse perkDict = rewards.GetServerResponse("perks");
                int perkVal;
				// Each of six perk keys is read separately. Only positive counts credit a perk and
				// add an entry, so the list can gain up to six perk lines.
				perkVal = perkDict.GetValueOrDefault<int>("make_it_rain", 0);
				if(perkVal > 0)
				{
					PerkModel.instance.AddPerkCredit(PerkID.MakeItRain, perkVal);

					string string_makeItRain = perkVal + " " + LocalizationModel.GetLocalizedString("PERK_TITLE_MakeItRain");
					rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.Perk, string_makeItRain, "MakeItRain"));
				}
				perkVal = perkDict.GetValueOrDefault<int>("make_it_rain_clan", 0);
				if(perkVal > 0)
				{
					PerkModel.instance.AddPerkCredit(PerkID.ClanMakeItRain, perkVal);

					string string_clanMakeItRain = perkVal + " " + LocalizationModel.GetLocalizedString("PERK_TITLE_ClanMakeItRain"); 
					rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.Perk, string_clanMakeItRain, "ClanMakeItRain"));
				}
				perkVal = perkDict.GetValueOrDefault<int>("doom", 0);
				if(perkVal > 0)
				{
					PerkModel.instance.AddPerkCredit(PerkID.Doom, perkVal);

					string string_doom = perkVal + " " + LocalizationModel.GetLocalizedString("PERK_TITLE_Doom"); 
					rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.Perk, string_doom, "Doom"));
				}
				perkVal = perkDict.GetValueOrDefault<int>("mana_potion", 0);
				if(perkVal > 0)
				{
					PerkModel.instance.AddPerkCredit(PerkID.ManaPotion, perkVal);
					string string_mana = perkVal + " " + LocalizationModel.GetLocalizedString("PERK_TITLE_ManaPotion"); 
					rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.Perk, string_mana, "ManaPotion"));
				}
				perkVal = perkDict.GetValueOrDefault<int>("power_of_swipe", 0);
				if(perkVal > 0)
				{
					PerkModel.instance.AddPerkCredit(PerkID.PowerOfSwipe, perkVal);
					string string_power = perkVal + " " + LocalizationModel.GetLocalizedString("PERK_TITLE_PowerOfSwipe"); 
					rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.Perk, string_power, "PowerOfSwipe"));
				}
				perkVal = perkDict.GetValueOrDefault<int>("double_damage", 0);
				if(perkVal > 0)
				{
					PerkModel.instance.AddPerkCredit(PerkID.DoubleDamage, perkVal);
					string string_doubleDamage = perkVal + " " + LocalizationModel.GetLocalizedString("PERK_TITLE_DoubleDamage"); 
					rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.Perk, string_doubleDamage, "DoubleDamage"));
				}

			}
//--------------SKILL_POINT--------------
			if(rewards.GetData().ContainsKey("skill_point"))
			{
				// Unlike diamonds, skill points are added and listed whenever the key exists, even
				// when the value is 0.
				int skill_point = rewards.GetValueOrDefault<int>("skill_point", 0);
				
				string skill_pointString = skill_point + " " + LocalizationModel.GetLocalizedString("SKILL_POINT");
				rewardsList.Add(new RewardAnimationInfo(RewardAnimationType.SkillPoint, skill_pointString, "skillPointReward"));
				PlayerModel.instance.AddSkillPoints(skill_point);
			}
			
			// Diamonds are added in this callback, using the captured count, so the balance rises
			// with the animation rather than before it.
			RewardAnimationController.instance.DoRewardAnimation(rewardsList, delegate{
				if(diamonds > 0)
				{                            
					PlayerModel.instance.AddDiamondsWithAnimation(diamonds, DiamondTransactionType.Server);
				}
			}, 5);
		}
	}

	public void UpdateNextTournamentDate(DateTime nextTournamentDate)
	{
		// Only need to ping the server if the time has changed.
		if (nextTournament == null || nextTournament.startTime != nextTournamentDate)
		{
			// On failure nextTournament keeps its old value; the status is refreshed either way.
			ServerAPI.TournamentGetNext(delegate (ServerResponse result) {
				if (result.IsSuccess)
				{
					// A fresh record replaces the old one and carries only type, start and end
					// times.
					nextTournament = new TournamentInfo();
					nextTournament.tournamentType 	= result.GetValueOrDefault<TournamentType>("tournament_type", TournamentType.None);
					nextTournament.startTime      	= result.GetValueOrDefault<DateTime>("next_tournament");
					nextTournament.endTime 			= result.GetValueOrDefault<DateTime>("next_tournament_end");
				}
				RefreshTournamentStatus();
			}, null);
		}
		else
			RefreshTournamentStatus();
	}

	// Grabs the prize list doc based on tournamentType and current bracket so that UI panels can use it to present prize data
	public List<PrizeInfo> TEST_ParsePrizeInfoDoc(TournamentType tournamentType, int tournamentBracket) { return ParsePrizeInfoDoc(tournamentType, tournamentBracket); }
	/// <summary>
	/// Tries the cache first. On a miss it fills the cache for the key from PrizeInfoDoc rows, then
	/// calls itself again so that the cached path decides the answer. Example: bracket 3 with no
	/// rows caches an empty list, recurses, falls back to bracket 2 and returns bracket 2's rows if
	/// any exist.
	/// </summary>
	private List<PrizeInfo> ParsePrizeInfoDoc(TournamentType _tournamentType, int tournamentBracket)
	{
		// This logic is here to help out with Tune Ups. We've hitches sometimes when a bracket exists for a new bracket ID, but that bracket for the tournament type doesn't exist yet in the prize docs.
		// So, when prizes don't exist for a given bracket, we'll try lower brackets until it finds something, and ultimately will return the default tourney unless otherwise it can find prizes for a higher and unexpected bracket ID.
		TournamentType tournamentType = TournamentType.Standard;
		// For bracket 3 the key is "Standard_3", built from the local tournamentType.
		string bracketKey = tournamentType + "_" + tournamentBracket;
		if (allPrizeInfos.ContainsKey(bracketKey))
		{
			if (allPrizeInfos[bracketKey].Count < 1)
			{
				// This is the default if there' no others to try. Bracket 1 without rows gives its empty list.
				if (tournamentBracket <= 1)
					return tournamentBracket < 1 ? ParsePrizeInfoDoc(tournamentType, 1) : allPrizeInfos[bracketKey];
				return ParsePrizeInfoDoc(tournamentType, tournamentBracket-1);
			}

			return allPrizeInfos[bracketKey];
		}

		// The list is registered before the rows are filled, so a bracket with no matching rows
		// stays cached as empty and sends this and later lookups to the fallback above.
		allPrizeInfos[bracketKey] = new List<PrizeInfo>();

		InfoDoc doc = InfoDocs.GetInfoDoc("PrizeInfoDoc");
		for (int i = 0; i < doc.GetRowCount(); i++)
		{
			// Cells are compared as strings, so the type cell must equal GetEnumString and the
			// bracket cell must be the plain integer, e.g. "3".
			if (tournamentType.GetEnumString() != doc.GetCellString(i, "TournamentType"))
				continue;

			if (tournamentBracket.ToString() != doc.GetCellString(i, "TournamentBracket"))
				continue;

			PrizeInfo prizeInfo = new PrizeInfo();
			prizeInfo.tournamentType = tournamentType;
			prizeInfo.tournamentBracket = tournamentBracket;

			// prizeIndex packs only the prizes present into consecutive slots, in the order
			// diamonds, equipment, weapon, premium weapon, egg, perks. A row with 50 diamonds and
			// 2 perks fills slots 0 and 1.
			int prizeIndex = 0;
			doc.TryGetCell<int>(i, "StartRank", out prizeInfo.startRank);
			doc.TryGetCell<int>(i, "EndRank", out prizeInfo.endRank);
         
            int diamondPrize = 0;
            doc.TryGetCell<int>(i, "Diamonds", out diamondPrize);
			if(diamondPrize > 0)
			{
				prizeInfo.prizes[prizeIndex] = "<sprite=\"textSprites\" index=0> " + diamondPrize + " " + LocalizationModel.GetLocalizedString("DIAMONDS");;
				prizeIndex++;
			}

			// The cell is wrapped in brackets so it parses as a JSON array. For example, "2,2,2"
			// becomes [2,2,2]: three items, labeled rare from the first value.
			string equipmentJson = "[" + doc.GetCellString(i, "Equipment") + "]";
			List<int> equipmentList = GHTool.ParseJsonToList<int>(equipmentJson);
			if (equipmentList.Count > 0)
			{
				prizeInfo.prizes[prizeIndex] = "<sprite=\"textSprites\" index=7> ";
				prizeInfo.equipmentCount = equipmentList.Count; // The amount to remove = equipment amount this time assuming they are all the same

				// Only the first value picks the label; values other than 1, 2 or 3 leave just the
				// sprite.
				if (equipmentList[0] == 1)
					prizeInfo.prizes[prizeIndex] += equipmentList.Count + " " + LocalizationModel.GetLocalizedString("EQUIPMENT");
				else if (equipmentList[0] == 2)
					prizeInfo.prizes[prizeIndex] += equipmentList.Count + " " + LocalizationModel.GetLocalizedString("RARE_EQUIPMENT");
				else if (equipmentList[0] == 3)
					prizeInfo.prizes[prizeIndex] += equipmentList.Count + " " + LocalizationModel.GetLocalizedString("LEGENDARY_EQUIPMENT");

				prizeIndex++;
			}
          
			// The same int is reused for the Weapon, PremiumWeapon and Perk counts and reset to 0
			// before each read.
			diamondPrize = 0;
			doc.TryGetCell<int>(i, "Weapon", out diamondPrize);
			if(diamondPrize > 0)
			{
				prizeInfo.prizes[prizeIndex] = "<sprite=\"textSprites\" index=12> " + diamondPrize + " " + LocalizationModel.GetLocalizedString("WEAPON_UPGRADE");
				prizeIndex++;
			}

			diamondPrize = 0;
			doc.TryGetCell<int>(i, "PremiumWeapon", out diamondPrize);
			if(diamondPrize > 0)
			{
				prizeInfo.prizes[prizeIndex] = "<sprite=\"textSprites\" index=13> " + diamondPrize + " " + LocalizationModel.GetLocalizedString("PREMIUM_WEAPON_UPGRADE");
				prizeIndex++;
			}
			
			equipmentJson = "[" + doc.GetCellString(i, "Pet") + "]";
			equipmentList = GHTool.ParseJsonToList<int>(equipmentJson);
			if (equipmentList.Count > 0)
			{
				// Eggs are counted by entry, and a first value of 10 or more labels them golden.
				if (equipmentList[0] >= 10)
				{
					prizeInfo.prizes[prizeIndex] = "<sprite=\"textSprites\" index=4> " + equipmentList.Count + " " + LocalizationModel.GetLocalizedString("GOLDEN_EGG");
				}
				else
				{
					prizeInfo.prizes[prizeIndex] = "<sprite=\"textSprites\" index=10> " + equipmentList.Count + " " + LocalizationModel.GetLocalizedString("EGG");
				}
				prizeIndex++;
			}

			diamondPrize = 0;
			doc.TryGetCell<int>(i, "Perk", out diamondPrize);
			if(diamondPrize > 0)
			{
				prizeInfo.prizes[prizeIndex] = "<sprite=\"textSprites\" index=15> " + diamondPrize + " " + LocalizationModel.GetLocalizedString("PERKS");;
				prizeIndex++;
			}

			// Rows are kept in doc order, and GetTournamentPrize returns the first whose rank
			// range matches.
			allPrizeInfos[bracketKey].Add(prizeInfo);
		}

		// This second pass hits the cache, which applies the empty-bracket fallback.
		return ParsePrizeInfoDoc(tournamentType, tournamentBracket);
	}

	/// <summary>
	/// Example: with rows for ranks 1-1, 2-5 and 6-10, rank 7 returns the third row. A rank outside
	/// every range gives null.
	/// </summary>
	public PrizeInfo GetTournamentPrize(int rank)
	{
		// This local list shadows the cache field of the same name.
		List<PrizeInfo> allPrizeInfos = GetAllTournamentPrizes();
		if (allPrizeInfos != null)
			for(int i = 0; i < allPrizeInfos.Count; i++)
			{
				PrizeInfo info = allPrizeInfos[i];
				if (rank >= info.startRank && rank <= info.endRank)
					return info;
			}
		return null;
	}

	public List<PrizeInfo> GetAllTournamentPrizes()
	{
		TournamentInfo infoForRules = null;
		// Chooses the tournament the same way GetTournamentRules does.
		if (tournamentStatus == TournamentStatus.Available || tournamentStatus == TournamentStatus.None)
			infoForRules = TournamentModel.instance.nextTournament;
		else
			infoForRules = TournamentModel.instance.currentTournament;

		// The bracket comes from the player's prestige stage, not from anything stored on the
		// tournament.
		if (infoForRules != null)
			return ParsePrizeInfoDoc(infoForRules.tournamentType, GetTournamentBracket());
		else
			return new List<PrizeInfo>();
	}

	void ClearPrizeInfoCache()
	{
		allPrizeInfos.Clear();
	}

	#endregion //API
}
