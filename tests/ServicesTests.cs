/*
 * Checks game services through a test scene harness. Each test calls TestScene.Start for a fresh
 * scene, which returns a save key that TestScene.Restart reloads to prove state was kept. Tests
 * move time forward with TestScene.Wait, tap with Tap or SimulateTap, and assert on singleton
 * model instances and on scene objects found by path. Add builds a configured component for the
 * self-running component tests, and Text reads a label's TextMeshPro string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Strings, screen blocker, clock, payer status, the small self-running components, the options panel,
/// social perks and artifact discovery.
/// </summary>
public class ServicesTests
{
	/// <summary>
	/// Builds a lone component for a test and returns it active, with its empty fields filled and
	/// the optional setup callback already applied.
	/// </summary>
	static T Add<T>(string name, Action<T> setup = null) where T : Component
	{
		GameObject obj = new GameObject(name);
		// While the object is inactive, Unity holds back the component's Awake and OnEnable until
		// the SetActive(true) below, so the fill and the setup values are in place before the
		// component's startup code reads them.
		obj.SetActive(false);
		T component = obj.AddComponent<T>();
		PrefabLoader.FillEmptyFields(obj);
		if (setup != null) setup(component);
		obj.SetActive(true);
		return component;
	}

	static string Text(string name)
	{
		// TestScene.Find returns null for a missing path, so this throws rather than returning
		// empty text when the label is absent.
		return TestScene.Find(name).GetComponent<TMPro.TextMeshPro>().text;
	}

	// ---- Strings, screen blocker, number checks and clock ----

	[Fact]
	public void StringsComeFromTheLanguageFileAndUnknownKeysComeBackAsTheKey()
	{
		TestScene.Start();
		Assert.Equal("Sold Out", LocalizationModel.GetLocalizedString("SOLD_OUT"));
		// A key missing from the language file comes back unchanged, so a missing string shows as
		// its own key rather than as blank text.
		Assert.Equal("NO_SUCH_KEY", LocalizationModel.GetLocalizedString("NO_SUCH_KEY"));
		// The {0} placeholder is returned unformatted; the caller fills it in.
		Assert.Equal("Spend {0} to discover a new artifact?", LocalizationModel.GetLocalizedString("CONFIRM_SPEND_RELICS"));
	}

	[Fact]
	public void ScreenBlockerStopsTapsUntilRemovedOrTimedOut()
	{
		TestScene.Start();
		tk2dUIItem tab = TestScene.Find("TabPerk").GetComponent<tk2dUIItem>();
		// The 30 s timeout outlasts the test, so only Remove with the returned id lifts this
		// blocker.
		int id = ScreenBlocker.Add(30f, true);
		Assert.False(tab.SimulateTap());
		ScreenBlocker.Remove(id);
		Assert.True(tab.SimulateTap());
		// This blocker has no handle kept and lifts only through its 1 s timeout; the 1.1 s wait
		// gives frame timing a margin.
		ScreenBlocker.Add(1f);
		Assert.False(tab.SimulateTap());
		TestScene.Wait(1.1f);
		Assert.True(tab.SimulateTap());
	}

	[Fact]
	public void InvalidAmountsAreRejectedByTheExceptionHandler()
	{
		TestScene.Start();
		// NaN is rejected rather than added, so gold stays at the fresh-start value of 0.
		PlayerModel.instance.AddGold(double.NaN);
		Assert.Equal(0.0, (double)PlayerModel.instance.gold);
		Assert.False(ExceptionHandlerScript.instance.ValidateNumber("test", -1));
	}

	[Fact]
	public void ServerTimeSyncSucceedsOnlineAndFailsOffline()
	{
		TestScene.Start();
		DateTime? synced = null;
		bool failed = false;
		// The two callbacks report success or failure; the 0.2 s wait lets the request finish, and
		// the synced time must be within 5 s of the local UTC clock.
		GHTime.instance.SyncServerTime(true, t => synced = t, () => failed = true);
		TestScene.Wait(0.2f);
		Assert.True(synced.HasValue && Math.Abs((synced.Value - DateTime.UtcNow).TotalSeconds) < 5);
		GameServer.online = false;
		// Here the success callback clears synced, so only the failure flag can pass the assert
		// that follows.
		GHTime.instance.SyncServerTime(true, t => synced = null, () => failed = true);
		TestScene.Wait(0.2f);
		Assert.True(failed);
	}

	// ---- The small self-running components ----

	[Fact]
	public void AutoRotateTurnsByItsRatePerSecond()
	{
		TestScene.Start();
		// rotation is in degrees per second: 90 over one second gives about 90, with ±2 allowed
		// for frame timing.
		AutoRotate box = Add<AutoRotate>("Box", c => c.rotation = new Vector3(0, 0, 90));
		TestScene.Wait(1);
		Assert.InRange(box.transform.eulerAngles.z, 88f, 92f);
	}

	[Fact]
	public void AutoSpinScriptSpinsTurnsPerSecond()
	{
		TestScene.Start();
		// spinSpeed is in turns per second: 0.25 × 360 = 90 degrees after one second.
		AutoSpinScript spinner = Add<AutoSpinScript>("Spinner", c => c.spinSpeed = new Vector3(0, 0, 0.25f));
		TestScene.Wait(1);
		Assert.InRange(spinner.transform.localEulerAngles.z, 88f, 92f);
	}

	[Fact]
	public void AutoSineScaleReachesItsAmountAfterAQuarterCycle()
	{
		TestScene.Start();
		AutoSineScale scaler = Add<AutoSineScale>("Scaler", c => c.scaleAmount = new Vector3(0.2f, 0.2f, 0));
		// A quarter of a one-second cycle puts the sine at its peak, so x scale is 1 + 0.2 = 1.2;
		// the zero z amount leaves z at 1.
		TestScene.Wait(0.25f);
		Assert.InRange(scaler.transform.localScale.x, 1.19f, 1.21f);
		Assert.Equal(1f, scaler.transform.localScale.z);
	}

	[Fact]
	public void AutoSineMoveSwingsAroundItsStart()
	{
		TestScene.Start();
		AutoSineMove mover = Add<AutoSineMove>("Mover", c => c.moveAmount = new Vector3(0, 1, 0));
		TestScene.Wait(0.25f);
		Assert.InRange(mover.transform.localPosition.y, 0.98f, 1.01f);
		// 0.75 s in total is three quarters of a cycle, where the sine is at its low point, so y
		// swings to -1.
		TestScene.Wait(0.5f);
		Assert.InRange(mover.transform.localPosition.y, -1.01f, -0.9f);
	}

	[Fact]
	public void AutoSineRotateSwingsItsAngle()
	{
		TestScene.Start();
		AutoSineRotate rotor = Add<AutoSineRotate>("Rotor", c => c.rotateAmount = new Vector3(0, 0, 45));
		TestScene.Wait(0.25f);
		Assert.InRange(rotor.transform.localEulerAngles.z, 44f, 45.5f);
	}

	[Fact]
	public void AutoSineFadeSpriteFadesOutAndBackIn()
	{
		TestScene.Start();
		// The components are added to an already active object without PrefabLoader, so their
		// default values apply and Awake runs at once.
		GameObject obj = new GameObject("Fader");
		tk2dSprite sprite = obj.AddComponent<tk2dSprite>();
		obj.AddComponent<AutoSineFadeSprite>();
		TestScene.Wait(0.25f);
		Assert.True(sprite.color.a < 0.05f);
		// After 0.48 s in total the alpha has gone to about 0 and come most of the way back to 1.
		TestScene.Wait(0.23f);
		Assert.True(sprite.color.a > 0.95f);
	}

	[Fact]
	public void AutoGameObjectFlipFlopShowsOneOfTwoInTurn()
	{
		TestScene.Start();
		AutoGameObjectFlipFlop flip = Add<AutoGameObjectFlipFlop>("Flipper");
		int changes = 0;
		bool last = flip.flipGO.activeSelf;
		// 30 steps of 1/30 s cover one second; at every step exactly one of the pair must be
		// active, and the count of switches is kept loose (2 to 10) to allow for frame timing.
		for (int i = 0; i < 30; i++)
		{
			TestScene.Wait(1f / 30f);
			Assert.NotEqual(flip.flipGO.activeSelf, flip.flopGO.activeSelf);
			if (flip.flipGO.activeSelf != last) changes++;
			last = flip.flipGO.activeSelf;
		}
		Assert.InRange(changes, 2, 10);
	}

	[Fact]
	public void PulsateScriptPulsesThenWaitsThenPulsesAgain()
	{
		TestScene.Start();
		PulsateScript pulse = Add<PulsateScript>("Pulse", c => c.scaleTo = new Vector3(1.2f, 1.2f, 1));
		TestScene.Wait(0.25f);
		// At 0.25 s the scale has almost reached scaleTo; by 0.75 s it is back to 1, and after a
		// pause a new pulse has started by 1.75 s.
		Assert.InRange(pulse.transform.localScale.x, 1.18f, 1.2f);
		TestScene.Wait(0.5f);
		Assert.Equal(1f, pulse.transform.localScale.x, 2);
		TestScene.Wait(1f);
		Assert.True(pulse.transform.localScale.x > 1.05f);
		// Deactivating restores the scale to one at once rather than letting the pulse finish.
		pulse.gameObject.SetActive(false);
		Assert.Equal(Vector3.one, pulse.transform.localScale);
	}

	[Fact]
	public void ButtonTrailOrbitsTheBakedPosition()
	{
		TestScene.Start();
		UILocationInfo anchor = Add<UILocationInfo>("Anchor");
		// The trail is placed relative to this baked position, so it must be baked before the
		// trail is added.
		anchor.BakePositionSpecial(new Vector3(1, 1, 0), false);
		ButtonTrailPS trail = Add<ButtonTrailPS>("Trail", c => c.parent = anchor);
		TestScene.Wait(0.1f);
		Vector3 start = trail.buttonTrailPS.transform.position;
		// The trail starts 0.55 above the anchor at z = -1; once rotating, it must move away from
		// that point yet keep the same 0.55 distance from the anchor in x and y.
		Assert.Equal(new Vector3(1, 1.55f, -1), start);
		trail.SetTrailIsRotating(true);
		TestScene.Wait(0.5f);
		Vector3 now = trail.buttonTrailPS.transform.position;
		Assert.True(Vector3.Distance(now, start) > 0.3f);
		Assert.Equal(0.55f, Vector2.Distance(new Vector2(now.x, now.y), new Vector2(1, 1)), 2);
		trail.SetTrailIsRotating(false);
		Assert.False(trail.buttonTrailPS.activeSelf);
	}

	[Fact]
	public void AutoDestroyObjectSpawnsItsObjectWhereItStoodAndGoes()
	{
		TestScene.Start();
		GameObject spark = new GameObject("Spark");
		// spark is the template; the clone appears on destroy, at the position set after Add, so
		// the spawn point is taken when the timer runs out.
		AutoDestroyObject doomed = Add<AutoDestroyObject>("Doomed", c => { c.destroyTime = 2; c.spawnGameObjectOnDestroy = spark; });
		doomed.transform.position = new Vector3(3, 4, 0);
		TestScene.Wait(1.9f);
		// Unity's overloaded == reports a destroyed object as null, so this checks it still exists
		// at 1.9 s and is gone by 2.1 s.
		Assert.False(doomed == null);
		TestScene.Wait(0.2f);
		Assert.True(doomed == null);
		GameObject copy = TestScene.Find("Spark(Clone)");
		Assert.Equal(new Vector3(3, 4, 0), copy.transform.position);
	}

	[Fact]
	public void CircleCountScriptKeepsItsCountBetweenZeroAndNinetyNine()
	{
		TestScene.Start();
		CircleCountScript counter = Add<CircleCountScript>("Counter");
		// 120 is held at 99; Decrease(200) from 99 stops at 0 instead of going negative.
		counter.Set(120);
		Assert.Equal("99", counter.numberText.text);
		counter.Decrease(200);
		Assert.Equal("0", counter.numberText.text);
		counter.ShowExclamation();
		Assert.Equal("!", counter.numberText.text);
	}

	[Fact]
	public void CircleCropScriptPutsTheShaderAndSpriteCentreOnTheMaterial()
	{
		TestScene.Start();
		GameObject obj = new GameObject("Crop");
		obj.AddComponent<tk2dSprite>();
		CircleCropScript crop = obj.AddComponent<CircleCropScript>();
		// The short wait lets the component start before CropSprite runs; Renderer.material
		// returns this renderer's own material instance.
		TestScene.Wait(0.1f);
		crop.CropSprite();
		Material mat = obj.GetComponent<Renderer>().material;
		Assert.NotNull(mat.shader);
		Assert.Equal(0.5f, mat.GetFloat("_CenterX"));
		Assert.Equal(0.5f, mat.GetFloat("_SizeY"));
	}

	// ---- Options panel, social perks and artifact discovery ----

	[Fact]
	public void SoundButtonStepsThroughTheLevelsAndTheOptionsAreSaved()
	{
		string save = TestScene.Start();
		PanelModel.instance.CreateOptionsPanel();
		TestScene.Wait(0.1f);
		List<string> texts = new List<string>();
		// Four taps from the fresh-start level step through OFF, LOW, MEDIUM and HIGH; the mute
		// icon must exist only while the volume is 0.
		for (int i = 0; i < 4; i++)
		{
			TestScene.Tap("OptionsPanel/SoundButton");
			texts.Add(Text("SoundButton/Text"));
			Assert.Equal(OptionsController.instance.optionVolume == 0, TestScene.Find("SoundButton/MuteIcon") != null);
		}
		Assert.Equal(new[] { "Sound: OFF", "Sound: LOW", "Sound: MEDIUM", "Sound: HIGH" }, texts);
		// A fifth tap wraps from HIGH back to 0, which is the volume expected after the restart.
		TestScene.Tap("OptionsPanel/SoundButton");
		TestScene.Tap("OptionsPanel/RoundingLevelsButton");
		Assert.Equal("optionsRoundingLevelsEnabled", TestScene.Find("RoundingLevelsButton").GetComponent<tk2dSprite>().CurrentSprite.name);
		Assert.Equal("Level Rounding: Enabled", Text("RoundingLevelsButton/Text"));
		// Reloading the save proves both the volume and the rounding flag were stored, not just
		// kept in memory.
		TestScene.Restart(save);
		Assert.Equal(0, OptionsController.instance.optionVolume);
		Assert.True(OptionsController.instance.roundUpgrades);
	}

	[Fact]
	public void FairyOptionIsHiddenForPlayersWhoBoughtNothing()
	{
		TestScene.Start();
		PanelModel.instance.CreateOptionsPanel();
		TestScene.Wait(0.1f);
		// A fresh player has bought nothing, so the panel leaves out the fairy button.
		Assert.Null(TestScene.Find("OptionsPanel/FairyButton"));
		TestScene.Tap("OptionsPanel/LanguageButton");
		Assert.NotNull(TestScene.Find("LanguageSelectPanel"));
		try
		{
			// A purchase worth 60 moves the payer status to Whale, and the panel is rebuilt so it
			// reads the new status.
			Stores.AppStore.RecordPurchase("diamonds_big", 60);
			Assert.Equal(PayerStatus.Whale, IAPModel.instance.payerStatus);
			PanelModel.instance.CreateOptionsPanel();
			TestScene.Wait(0.1f);
			bool before = FairyController.instance.optionFairyVideoOn;
			TestScene.Tap("OptionsPanel/FairyButton");
			Assert.NotEqual(before, FairyController.instance.optionFairyVideoOn);
		}
		finally
		{
			// The recorded purchase is cleared even if an assert fails, so other tests do not
			// start as payers.
			Stores.AppStore.Reset();
		}
	}

	[Fact]
	public void SocialPerkPaysItsDiamondsOnceAndStaysClaimed()
	{
		string save = TestScene.Start();
		TestScene.Tap("TabPerk");
		// The perk row is removed after about 2 s, but its diamonds arrive only within the
		// following 4 s.
		TestScene.Tap("FacebookPerk/Button");
		TestScene.Wait(2.1f);
		Assert.Null(TestScene.Find("FacebookPerk"));
		TestScene.Wait(4f);
		Assert.Equal(ServerVarsModel.facebookLikeDiamonds, PlayerModel.instance.Diamonds);
		TestScene.Restart(save);
		TestScene.Tap("TabPerk");
		// After the restart the claimed perk stays hidden while the other social perk is still
		// offered.
		Assert.Null(TestScene.Find("FacebookPerk"));
		Assert.NotNull(TestScene.Find("TwitterPerk"));
	}

	[Fact]
	public void SocialPerkOfflineShowsTheInternetAlertAndPaysNothing()
	{
		TestScene.Start();
		TestScene.Tap("TabPerk");
		GameServer.online = false;
		TestScene.Tap("FacebookPerk/Button");
		// Offline, the tap ends with the internet-required alert; the perk stays and no diamonds
		// are paid.
		TestScene.Wait(3f);
		Assert.Equal(LocalizationModel.GetLocalizedString("INTERNET_REQUIRED"), Text("Panel/Message"));
		Assert.NotNull(TestScene.Find("FacebookPerk"));
		Assert.Equal(0, PlayerModel.instance.Diamonds);
	}

	[Fact]
	public void DiscoveringAnArtifactSpendsRelicsAndClosesAfterTheRewardAnimation()
	{
		TestScene.Start();
		PanelModel.instance.CreateConfirmDiscoverArtifactPanel();
		TestScene.Wait(0.1f);
		// With no relics the tap spends nothing and the panel stays open.
		TestScene.Tap("DiscoverButton");
		Assert.NotNull(TestScene.Find("ConfirmDiscoverArtifactPanel"));
		Assert.Equal(0.0, PlayerModel.instance.relics);

		PlayerModel.instance.AddRelics(10);
		double cost = Math.Ceiling(ArtifactModel.instance.nextArtifactCost);
		// The price label shows the cost rounded up, followed by a TextMeshPro sprite tag for the
		// currency.
		Assert.Contains(cost + "<sprite", Text("DiscoverButton/PriceText"));
		TestScene.Tap("DiscoverButton");
		Assert.Equal(10 - cost, PlayerModel.instance.relics);
		// The panel stays open during the reward animation and is gone within 4 s.
		Assert.NotNull(TestScene.Find("ConfirmDiscoverArtifactPanel"));
		TestScene.Wait(4f);
		Assert.Null(TestScene.Find("ConfirmDiscoverArtifactPanel"));
	}
}
