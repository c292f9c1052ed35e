/*
 * A confirmation panel for buying the next artifact. Start shows the cost, rounded up and
 * shortened, both in a price label and in a localized sentence with a sprite icon. The button
 * calls BuyArtifact, and the panel destroys itself when a reward animation ends.
 */
using UnityEngine;

public class ConfirmDiscoverArtifactPanelScript : PanelScript 
{
	public tk2dUIItem discoverButton;
	public TMPro.TextMeshPro discoverPriceText;
	public TMPro.TextMeshPro spendRelicsText;

	public void Start() 
	{
		discoverButton.OnClick += DiscoverButtonHandler;
		Singleton<RewardAnimationController>.instance.RewardAnimationEndedDelegate += RewardAnimationEndedHandler;

		string artifactPriceString = GHTool.ShowDoubleInShortString (System.Math.Ceiling(Singleton<ArtifactModel>.instance.nextArtifactCost), true);

		Singleton<LocalizationModel>.instance.SetFont(discoverPriceText, LocalizationModel.currentLanguage);
		Singleton<LocalizationModel>.instance.SetFont(spendRelicsText, LocalizationModel.currentLanguage);

		discoverPriceText.text = artifactPriceString + "<sprite=\"textSprites\" index=3>";
		// The localized sentence receives the price in color followed by the same icon.
		spendRelicsText.text = GHTool.Format (LocalizationModel.GetLocalizedString("CONFIRM_SPEND_RELICS"),
			"<color=#52B8F0FF>" + artifactPriceString + "</color><sprite=\"textSprites\" index=3>");
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();
		discoverButton.OnClick -= DiscoverButtonHandler;
		Singleton<RewardAnimationController>.instance.RewardAnimationEndedDelegate -= RewardAnimationEndedHandler;
	}

	public void DiscoverButtonHandler ()
	{
		Singleton<AudioController>.instance.PlaySound (SoundEnum.TapButton1, AudioGroupEnum.SoundEffects, 1f);
		// The click does not close the panel; it closes only through RewardAnimationEndedHandler.
		Singleton<ArtifactModel>.instance.BuyArtifact(null, null);
	}

	private void RewardAnimationEndedHandler()
	{
		DestroyPanel();
	}
}
