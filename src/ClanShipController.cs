using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Starts the clan ship: brings it in while the player is in a clan and out otherwise, keeps one sailor per
/// clan member up to the ship's places, and turns the make-it-rain perks of other members into crates.
/// </summary>
public class ClanShipController : Singleton<ClanShipController>
{
	public List<CrateButtonScript> cratesOnScreen = new List<CrateButtonScript>();
	public BackgroundType currentTheme { get; private set; }
	/// <summary>True while the ship is meant to be in (the player is in a clan).</summary>
	public bool isShipIn { get; private set; }

	private bool wasInClan;
	private ClanShipScript _clanShip;
	public ClanShipScript clanShip
	{
		get {
			if (_clanShip == null)
				_clanShip = InstanceController.GetInstance(typeof(ClanShipScript)) as ClanShipScript;
			return _clanShip;
		}
	}

	void Awake()
	{
		_clanShip = clanShip;
	}

	void Start()
	{
		Singleton<ClanController>.instance.clanPerkReceivedDelegate += ClanPerkReceivedHandler;
	}

	void OnDestroy()
	{
		if (Singleton<ClanController>.instance != null)
			Singleton<ClanController>.instance.clanPerkReceivedDelegate -= ClanPerkReceivedHandler;
	}

	void Update()
	{
		if (clanShip == null)
			return;
		Clan myClan = Singleton<ClanModel>.instance.myClan;
		bool inClan = myClan != null;
		// Only a change of clan moves the ship, so a call to ExitClanShip holds until then.
		if (inClan != wasInClan) {
			wasInClan = inClan;
			if (inClan)
				EnterClanShip();
			else
				ExitClanShip();
		}
		if (inClan) {
			int sailors = Mathf.Clamp(myClan.MemberCount, 0, clanShip.sailors.Length);
			if (sailors != clanShip.numSailorsOnShip)
				clanShip.SetNumberOfSailorsOnShip(sailors);
		}
	}

	public void EnterClanShip()
	{
		isShipIn = true;
		clanShip.gameObject.SetActive(true);
		clanShip.EnterClanShip();
	}

	public void ExitClanShip()
	{
		isShipIn = false;
		if (clanShip.gameObject.activeInHierarchy)
			clanShip.ExitClanShip();
	}

	/// <summary>
	/// Each member's name in the ClanMakeItRain list becomes a crate from the clan.
	/// </summary>
	private void ClanPerkReceivedHandler(Dictionary<PerkID, List<string>> perks)
	{
		List<string> senders;
		if (!perks.TryGetValue(PerkID.ClanMakeItRain, out senders))
			return;
		foreach (string userName in senders)
			AddMakeItRainClanCrate(true, userName);
	}

	/// <summary>
	/// Queues a crate on the ship's cannon: from a clan member (fromClan) or the player's own.
	/// </summary>
	public void AddMakeItRainClanCrate(bool fromClan, string userName)
	{
		clanShip.gameObject.SetActive(true);
		clanShip.AddMakeItRainClanCrate(fromClan, userName);
	}

	public void Attack(double damage)
	{
		clanShip.gameObject.SetActive(true);
		clanShip.Attack(damage);
	}

	public void ChangeClanShipTheme(BackgroundType backgroundType)
	{
		currentTheme = backgroundType;
	}
}
