using UnityEngine;

/// <summary>
/// The player on the battlefield: its sprite, and a clan member who joins for a while and taps beside it.
/// </summary>
public class PlayerController : Singleton<PlayerController>
{
	public LWFSprite playerSprite;
	public PlayerLWFSprite clanPlayer;
	public DungeonPlayerAnimationStateHandler clanPlayerStateHandler;

	private float clanPlayerTimeLeft;
	private float clanPlayerTapsPerSecond;
	private float clanPlayerTapTimer;

	void Start()
	{
		clanPlayer.gameObject.SetActive(false);
		playerSprite.PlayAnimation("Idle", LWFAnimationClipType.Loop, 0, null, null);
	}

	/// <summary>
	/// Shows the clan player for the given seconds; it taps at the player's damage tapsPerSecond times a second.
	/// </summary>
	public void ShowClanPlayer(float seconds, float tapsPerSecond)
	{
		clanPlayerTimeLeft = seconds;
		clanPlayerTapsPerSecond = tapsPerSecond;
		clanPlayerTapTimer = 0;
		// The helper wears the looks of another member of the player's clan.
		Clan clan = Singleton<ClanModel>.instance.myClan;
		if (clan != null)
		{
			foreach (ClanMember member in clan.clanMembers.Values)
			{
				if (member.playerID == Singleton<AccountModel>.instance.supportCode) continue;
				Singleton<ClanController>.instance.LoadClanMemberCustomization(member, clanPlayer, clanPlayerStateHandler);
				break;
			}
		}
		clanPlayer.gameObject.SetActive(true);
	}

	void Update()
	{
		if (clanPlayerTimeLeft <= 0) return;
		clanPlayerTimeLeft -= Time.deltaTime;
		clanPlayerTapTimer += Time.deltaTime;
		if (clanPlayerTapsPerSecond > 0)
		{
			float tapTime = 1f / clanPlayerTapsPerSecond;
			while (clanPlayerTapTimer >= tapTime)
			{
				clanPlayerTapTimer -= tapTime;
				Singleton<PlayerModel>.instance.DoTapDamage();
			}
		}
		if (clanPlayerTimeLeft <= 0) clanPlayer.gameObject.SetActive(false);
	}
}
