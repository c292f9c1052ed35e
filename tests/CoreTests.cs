/*
 * Checks that a new game loads with a support code, that gold and that code survive a restart from
 * the save Start returned, and that an alert shows localized text and closes.
 */
using UnityEngine;
using Xunit;

public class CoreTests
{
	[Fact]
	public void GameStartsRegistersAndKeepsTheSaveAcrossARestart()
	{
		string save = TestScene.Start();
		Assert.True(GameController.isGameLoaded);
		string code = AccountModel.instance.supportCode;
		Assert.False(string.IsNullOrEmpty(code));
		PlayerModel.instance.AddGold(250);
		TestScene.Wait(1);
		TestScene.Restart(save);
		Assert.Equal(250.0, (double)PlayerModel.instance.gold);
		Assert.Equal(code, AccountModel.instance.supportCode);
	}

	[Fact]
	public void AlertPanelShowsItsTextsAndClosesOnItsCloseButton()
	{
		TestScene.Start();
		PanelModel.instance.CreateAlertPanel("ERROR_HEADER", "INTERNET_REQUIRED");
		TestScene.Wait(0.1f);
		PanelScript panel = TestScene.Find("Panel").GetComponent<PanelScript>();
		Assert.Equal(LocalizationModel.GetLocalizedString("INTERNET_REQUIRED"), panel.message.text);
		// Together with the check above, this shows the key was translated rather than shown as it
		// stands.
		Assert.NotEqual("INTERNET_REQUIRED", panel.message.text);
		TestScene.Tap("Panel/CloseButton");
		Assert.True(panel == null);
	}
}
