/*
 * Drives the skill tree panel: it shows each talent button's level and lock state and a detail
 * panel for the selected talent, and lets the player spend skill points on upgrades or pay
 * diamonds to reset the tree. Upgrades are applied at once to a UI-side level map and the local
 * point balance, while the count of each upgrade is queued in a pending map. A throttle made of
 * CallServer, LaunchServerCall and WaitForNextServerCall sends the queue in batches, one request
 * at a time. Upgrade_Callback then rebuilds the UI map from the model, whether the request
 * succeeded or failed. Init must run before any handler, because it builds the maps and wires the
 * batching delegate.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class SkillTreePanelScript : PanelScript {

	public BoxCollider blocker;

	[Header("Main Stuff")]
	public GameObject mainContainer;

	public tk2dUIItem[] skillTreeButtons;
	public tk2dUIItem upgradeButton,resetButton;

	public GameObject lockedBlocker;
	public GameObject borderHighlight;
	public TextMeshPro currentSkillPoints;

	[Header("Bottom Panel")]
	public tk2dSprite currentIcon; // icon off to the side
	public TextMeshPro titleText; // name of skill
	public TextMeshPro talentLevelText; // text for level of talent
	public TextMeshPro costText; // cost of next talent upgrade
	public TextMeshPro currentSkillDescText; // description of current talent
	public TextMeshPro currentSkillAmountText; // amount of current talent
	public TextMeshPro currentSkillNextDescText; // description of next talent
	public TextMeshPro upgradeButtonText; // button text unlock/upgrade
	public TextMeshPro stageLevelRequirementText; // text for stage that is required to be reached before upgrading stats
	public GameObject nextUpgradeText; // next upgrade desc

	public tk2dSprite resetBlinkSprite;

	/// <summary>
	/// Upgrades tapped but not yet sent, counted per talent; the whole map goes out as one request
	/// and is then cleared.
	/// </summary>
	private Dictionary<TalentID,int> idToUpgradeTimesDict = new Dictionary<TalentID,int>(GHComparers.TalentIDComparer); //Track how many times a skill has been upgraded
	/// <summary>
	/// False while a batch is waiting to be sent or awaiting its response; ServerResponseCallback
	/// and the reset response set it back to true.
	/// </summary>
	private bool canCallServer = true;
	/// <summary>
	/// Delay before a batch is sent, so taps in this window join the same request.
	/// </summary>
	private float serverGapTime = 0.5f;
	/// <summary>
	/// How often a waiting call rechecks whether the previous request has returned.
	/// </summary>
	private float serverPollTime = 1.0f;

	private TalentItemScript currentSelectedSkill; //Keep track of selected skill

	public Action<TalentID> SkillTreeSkillChangedDelegate;

	/// <summary>
	/// Levels as the player sees them, including upgrades not yet confirmed; rebuilt from the model
	/// on Init and on every upgrade response.
	/// </summary>
	private Dictionary<TalentID,int> UI_idToLevelDict; //Internal dictionary to track upgrades without updating model, for tapbar.
	private bool panelClosing;
	private bool isWaiting;
	/// <summary>
	/// Skill points spent locally that the server has not yet confirmed; refunded in full if a
	/// batch fails.
	/// </summary>
	private int spentPointsServer;
	/// <summary>
	/// Snapshot of spentPointsServer taken at send time, so a success subtracts only what that
	/// batch covered. Example: 3 points sent, 2 more spent while in flight, so 5 minus 3 leaves 2
	/// still pending.
	/// </summary>
	private int previousPointsServer;

	/// <summary>
	/// Sends the pending map and clears it. It is invoked by LaunchServerCall and by Close.
	/// </summary>
	private Action ServerReturnCallDelegate;

	public void Init(int indexToStartWith = 0){
		//called when panel is activated
		Singleton<LocalizationModel>.instance.SetFont(titleText);
		title.text = LocalizationModel.GetLocalizedString("SKILL_TREE");

		panelClosing = false;
		mainContainer.SetActive (true);
		blocker.enabled = true;
		// The model is initialised first because the UI level map below is copied from its
		// idToLevelDict.
		Singleton<SkillTreeModel>.instance.Init(); //Init model
		UpdatePlayerPointText(); //Update skillpoints

		UI_idToLevelDict = new Dictionary<TalentID, int>(Singleton<SkillTreeModel>.instance.idToLevelDict, GHComparers.TalentIDComparer); //Match dict of levels to upgraded model
		idToUpgradeTimesDict = new Dictionary<TalentID,int>(GHComparers.TalentIDComparer);
		// Any queue left from an earlier session is dropped before the buttons are rebuilt.
		ClearCurrentUpgradedTimes();
		for(int i = 0; i < skillTreeButtons.Length; i++){ //Loop through buttons
			if(skillTreeButtons[i] == null){
				continue;
			}
			TalentItemScript skillTreeItemScript = skillTreeButtons[i].GetComponent<TalentItemScript>();
			// The lambda captures the per-iteration local, so each button selects its own talent.
			skillTreeButtons[i].OnClick += () => { 
				Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1,AudioGroupEnum.SoundEffects,1);
				SkillTreeButtonClicked(skillTreeItemScript);
			};
			// Indexing throws if a button's talent has no entry in the model's level map.
			int levelUI = UI_idToLevelDict[skillTreeItemScript.skillTreeID];
			skillTreeItemScript.Init(levelUI,levelUI>0);
			TweenUpgrade(skillTreeItemScript);
			UpdateSkillButtons(skillTreeItemScript);
		}
		upgradeButton.OnClick += UpgradeButtonPressed;
		resetButton.OnClick += ResetButtonClicked;
		Singleton<PlayerModel>.instance.SkillPointChangedDelegate += SkillPointChangedHandler;
		// Runs the handler once so the reset button's visibility matches the current state before
		// any change event fires.
		SkillPointChangedHandler((int)Singleton<PlayerModel>.instance.skillPointsSpentServer);
		// Records the points this batch covers, sends the pending counts and clears the map
		// straight away. Taps made while the request is in flight start a fresh batch. The
		// response runs Upgrade_Callback first and then ServerResponseCallback.
		ServerReturnCallDelegate += delegate() {
			previousPointsServer = spentPointsServer;
			ServerAPI.UpdateSkillTree(idToUpgradeTimesDict, delegate (ServerResponse response) { Upgrade_Callback(response); ServerResponseCallback(response);}, null);
			ClearCurrentUpgradedTimes();
		};
		// Selecting the start button also sets the upgrade button state and starts the waiting
		// coroutine.
		SkillTreeButtonClicked(skillTreeButtons[indexToStartWith].GetComponent<TalentItemScript>()); //Select default skill
		currentSelectedSkill.Highlight(true);
		borderHighlight.transform.position = new Vector3(currentSelectedSkill.transform.position.x,currentSelectedSkill.transform.position.y,borderHighlight.transform.position.z);
		UpdateLanguage(LocalizationModel.currentLanguage);
		UpdateBottomPanel();
	}

	public override void UpdateLanguage (Language language)
	{
		base.UpdateLanguage (language);
		Singleton<LocalizationModel>.instance.SetFont(currentSkillPoints,language);
		Singleton<LocalizationModel>.instance.SetFont(title,language);
		Singleton<LocalizationModel>.instance.SetFont(titleText,language);
		Singleton<LocalizationModel>.instance.SetFont(talentLevelText,language);
		Singleton<LocalizationModel>.instance.SetFont(costText,language);
		Singleton<LocalizationModel>.instance.SetFont(currentSkillDescText,language);
		Singleton<LocalizationModel>.instance.SetFont(currentSkillAmountText,language);
		Singleton<LocalizationModel>.instance.SetFont(currentSkillNextDescText,language);
		Singleton<LocalizationModel>.instance.SetFont(upgradeButtonText,language);
		Singleton<LocalizationModel>.instance.SetFont(stageLevelRequirementText,language);
	}

	/// <summary>
	/// The passed value is not read; visibility depends only on the server-side spent count, so the
	/// reset button is hidden while nothing has been spent there.
	/// </summary>
	private void SkillPointChangedHandler(int skillPoints){
		//Check if reset button should be displayed
		if(Singleton<PlayerModel>.instance.skillPointsSpentServer == 0){
			resetButton.gameObject.SetActive(false);
		}
		else{
			resetButton.gameObject.SetActive(true);
		}
	}

	public void ClickAtIndex(int index){
		SkillTreeButtonClicked(skillTreeButtons[index].GetComponent<TalentItemScript>());
	}

	private void ResetButtonClicked(){
		Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1,AudioGroupEnum.SoundEffects,1);

		int diamondCost = Singleton<SkillTreeModel>.instance.GetCurrentResetCost();
		// The cost is put into the localized text with a sprite tag drawn by TextMeshPro.
		Singleton<PanelModel>.instance.CreateConfirmationPanel(LocalizationModel.GetLocalizedString("CONFIRMATION"),LocalizationModel.GetLocalizedString("SKILL_TREE_RESET_CONFIRMATION").Replace("{0}",diamondCost+"<sprite=\"textSprites\" index=0>"),delegate(PanelScript panel) {
			//Player has enough diamonds
			if(Singleton<PlayerModel>.instance.CheckEnoughDiamondsShowPanel(diamondCost,PurchaseType.SkillTreeReset)){
				// Stops any queued or polling upgrade send, so no batch goes out between the reset
				// request and its response.
				StopAllCoroutines(); //Stop any background tasks
				// The returned id is kept so this exact blocker is removed when the response
				// arrives.
				int screenBlockerID = ScreenBlocker.Add(30);
				ServerAPI.ResetSkillTree(delegate(ServerResponse response) {
					ScreenBlocker.Remove(screenBlockerID);
					canCallServer = true; //StopAllCoroutines above may have stopped a send that set this false
					//Success
					if(response.IsSuccess){
						StartCoroutine(ResetBlinkAnim());
						// Diamonds are deducted only after the server confirms the reset.
						Singleton<PlayerModel>.instance.SpendDiamonds(diamondCost,DiamondTransactionType.Server);
						Singleton<PlayerModel>.instance.SyncSkillPoints(response.GetData()); //Update SP
						ClearCurrentUpgradedTimes(); //Upgrades not yet sent are undone by the reset
						spentPointsServer = 0;
						Singleton<SkillTreeModel>.instance.ResetSkills(); //Update Model
						UpdatePlayerPointText();

						//Update UI
						for(int i = 0; i < skillTreeButtons.Length; i++){
							if(skillTreeButtons[i] != null && gameObject.activeInHierarchy){ //If this fails, assume change panels
								TalentItemScript skillTreeItemScript = skillTreeButtons[i].GetComponent<TalentItemScript>();
								// Each level is zeroed in the UI map as well as in the model,
								// because the UI map is what every display method reads.
								UI_idToLevelDict[skillTreeItemScript.skillTreeID] = 0;
								skillTreeItemScript.Init(0,0 > 0);
								skillTreeItemScript.CanUpgrade(false);
								UpdateSkillButtons(skillTreeItemScript);
								TweenUpgrade(skillTreeItemScript);
							}
						}

						// Selection falls back to the first button, because the old selection may
						// now be locked.
						SkillTreeButtonClicked(skillTreeButtons[0].GetComponent<TalentItemScript>()); //Select default skill

					}
					else{
						Singleton<PanelModel>.instance.CreateAlertPanel(LocalizationModel.GetLocalizedString("ERROR_HEADER"),LocalizationModel.GetLocalizedString("SKILL_TREE_RESET_ERROR"));
					}
				});
			}
		});
	}

	/// <summary>
	/// Shows the overlay at 70% alpha for one frame, then fades it linearly to transparent over
	/// half a second. Example: 0.25 s in gives an alpha of 0.35.
	/// </summary>
	IEnumerator ResetBlinkAnim(){
		Color whiteWithAlpha = new Color(1,1,1,0.7f);
		Color whiteNoAlpha = new Color(1,1,1,0);

		resetBlinkSprite.gameObject.SetActive(true);
		resetBlinkSprite.color = whiteWithAlpha;
		yield return new WaitForEndOfFrame();

		float colorFadeTime = 0.5f;
		float timer = 0;
		while(timer < colorFadeTime){
			resetBlinkSprite.color = Color.Lerp(whiteWithAlpha,whiteNoAlpha,timer/colorFadeTime);
			yield return null;
			timer += Time.deltaTime;
		}
		// Sets the colour to fully clear explicitly, because the loop can end before the lerp
		// reaches 1.
		resetBlinkSprite.color = Color.clear;
		resetBlinkSprite.gameObject.SetActive(false);
	}

	private void SkillTreeButtonClicked(TalentItemScript skillTreeIS){
		if(currentSelectedSkill != null && gameObject.activeInHierarchy){ //If this fails, assume change panels
			currentSelectedSkill.Highlight(false); //Deselect Previous
		}
		skillTreeIS.Highlight(true);
		currentSelectedSkill = skillTreeIS;
		borderHighlight.transform.position = new Vector3(currentSelectedSkill.transform.position.x,currentSelectedSkill.transform.position.y,borderHighlight.transform.position.z);

		// Indexing throws if the talent is missing from the model's skill dictionary.
		bool prereqUnlocked = IsPrereqUnlocked(Singleton<SkillTreeModel>.instance.idToSkillDict[currentSelectedSkill.skillTreeID]);
		// The button is enabled only when the talent has a next cost, the player can afford it,
		// its prerequisite has a level above zero and its stage requirement is met.
		SetUpgradeButtonActive(CanUpgrade(currentSelectedSkill.skillTreeID) && prereqUnlocked && Singleton<SkillTreeModel>.instance.GetStageReqMet(currentSelectedSkill.skillTreeID));

		UpdateBottomPanel();

		// Started by name so CallServer can stop it with StopCoroutine by name.
		StartCoroutine("WaitForNextServerCall");
	}

	private void ClearCurrentUpgradedTimes(){
		idToUpgradeTimesDict.Clear();
	}

	/// <summary>
	/// Any existing waiter is stopped first. If no request is in flight a send is scheduled;
	/// otherwise a new waiter polls until the current request returns and then calls back here.
	/// </summary>
	public void CallServer(){
		StopCoroutine("WaitForNextServerCall");
		isWaiting = false;
		if(canCallServer){
			StartCoroutine(LaunchServerCall());
		}
		else if(isWaiting == false){
			StartCoroutine("WaitForNextServerCall");
		}
	}

	IEnumerator LaunchServerCall(){
		// Set before the delay, so a second CallServer during the gap starts a waiter rather than
		// a second send.
		canCallServer = false;
		isWaiting = false;
		yield return new WaitForSeconds(serverGapTime);
		if(ServerReturnCallDelegate != null) ServerReturnCallDelegate();
	}

	IEnumerator WaitForNextServerCall(){
		isWaiting = true;
		WaitForSeconds waitTime = new WaitForSeconds(serverPollTime);
		// Rechecks once per poll interval until the response handler or the reset sets the flag.
		while(canCallServer == false){
			yield return waitTime;
		}
		isWaiting = false;
		CallServer();
	}

	private void ServerResponseCallback(ServerResponse result){
		//allow calling again. Limits server calls
		canCallServer = true;

		if(result.IsSuccess){
		}
		else{
			Singleton<PanelModel>.instance.CreateAlertPanel(LocalizationModel.GetLocalizedString("ERROR_HEADER"),LocalizationModel.GetLocalizedString("SKILL_TREE_SERVER_ERROR1"));
			// On failure, queued sends and waiters are stopped; Upgrade_Callback has already
			// refunded the points.
			StopAllCoroutines();
		}

		// Close sets panelClosing after it flushes the queue, so the panel is actually destroyed
		// only when that final response arrives.
		if(panelClosing && gameObject != null){
			base.DestroyPanel(); //Destroy if close has been clicked. This will ensure that all the requirements have been set
		}
	}
	
	private void UpgradeButtonPressed(){
		// When not synced, no upgrade is attempted and the panel closes after the alert.
		if(Singleton<AccountModel>.instance.IsSyncedToServer()){
			if(currentSelectedSkill != null){
				Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton1,AudioGroupEnum.SoundEffects,1);
				int currentLevel = UI_idToLevelDict[currentSelectedSkill.skillTreeID];
				Talent skillItem = Singleton<SkillTreeModel>.instance.idToSkillDict[currentSelectedSkill.skillTreeID];
				// Entry n holds the cost of going from level n to n+1; a cost of -1 marks the top
				// level.
				TalentInfoItem talentInfo = skillItem.upgradeInfoList[currentLevel];

				if(talentInfo.unlockCost == -1){ //Maxxed
					UpdateBottomPanel();
					return;
				}

				//Checks for enough skill points
				if((Singleton<SkillTreeModel>.instance.GetSkillCapped(currentSelectedSkill.skillTreeID) == false) && Singleton<PlayerModel>.instance.SpendSkillPoints(talentInfo.unlockCost)){ //Spend Skillpoints

					spentPointsServer += talentInfo.unlockCost;
					// Keeps the TalentID.None key out of the UI level map.
					if(UI_idToLevelDict.ContainsKey(TalentID.None)){
						UI_idToLevelDict.Remove(TalentID.None);
					}

					if(idToUpgradeTimesDict.ContainsKey(currentSelectedSkill.skillTreeID)){
						idToUpgradeTimesDict[currentSelectedSkill.skillTreeID]++;
					}
					else{
						idToUpgradeTimesDict.Add(currentSelectedSkill.skillTreeID,1);
					}

					// The UI map moves ahead of the model here; the model changes only when
					// Upgrade_Callback applies the server's levels.
					UI_idToLevelDict[currentSelectedSkill.skillTreeID]++; //Update UI

					currentSelectedSkill.Unlock(true);
					currentSelectedSkill.BlinkUpgrade();

					for(int i = 0; i < skillTreeButtons.Length; i++){ //Loop through buttons
						if(skillTreeButtons[i] != null){
							TalentItemScript skillTreeItemScript = skillTreeButtons[i].GetComponent<TalentItemScript>();
							if(currentSelectedSkill.skillTreeID == skillTreeItemScript.skillTreeID){ //Found Current Skill
								UpdateSkillButtons(skillTreeItemScript);
							}
							TweenUpgrade(skillTreeItemScript);
						}
					}

					// Queues this upgrade through the throttle rather than sending it directly.
					CallServer();

					UpdatePlayerPointText(); //Required UIUpdate
				}
				// Rechecked because the spend may have made the next level unaffordable or reached
				// the top level.
				SetUpgradeButtonActive(CanUpgrade(currentSelectedSkill.skillTreeID) && Singleton<SkillTreeModel>.instance.GetStageReqMet(currentSelectedSkill.skillTreeID));

				// Refreshes every button, because spent points change which other talents are
				// affordable.
				for(int i = 0; i < skillTreeButtons.Length; i++){
					if(skillTreeButtons[i] != null){
						TalentItemScript skillTreeItemScript = skillTreeButtons[i].GetComponent<TalentItemScript>();
						UpdateSkillButtons(skillTreeItemScript);
						if(skillTreeItemScript.skillTreeID != currentSelectedSkill.skillTreeID){
							skillTreeItemScript.Highlight(false);
						}
					}
				}

				UpdateBottomPanel(); //Update UI after upgrade
				currentSelectedSkill.Highlight(true);
				borderHighlight.transform.position = new Vector3(currentSelectedSkill.transform.position.x,currentSelectedSkill.transform.position.y,borderHighlight.transform.position.z);

			}
		}
		else{
			Singleton<PanelModel>.instance.CreateAlertPanel(LocalizationModel.GetLocalizedString("ERROR_HEADER"),LocalizationModel.GetLocalizedString("INTERNET_REQUIRED"));
			DestroyPanel();
		}
	}

	/// <summary>
	/// On success, writes each returned level into the model, ignoring unknown ids, then syncs
	/// points and reapplies bonuses. On failure, refunds every unconfirmed point and drops the
	/// queue. Either way, the UI map is recopied from the model, which discards unconfirmed UI
	/// levels.
	/// </summary>
	private void Upgrade_Callback(ServerResponse response){

		if(response.IsSuccess){
			//ITemized item list with results
			List<object> results = response.GetValueOrEmpty<List<object>>("skills");

			for(int i = 0; i < results.Count; i++){
				Dictionary<string,object> szSkills = (Dictionary<string,object>)results[i];

				string skillIDAsString = szSkills["skill_id"].ToString();
				// Enum.Parse throws when the id string matches no TalentID name.
				TalentID skillID = (TalentID)System.Enum.Parse(typeof(TalentID),skillIDAsString);

				int level = int.Parse(szSkills["level"].ToString());
				if(Singleton<SkillTreeModel>.instance.idToLevelDict.ContainsKey(skillID)){
					Singleton<SkillTreeModel>.instance.idToLevelDict[skillID] = level;
				}
			}

			Singleton<PlayerModel>.instance.SyncSkillPoints(response.GetData()); //Sync points and update model
			Singleton<SkillTreeModel>.instance.ApplyAllBonuses();
			spentPointsServer -= previousPointsServer;

		}
		else{
			ClearCurrentUpgradedTimes();
			// Refunds the whole unconfirmed total, which also covers upgrades queued after this
			// batch was sent, since the queue is cleared above.
			Singleton<PlayerModel>.instance.AddSkillPoints(spentPointsServer);
			spentPointsServer = 0;
		}
		//Regardless of success or fail. Update the UI and make sure the resources are accurate
		UI_idToLevelDict.Clear();
		UI_idToLevelDict = new Dictionary<TalentID, int>(Singleton<SkillTreeModel>.instance.idToLevelDict,GHComparers.TalentIDComparer); //Match dict of levels to upgraded model

		for(int i = 0; i < skillTreeButtons.Length; i++){
			if(skillTreeButtons[i] != null){
				TalentItemScript skillTreeItemScript = skillTreeButtons[i].GetComponent<TalentItemScript>();
				UpdateSkillButtons(skillTreeItemScript);
				if(skillTreeItemScript.skillTreeID != currentSelectedSkill.skillTreeID){
					skillTreeItemScript.Highlight(false);
				}
			}
		}
		UpdateBottomPanel(); //Update UI after upgrade
		if(currentSelectedSkill != null){			//Blocker null on scene transition
			currentSelectedSkill.Highlight(true);
			borderHighlight.transform.position = new Vector3(currentSelectedSkill.transform.position.x,currentSelectedSkill.transform.position.y,borderHighlight.transform.position.z);
		}
		UpdatePlayerPointText();
	}

	/// <summary>
	/// Buttons that are inactive in the hierarchy are left alone. The tween plays only on a talent
	/// that is still at level 0 but can be unlocked now: affordable, stage met and prerequisite
	/// done.
	/// </summary>
	private void TweenUpgrade(TalentItemScript talentItemScript){
		if(talentItemScript.gameObject.activeInHierarchy == false){
			return;
		}
		TalentID prereq = Singleton<SkillTreeModel>.instance.idToSkillDict[talentItemScript.skillTreeID].requirement;
		bool isPrereqUnlocked = (prereq == TalentID.None);
		// Uses ContainsKey because the prerequisite may be TalentID.None, which may not be in the
		// map.
		if(UI_idToLevelDict.ContainsKey(prereq)){
			isPrereqUnlocked = isPrereqUnlocked || (UI_idToLevelDict[prereq] > 0);
		}

		if(CanUpgrade(talentItemScript.skillTreeID) && isPrereqUnlocked && UI_idToLevelDict[talentItemScript.skillTreeID] == 0){
			talentItemScript.TweenUpgrade();
		}
		else{
			talentItemScript.StopTweenUpgrade();
		}
	}

	/// <summary>
	/// Fills the detail panel for the selected talent from the UI level map, so unconfirmed
	/// upgrades are already shown.
	/// </summary>
	private void UpdateBottomPanel(){
		if(currentSelectedSkill == null){
			GHDebug.LogError("No skill was selected somehow");
			return;
		}
		int currentLevel = UI_idToLevelDict[currentSelectedSkill.skillTreeID];
		Talent skillItem = Singleton<SkillTreeModel>.instance.idToSkillDict[currentSelectedSkill.skillTreeID];

		titleText.text = LocalizationModel.GetLocalizedString(currentSelectedSkill.localizationTextHeader);
		currentIcon.SetSprite(currentSelectedSkill.mainIcon.GetComponent<tk2dSprite>().spriteId);

		string nextDescLocalized = LocalizationModel.GetLocalizedString(currentSelectedSkill.localizationTextHeader+"_NEXTDESC");
		if(currentLevel < skillItem.upgradeInfoList.Count){ //Just check if new upgrade can be reached
			// At level 0 the amount shown is the level 1 amount, the value the unlock would give;
			// otherwise the current level's amount is used. Example: level 0 shows entry 1, level
			// 3 shows entry 3.
			double amount = currentLevel == 0 ? skillItem.upgradeInfoList[currentLevel+1].amount : skillItem.upgradeInfoList[currentLevel].amount;
			currentSkillAmountText.text = nextDescLocalized.Replace("{0}",GHTool.ShowDoubleInShortString(amount));
			currentSkillDescText.text = LocalizationModel.GetLocalizedString(currentSelectedSkill.localizationTextHeader+"_DESC");
			currentSkillDescText.text = currentSkillDescText.text.Replace("{0}",GHTool.ShowDoubleInShortString(amount));
		}

		// The next-level text changes only while another entry exists after the current one; at
		// level 0 it shows an availability message instead.
		if((currentLevel+1) < skillItem.upgradeInfoList.Count){
			double amountRight= skillItem.upgradeInfoList[(currentLevel+1)].amount;
			string currentSkillDesc = LocalizationModel.GetLocalizedString(currentSelectedSkill.localizationTextHeader+"_NEXTDESC");
			currentSkillDesc = currentSkillDesc.Replace("{0}",GHTool.ShowDoubleInShortString(amountRight));

			currentSkillNextDescText.text = (currentLevel == 0 ? LocalizationModel.GetLocalizedString("SKILL_TREE_REQ_AVAILABLE") : currentSkillDesc);
		}

		if(currentLevel > 0){ //Skill has been unlocked
			SetLockedBlockerActive(false);
			talentLevelText.text = GHTool.Format(LocalizationModel.GetLocalizedString("LEVEL_SHORT"),"<color=#00BFFFFF>"+currentLevel+"</color>");
			upgradeButtonText.text = LocalizationModel.GetLocalizedString("UPGRADE");
			// A -1 cost at the current index means no further level, so MAX is shown and the
			// locked blocker hides the next-upgrade text.
			if(skillItem.upgradeInfoList[currentLevel].unlockCost != -1){
				costText.text = GHTool.Format(LocalizationModel.GetLocalizedString("NUM_SKILL_POINTS"),Singleton<SkillTreeModel>.instance.idToSkillDict[currentSelectedSkill.skillTreeID].upgradeInfoList[currentLevel].unlockCost.ToString());
				currentSelectedSkill.SetLevelText(currentLevel+"");
			}
			else{ //Maxxed out
				costText.text = LocalizationModel.GetLocalizedString("MAX");
				currentSelectedSkill.SetLevelText(currentLevel+"");
				SetLockedBlockerActive(true);
				stageLevelRequirementText.text = LocalizationModel.GetLocalizedString("MAX");
			}
			
			currentSelectedSkill.Unlock(true);
			
		}
		else{ //Skill can't be upgraded or is completely locked
			// A locked talent shows its stage requirement and the cost of the first unlock, which
			// is entry 0.
			SetStageAvailable();
			talentLevelText.text = "<color=#B3B3B3FF>"+LocalizationModel.GetLocalizedString("LOCKED")+"</color>";
			upgradeButtonText.text = LocalizationModel.GetLocalizedString("UNLOCK");
			costText.text = GHTool.Format(LocalizationModel.GetLocalizedString("NUM_SKILL_POINTS"),Singleton<SkillTreeModel>.instance.idToSkillDict[currentSelectedSkill.skillTreeID].upgradeInfoList[currentLevel].unlockCost.ToString());
		}
	}

	/// <summary>
	/// Sets a button's unlocked look, prerequisite state and affordability from the UI level map;
	/// talents missing from the map are logged and skipped.
	/// </summary>
	private void UpdateSkillButtons(TalentItemScript skillTreeItemScript){
		if(!UI_idToLevelDict.ContainsKey(skillTreeItemScript.skillTreeID)){
			GHDebug.LogError(skillTreeItemScript.skillTreeID+" skill not found");
			return;
		}
		TalentID skillID = skillTreeItemScript.skillTreeID;
		TalentID prereq = Singleton<SkillTreeModel>.instance.idToSkillDict[skillID].requirement;
		int currentLevel = UI_idToLevelDict[skillTreeItemScript.skillTreeID];

		if(currentLevel <= 0){//Item is not purchased
			skillTreeItemScript.Unlock(false);
		}
		else{
			skillTreeItemScript.Unlock(true);
		}
		// The value passed is true when the prerequisite is satisfied, that is, when there is none
		// or it has a level above zero.
		skillTreeItemScript.SetPrereqLocked((prereq == TalentID.None || UI_idToLevelDict[prereq] > 0));
		skillTreeItemScript.CanUpgrade(CanUpgrade(skillTreeItemScript.skillTreeID));
	}

	/// <summary>
	/// Besides the visual change, the collider is switched, so a grey button ignores taps.
	/// </summary>
	private void SetUpgradeButtonActive(bool isActive){
		if(isActive){
			upgradeButton.transform.FindChild("UnlockedIcon").GetComponent<tk2dSprite>().SetSprite("buttonBlueBig");
			upgradeButton.transform.FindChild("CostText").GetComponent<TextMeshPro>().color = Color.white;
			upgradeButton.transform.FindChild("BuyText").GetComponent<TextMeshPro>().color = Color.white;
			upgradeButton.GetComponent<BoxCollider>().enabled = true;
		}
		else{
			upgradeButton.transform.FindChild("UnlockedIcon").GetComponent<tk2dSprite>().SetSprite("grayButtonBig");
			upgradeButton.transform.FindChild("CostText").GetComponent<TextMeshPro>().color = new Color(0.82f,0.82f,0.82f);
			upgradeButton.transform.FindChild("BuyText").GetComponent<TextMeshPro>().color = new Color(0.82f,0.82f,0.82f);
			upgradeButton.GetComponent<BoxCollider>().enabled = false;
		}
	}

	/// <summary>
	/// The model's unlock cost is read twice; -1 means fully upgraded. The prerequisite is not
	/// checked here, so callers combine it separately.
	/// </summary>
	private bool CanUpgrade(TalentID talentID){
		return Singleton<SkillTreeModel>.instance.GetCurrentUnlockCost(talentID) != -1 && Singleton<PlayerModel>.instance.skillPoints >= Singleton<SkillTreeModel>.instance.GetCurrentUnlockCost(talentID) && Singleton<SkillTreeModel>.instance.GetStageReqMet(talentID);
	}

	/// <summary>
	/// Throws if the prerequisite is a real id missing from the UI level map.
	/// </summary>
	private bool IsPrereqUnlocked(Talent talentItem){
		TalentID prereq = talentItem.requirement;
		return (prereq == TalentID.None || UI_idToLevelDict[prereq] > 0);
	}

	private void UpdatePlayerPointText(){
		currentSkillPoints.text = LocalizationModel.GetLocalizedString("SKILL_TREE_POINT_AVAILABLE").Replace("{0}",Singleton<PlayerModel>.instance.skillPoints.ToString());
	}

	private void SetStageAvailable(){
		int levelReq = Singleton<SkillTreeModel>.instance.idToSkillDict[currentSelectedSkill.skillTreeID].stageRequirement;

		// The blocker is shown while the stage requirement is not met, and it hides the
		// next-upgrade text.
		SetLockedBlockerActive(!Singleton<SkillTreeModel>.instance.GetStageReqMet(currentSelectedSkill.skillTreeID));
		Singleton<LocalizationModel>.instance.SetFont(stageLevelRequirementText);
		stageLevelRequirementText.text = GHTool.Format(LocalizationModel.GetLocalizedString("STAGE_AVAILABLE"),levelReq.ToString());
	}

	private void SetLockedBlockerActive(bool active){
		nextUpgradeText.SetActive(!active);
		lockedBlocker.SetActive(active);
	}

	/// <summary>
	/// Unsubscribes and stops coroutines, then Close flushes the queue; the final teardown happens
	/// in ServerResponseCallback.
	/// </summary>
	public override void DestroyPanel (){
		Singleton<PlayerModel>.instance.SkillPointChangedDelegate -= SkillPointChangedHandler;
		StopAllCoroutines ();
		StartCoroutine (Close());
	}

	IEnumerator Close(Action callback = null){
		mainContainer.SetActive (false);

		// Sends whatever is still queued, even an empty map, so a response always comes back to
		// finish the teardown.
		if(ServerReturnCallDelegate != null) ServerReturnCallDelegate(); //Calls all server requests that potentially has not been sent before panel closes
		blocker.enabled = false;
		panelClosing = true;
		yield return null;
	}
}
