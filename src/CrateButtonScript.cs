/*
 * A clickable crate fired from the ship's cannon. Awake registers it in the controller's on-screen
 * list and places its animation above the ground. LaunchCrate plays the cannon blast and smoke and
 * the entry animation. The first tap plays Explode, whose start callback drops coins and posts a
 * notification and whose end callback hides the crate.
 */
using UnityEngine;
using System.Collections;

public class CrateButtonScript : MonoBehaviour {

	public tk2dUIItem button;
	public BoxCollider b;
	public LWFSprite lwf;
	public ParticleSystem ps;
	public ParticleSystem smokePS;
	public ParticleSystem cannonExplodePS;
	public GameObject cannon;
	private bool opened;
	private bool fromClan;
	private string userName;

	private void Awake () {
		// Every tap removes this crate from cratesOnScreen again; List.Remove ignores an item that
		// is absent.
		Singleton<ClanShipController>.instance.cratesOnScreen.Add (this);
		lwf.transform.localPosition = new Vector3 (-1.95f, 5.76848f + 
			Singleton<BackgroundModel>.instance.GetGroundPos().y);
		button.OnClick += HandleButtonClick;
	}

	public void LaunchCrate() {
		StartCoroutine("SmokePS");
		Singleton<AudioController>.instance.PlaySound(SoundEnum.CrateLaunch, AudioGroupEnum.SoundEffects, 1f);
		lwf.PlayAnimation ("Enter", LWFAnimationClipType.PlayOnce, 0, null, null);
		lwf.QueueAnimation ("Idle", LWFAnimationClipType.Loop, 0, null, null);
	}

	public void Init(bool fromClan, string userName) {
		this.fromClan = fromClan;
		this.userName = userName;
	}

	/// <summary>
	/// The first frame places both effects at the cannon mouth, offset (+0.7, -0.5). The next frame
	/// moves the smoke to 1.2 right of the crate and 2 below the ground.
	/// </summary>
	private IEnumerator SmokePS() {
		smokePS.transform.position = new Vector3(cannon.transform.position.x + .7f, 
			cannon.transform.position.y - .5f, gameObject.transform.position.z);
		cannonExplodePS.transform.position = new Vector3(cannon.transform.position.x + .7f, 
			cannon.transform.position.y - .5f, gameObject.transform.position.z);
		cannonExplodePS.Play ();
		smokePS.Play ();
		yield return null;
		smokePS.transform.position = new Vector3(1.2f+transform.position.x, Singleton<BackgroundModel>.instance.GetGroundPos().y - 2f, gameObject.transform.position.z);
	}

	public void HandleButtonClick() {
		// opened limits the sounds and the Explode clip to the first tap.
		if (!opened) {
			Singleton<AudioController>.instance.PlaySound(SoundEnum.Sparkle, AudioGroupEnum.SoundEffects, 1f);
			Singleton<AudioController>.instance.PlaySound(SoundEnum.ClanCrateOpen, AudioGroupEnum.SoundEffects, 1f);
			Singleton<AudioController>.instance.PlaySound(SoundEnum.CollectCoin2, AudioGroupEnum.SoundEffects, 1f);
			lwf.PlayAnimation ("Explode", LWFAnimationClipType.PlayOnce, 0, AnimationStart, AnimationEnd);
			opened = true;
		}
		Singleton<ClanShipController>.instance.cratesOnScreen.Remove (this);
	}

	private void AnimationStart() {
		ps.Play();
		// A clan crate drops the small amount and credits the sender. Otherwise it drops the total
		// amount and credits the local display name. Both drop up to 45 coins 0.8 below the
		// ground, shifted by the collider's center x.
		if (fromClan) {
			CoinsQueue.DropInGame (Singleton<PerkModel>.instance.GetSmallClanMakeItRainAmount(), Singleton<BackgroundModel>.instance.GetGroundPos() - 
				Vector3.up * .8f + b.center.x * Vector3.right, 45);
			Singleton<NotificationModel>.instance.AddCrateNotification(userName, 5f);
		}
		else {
			CoinsQueue.DropInGame (Singleton<PerkModel>.instance.GetTotalClanMakeItRainAmount(), Singleton<BackgroundModel>.instance.GetGroundPos() - 
				Vector3.up * .8f + b.center.x * Vector3.right, 45);
			Singleton<NotificationModel>.instance.AddCrateNotification(Singleton<AccountModel>.instance.displayName, 5f);
		}
	}

	private void AnimationEnd() {
		gameObject.SetActive (false);
	}
}
