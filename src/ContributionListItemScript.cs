/*
 * One row of a contribution list. Init fills rank, name and damage, shades the row by rank parity
 * and outlines the current player's row. The info button opens a member panel for the stored
 * player ID.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContributionListItemScript : MonoBehaviour {
	public tk2dSprite rankBg;
	public tk2dSprite nameBg;
	public tk2dSprite damageBg;

	public TMPro.TextMeshPro rankText;
	public Text nameText;
	public TMPro.TextMeshPro damageText;

	public tk2dUIItem infoButton;
	public GameObject playerBorder;

	private string playerID;

	private Color color1 = new Color (66f / 255, 66f / 255, 86f / 255);
	private Color color2 = new Color (58f / 255, 58f / 255, 76f / 255);
	private Color color3 = new Color (88f / 255, 88f / 255, 115f / 255);
	private Color color4 = new Color (78f / 255, 78f / 255, 102f / 255);

	private void Start() {
		infoButton.OnClick += InfoButtonHandler;
	}

	private void OnDestroy() {
		infoButton.OnClick -= InfoButtonHandler;
	}

	public void Init(int iRank, string iName, int iDamageDealt, string iPlayerID) {
		playerID = iPlayerID;
		Language lang = LocalizationModel.currentLanguage;
		Singleton<LocalizationModel>.instance.SetFont (rankText, lang);
		Singleton<LocalizationModel>.instance.SetFont (damageText, lang);
		// Even ranks get the darker pair of shades and odd ranks the lighter pair, giving striped
		// rows.
		if (iRank % 2 == 0) {
			rankBg.color = color1;
			nameBg.color = color2;
			damageBg.color = color1;
		}
		else {
			rankBg.color = color3;
			nameBg.color = color4;
			damageBg.color = color3;
		}
		nameText.text = iName;
		// An empty name marks a blank row with rank and damage cleared. A null name is not equal
		// to string.Empty, so it still shows the numbers.
		if (iName != string.Empty) {
			rankText.text = iRank + string.Empty;
			damageText.text = iDamageDealt + string.Empty;
		}
		else {
			rankText.text = string.Empty;
			damageText.text = string.Empty;
		}

		if (Singleton<ClanModel>.instance.player != null && iPlayerID == Singleton<ClanModel>.instance.player.playerID) {
			playerBorder.SetActive(true);
		}
		else {
			playerBorder.SetActive(false);
		}
	}

	private void InfoButtonHandler() {
		// Ignores taps on rows without an ID, or when the player has no clan or the member is not
		// found.
		if (!string.IsNullOrEmpty(playerID) && Singleton<ClanModel>.instance.myClan != null) {
			Singleton<AudioController>.instance.PlaySound (SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f);
			ClanMember member = Singleton<ClanModel>.instance.myClan.GetMember(playerID);
			if (member != null) {
				Singleton<PanelModel>.instance.CreateMemberInfoPanel(member);
			}
		}
	}
}
