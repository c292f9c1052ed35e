using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Spawns a fairy now and then (now and then a fat one carrying a perk from the server), picks each
/// fairy's reward from the FairyRewardInfo doc and shows the bar naming what a chest gave.
/// </summary>
public class FairyController : Singleton<FairyController>
{
	public bool isVideo;
	public bool optionFairyVideoOn = true;

	public float spawnIntervalMin = 15f;
	public float spawnIntervalMax = 30f;
	public float fairyLifeTime = 30f;
	public float fatFairyChance = 0.05f;
	public int maxFairies = 1;
	public float spawnX = 8f;
	public float spawnY = 5f;
	public float spawnZ = -5f;
	// Chest gold in monster drops at the current stage; the video offer pays more.
	public double fairyGoldMonsterMult = 10;
	public double fairyAdsGoldMonsterMult = 50;
	public float rewardBarTime = 3f;

	private static readonly FairyReward[] fatFairyRewards = {
		FairyReward.FatFairyPerkDoom, FairyReward.FatFairyPerkClanMakeItRain, FairyReward.FatFairyPerkMakeItRain,
		FairyReward.FatFairyPerkPowerOfSwipe, FairyReward.FatFairyPerkDoubleDamage };
	private static readonly PerkID[] fatFairyPerks = {
		PerkID.Doom, PerkID.ClanMakeItRain, PerkID.MakeItRain, PerkID.PowerOfSwipe, PerkID.DoubleDamage };

	private List<FairyScript> fairies = new List<FairyScript>();
	private List<FairyReward> rewards;
	private List<int> rewardWeights;
	private List<bool> rewardIsVideo;
	private float spawnTimer;
	private float nextSpawnTime;
	private bool waitingForFatFairy;
	private GameObject rewardBar;

	void Start()
	{
		nextSpawnTime = Random.Range(spawnIntervalMin, spawnIntervalMax);
	}

	void Update()
	{
		if (!GameController.isGameLoaded)
			return;
		fairies.RemoveAll(f => f == null);
		if (fairies.Count >= maxFairies || waitingForFatFairy)
			return;
		spawnTimer += Time.deltaTime;
		if (spawnTimer >= nextSpawnTime) {
			spawnTimer = 0f;
			nextSpawnTime = Random.Range(spawnIntervalMin, spawnIntervalMax);
			if (Random.value < fatFairyChance)
				SpawnFatFairy();
			else
				SpawnFairy();
		}
	}

	/// <summary>
	/// Flies a fairy in from a random side; FairyReward.None lets GenerateReward pick its reward.
	/// </summary>
	public FairyScript SpawnFairy(FairyReward reward = FairyReward.None)
	{
		FairyScript fairy = CreateFairy();
		fairy.InitAndFlyInFairy(reward);
		return fairy;
	}

	/// <summary>
	/// Asks the server for a fat fairy's perk (a random one for None), then flies the fat fairy in with
	/// the server's answer, which the chest loads into PerkModel when it opens.
	/// </summary>
	public void SpawnFatFairy(FairyReward reward = FairyReward.None)
	{
		int index = System.Array.IndexOf(fatFairyRewards, reward);
		if (index < 0)
			index = Random.Range(0, fatFairyRewards.Length);
		FairyReward fatReward = fatFairyRewards[index];
		waitingForFatFairy = true;
		ServerAPI.CollectFairyPerk(fatFairyPerks[index], (response) => {
			waitingForFatFairy = false;
			if (!response.IsSuccess)
				return;
			FairyScript fairy = CreateFairy();
			fairy.isFat = true;
			fairy.fatFairyResponse = response;
			fairy.InitAndFlyInFairy(fatReward);
		}, this);
	}

	private FairyScript CreateFairy()
	{
		float side = Random.value < 0.5f ? -1f : 1f;
		GameObject go = (GameObject)Instantiate(Resources.Load("Prefabs/Fairy"), new Vector3(side * spawnX, spawnY, spawnZ), Quaternion.identity);
		FairyScript fairy = go.GetComponent<FairyScript>();
		fairies.Add(fairy);
		StartCoroutine(SendAwayLater(fairy));
		return fairy;
	}

	/// <summary>
	/// A fairy nobody tapped leaves after fairyLifeTime (a make-it-rain fairy drops its chest first).
	/// </summary>
	private IEnumerator SendAwayLater(FairyScript fairy)
	{
		yield return new WaitForSeconds(fairyLifeTime);
		if (fairy != null)
			fairy.FlyOffScreenAndDestroy();
	}

	/// <summary>
	/// Picks the fairy's reward by the weights of the FairyRewardInfo doc; video offers only while fairy
	/// videos are on and no other offer is open.
	/// </summary>
	public void GenerateReward(FairyScript fairy)
	{
		LoadRewardInfo();
		int total = 0;
		for (int i = 0; i < rewards.Count; i++) {
			if (CanOffer(i))
				total += rewardWeights[i];
		}
		int pick = Random.Range(0, total);
		for (int i = 0; i < rewards.Count; i++) {
			if (!CanOffer(i))
				continue;
			if (pick < rewardWeights[i]) {
				fairy.fairyReward = rewards[i];
				return;
			}
			pick -= rewardWeights[i];
		}
		fairy.fairyReward = FairyReward.DropCoins;
	}

	private bool CanOffer(int index)
	{
		return !rewardIsVideo[index] || (optionFairyVideoOn && !isVideo);
	}

	private void LoadRewardInfo()
	{
		if (rewards != null)
			return;
		rewards = new List<FairyReward>();
		rewardWeights = new List<int>();
		rewardIsVideo = new List<bool>();
		InfoDoc doc = InfoDocs.GetInfoDoc("FairyRewardInfo");
		for (int i = 0; i < doc.GetRowCount(); i++) {
			FairyReward reward;
			int weight;
			bool video;
			if (!doc.TryGetCell(i, "FairyReward", out reward, true) || !doc.TryGetCell(i, "Weight", out weight, true))
				continue;
			doc.TryGetCell(i, "Video", out video);
			rewards.Add(reward);
			rewardWeights.Add(weight);
			rewardIsVideo.Add(video);
		}
	}

	public double GetFairyGoldAmount()
	{
		return Singleton<MonsterModel>.instance.GetMonsterCurrentGold() * fairyGoldMonsterMult;
	}

	public double GetFairyAdsGoldAmount()
	{
		return Singleton<MonsterModel>.instance.GetMonsterCurrentGold() * fairyAdsGoldMonsterMult;
	}

	/// <summary>
	/// A bar over the HUD naming the reward (FAIRY_REWARD_&lt;reward&gt;, with the amount as {0}) for
	/// rewardBarTime seconds; a newer bar replaces it.
	/// </summary>
	public void ShowRewardBar(FairyReward reward, double amount)
	{
		if (rewardBar != null)
			Destroy(rewardBar);
		rewardBar = (GameObject)Instantiate(Resources.Load("Prefabs/FairyRewardBar"), Singleton<HUD>.instance.transform);
		FairyRewardBarScript barScript = rewardBar.GetComponent<FairyRewardBarScript>();
		Singleton<LocalizationModel>.instance.SetFont(barScript.rewardText);
		barScript.rewardText.text = GHTool.Format(LocalizationModel.GetLocalizedString("FAIRY_REWARD_" + reward.GetEnumString()),
			GHTool.ShowDoubleInShortString(amount));
		Destroy(rewardBar, rewardBarTime);
	}
}
