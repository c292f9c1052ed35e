/*
 * Drives the ship's on-screen motion. One coroutine bobs and tilts the ship around shipCenter
 * every frame, while the enter, exit and recoil coroutines move only shipCenter, so all motion
 * goes through that field. A four-value state decides which enter or exit coroutine to start or
 * stop. Crate drops wait in cratesLeft and fire one at a time, each after the previous cannon shot
 * has reached its end clip. The file also shows a tap button during a ClanShip QTE, keeps a count
 * of visible sailors and fires pooled projectiles for Attack.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ClanShipScript : MonoBehaviour {
	public LWFSprite ship;
	public LWFSprite cannon;
	public LWFSprite[] sailors;
	public GameObject cratePrefab;
	private enum ClanShipStates { EXITED, EXITING, ENTERING, ENTERED };
	/// <summary>
	/// Counts active sailors; sailors[0] to sailors[numSailorsOnShip - 1] are the ones shown.
	/// </summary>
	public int numSailorsOnShip { get; private set; }
	/// <summary>
	/// True while BobShipUpAndDown runs, so the enter coroutine starts it only when the exit
	/// coroutine has stopped it.
	/// </summary>
	private bool bobbing;

	/// <summary>
	/// The rest point that the bob oscillates around. It starts at offScreenPoint, so the first
	/// enter begins from progress 0.
	/// </summary>
	public Vector3 shipCenter = new Vector3(-7.75f, 5.36f, 0f);
	public Vector3 offScreenPoint = new Vector3(-7.75f, 5.36f, 0f);
	public Vector3 visiblePoint = new Vector3(-4.91f, 5.36f, 0f);
	/// <summary>
	/// The bob phase grows by deltaTime / period, so with 0.5 one full cycle takes 2π × 0.5 ≈ 3.14
	/// s.
	/// </summary>
	public float period = 0.5f;
	public float amplitude = 0.2f;
	/// <summary>
	/// Peak tilt in degrees. offset shifts the tilt phase against the vertical bob, which uses
	/// cos(t).
	/// </summary>
	public float angleBounds = 15f;
	public float offset = 0.15f;

	/// <summary>
	/// Pool of projectiles. CreateProjectile dequeues from it before it instantiates a new one, and
	/// hands it to each projectile's DoAttack.
	/// </summary>
	protected Queue<HelperProjectile> allProjectiles = new Queue<HelperProjectile>();

	/// <summary>
	/// FIFO of pending crates. The head is removed only after its cannon shot has started.
	/// </summary>
	private List<Crate> cratesLeft = new List<Crate>();

	public TouchableButton tapButton;
	public ParticleSystem tapPS;
	/// <summary>
	/// Enter and exit progress runs from 0 to π/2 at 1/timeToFloatIn per second, so a full trip
	/// takes about 1.57 × timeToFloatIn seconds.
	/// </summary>
	public float timeToFloatIn;
	/// <summary>
	/// Defaults to EXITED, the enum's first value, so a new ship counts as off screen until
	/// EnterClanShip runs.
	/// </summary>
	private ClanShipStates state;
	private AudioSource clanShipQTELoop;
	public HelperProjectile shipProjectile;
	/// <summary>
	/// Set from the start of a crate shot until the CannonShootEnd callback spawns the crate;
	/// SpawnCrates waits on it.
	/// </summary>
	private bool spawningCrate;

	void Start() {
		Singleton<QTEController>.instance.OnQTEReady += OnQTEReady;
		Singleton<QTEController>.instance.OnQTEExpired += OnQTEExpired;
		tapButton.OnClick += OnQTEButtonPressed;
		tapButton.gameObject.SetActive (false);
		tapPS.gameObject.SetActive (false);
		StartIdleLWFs ();
		// Bobbing starts here whatever the state, so the ship bobs even while parked at
		// offScreenPoint.
		StartCoroutine("BobShipUpAndDown");
	}

	void OnEnable() {
		// An exit deactivates the ship and ends its drain; crates still queued fire once it is back.
		if (cratesLeft.Count > 0)
			StartCoroutine("SpawnCrates");
	}

	/// <summary>
	/// Calls during ENTERING or ENTERED are ignored. From EXITING, the exit coroutine is stopped,
	/// and the enter coroutine works out its progress from the current shipCenter, so the ship
	/// reverses in place instead of jumping.
	/// </summary>
	public void EnterClanShip() {
		switch (state) {
		case ClanShipStates.ENTERED:
			break;
		case ClanShipStates.ENTERING:
			break;
		case ClanShipStates.EXITING:
			StopCoroutine ("ClanShipExitScreen");
			StartCoroutine ("ClanShipEnterScreen");
			break;
		case ClanShipStates.EXITED:
			StartCoroutine ("ClanShipEnterScreen");
			break;
		}
	}

	/// <summary>
	/// Mirror of EnterClanShip. Calls during EXITING or EXITED do nothing, and a ship still
	/// entering turns back from where it is.
	/// </summary>
	public void ExitClanShip() {
		switch (state) {
		case ClanShipStates.ENTERED:
			StartCoroutine("ClanShipExitScreen");
			break;
		case ClanShipStates.ENTERING:
			StopCoroutine("ClanShipEnterScreen");
			StartCoroutine("ClanShipExitScreen");
			break;
		case ClanShipStates.EXITED:
		case ClanShipStates.EXITING:
			break;
		}
	}
		
	/// <summary>
	/// Drains cratesLeft, yielding each frame while a shot is in flight. The first pass runs inside
	/// StartCoroutine, so the first crate fires at once.
	/// </summary>
	private IEnumerator SpawnCrates()
	{
		while(cratesLeft.Count > 0)
		{
			while(spawningCrate)
				yield return null;
			spawningCrate = true;
			MakeItRainClan(cratesLeft[0].fromClan, cratesLeft[0].userName);
			cratesLeft.RemoveAt(0);
		}
	}

	/// <summary>
	/// Starts a drain only when the list was empty. A drain that is already running picks up
	/// appended crates on its next loop.
	/// </summary>
	public void AddMakeItRainClanCrate(bool fromClan, string userName)
	{
		if (cratesLeft.Count <= 0) {
			cratesLeft.Add(new Crate(fromClan, userName));
			StartCoroutine ("SpawnCrates");
		}
		else {
			cratesLeft.Add(new Crate(fromClan, userName));
		}
	}

	/// <summary>
	/// The crate spawns, and the flag clears, in the callback attached to the queued CannonShootEnd
	/// clip. The next crate therefore cannot fire before this one exists.
	/// </summary>
	private void MakeItRainClan(bool fromClan, string userName)
	{
		spawningCrate = true;
		cannon.PlayAnimation("CannonShootStart", LWFAnimationClipType.PlayOnce, 0, null, null);
		cannon.QueueAnimation("CannonShootEnd", LWFAnimationClipType.PlayOnce, 0, () => {
			SpawnCrate(fromClan, userName);
			spawningCrate = false;
		}, null);
		cannon.QueueAnimation("CannonIdle", LWFAnimationClipType.Loop, 0, null, null);
	}

	private void SpawnCrate(bool fromClan, string userName)
	{
		// x is random in [-1, 1], and z is about -15 ± 0.5, so stacked crates sit at slightly
		// different depths.
		CrateButtonScript crateButton = ((GameObject)Instantiate(cratePrefab, new Vector3(Random.Range(-1f, 1f), 
			0f, -15 + Random.Range(-.5f, .5f)), Quaternion.identity)).GetComponent<CrateButtonScript>();
		// Must be set before LaunchCrate, whose SmokePS reads the cannon position in its first,
		// synchronous step.
		crateButton.cannon = cannon.gameObject;
		StartCoroutine("Recoil");
		crateButton.LaunchCrate();
		crateButton.Init(fromClan, userName);
	}

	private struct Crate
	{
		public bool fromClan;
		public string userName;

		public Crate(bool fromClan, string userName)
		{
			this.fromClan = fromClan;
			this.userName = userName;
		}
	};

	/// <summary>
	/// Eases along a sine: shipCenter = Lerp(off, visible, sin(frac)). The start frac is asin of
	/// the progress so far; halfway gives asin(0.5) ≈ 0.52, leaving about 1.05 radians to run.
	/// Movement is fast at first and slows on arrival.
	/// </summary>
	private IEnumerator ClanShipEnterScreen() {
		state = ClanShipStates.ENTERING;
		if (GameController.isGameLoaded) {
			Singleton<AudioController>.instance.PlaySound(SoundEnum.ClanShipEnter, 
				AudioGroupEnum.SoundEffects, 1f);
		}
		if(!bobbing)
			StartCoroutine("BobShipUpAndDown");
		float moveInterval = 1f / timeToFloatIn;
		float frac = Mathf.Asin ((shipCenter - offScreenPoint).magnitude / (visiblePoint-offScreenPoint).magnitude);
		while (frac < Mathf.PI/2) {
			shipCenter = Vector3.Lerp (offScreenPoint, visiblePoint, Mathf.Sin (frac));
			frac += moveInterval * Time.deltaTime;
			yield return null;
		}
		// Snaps to the exact target, because the last frame's frac may overshoot π/2.
		shipCenter = visiblePoint;
		yield return null;
		state = ClanShipStates.ENTERED;
	}

	/// <summary>
	/// Runs the same curve backwards, slow at first and fast at the end. After arrival it stops the
	/// bob, parks the transform and deactivates the object, which halts the object's coroutines.
	/// The state still becomes EXITED, because the current step finishes after SetActive(false).
	/// </summary>
	private IEnumerator ClanShipExitScreen() {
		state = ClanShipStates.EXITING;
		Singleton<AudioController>.instance.PlaySound(SoundEnum.ClanShipEnter, AudioGroupEnum.SoundEffects, 1f);
		float moveInterval = 1f / timeToFloatIn;
		float frac = Mathf.Asin ((shipCenter - offScreenPoint).magnitude / (visiblePoint-offScreenPoint).magnitude);
		while (frac > 0f) {
			shipCenter = Vector3.Lerp (offScreenPoint, visiblePoint, Mathf.Sin (frac));
			frac -= moveInterval * Time.deltaTime;
			yield return null;
		}
		shipCenter = offScreenPoint;
		if (bobbing) {
			StopCoroutine ("BobShipUpAndDown");
			bobbing = false;
		}
		transform.position = offScreenPoint;
		gameObject.SetActive (false);
		state = ClanShipStates.EXITED;
		yield return null;
	}

	private void StartIdleLWFs() {
		ship.PlayAnimation ("Boat", LWFAnimationClipType.Loop, 0, null, null);
		cannon.PlayAnimation ("CannonIdle", LWFAnimationClipType.Loop, 0, null, null);
	}

	/// <summary>
	/// Keeps the looping AudioSource so StopQTELoop can fade it out later.
	/// </summary>
	private void OnQTEReady(QTEType type) {
		if (type == QTEType.ClanShip) {
			clanShipQTELoop = Singleton<AudioController>.instance.PlaySound (SoundEnum.ClanShipLoop, AudioGroupEnum.SoundEffects, 1f);
			clanShipQTELoop.loop = true;
			tapButton.gameObject.SetActive (true);
			tapPS.gameObject.SetActive (true);
		}
	}

	private void OnQTEExpired(QTEType type) {
		if (type == QTEType.ClanShip) {
			StopQTELoop ();
			tapButton.gameObject.SetActive (false);
			tapPS.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Hides the button and particles as expiry does, then asks PlayerController to show the clan
	/// player.
	/// </summary>
	private void OnQTEButtonPressed() {
		StopQTELoop ();
		tapButton.gameObject.SetActive (false);
		tapPS.gameObject.SetActive (false);
		Singleton<PlayerController>.instance.ShowClanPlayer (30f, 15f);
	}

	/// <summary>
	/// Steps one sailor at a time; going from 1 to 3 activates sailors[1] and sailors[2]. num must
	/// stay within 0 to sailors.Length, or an array index goes out of range.
	/// </summary>
	public void SetNumberOfSailorsOnShip(int num) {
		if (num > numSailorsOnShip) {
			while (num - numSailorsOnShip > 0) {
				AddSailorToShip ();
			}
		}
		else if (num < numSailorsOnShip) {
			while (num - numSailorsOnShip < 0) {
				SubtractSailorFromShip ();
			}
		}
	}

	private void AddSailorToShip() {
		sailors [numSailorsOnShip].gameObject.SetActive (true);
		// Clip names are 1-based: index 0 plays "Sailor1".
		sailors[numSailorsOnShip].PlayAnimation("Sailor"+(numSailorsOnShip+1), LWFAnimationClipType.Loop, 0, null, null);
		++numSailorsOnShip;
	}

	private void SubtractSailorFromShip() {
		// Decrements first, so the count indexes the last active sailor.
		--numSailorsOnShip;
		sailors [numSailorsOnShip].gameObject.SetActive (false);
	}

	/// <summary>
	/// Rebuilds position from shipCenter every frame, so other coroutines move the ship only by
	/// writing shipCenter. At t = 0 with offset 0.15, the tilt is sin(0.15) × 15 ≈ 2.2° and the
	/// height is +0.11.
	/// </summary>
	private IEnumerator BobShipUpAndDown()
	{
		bobbing = true;
		float t = 0f;
		for(;;)
		{
			// Update the parameter.

			t += Time.deltaTime / period;

			// Update the orientation and position.

			transform.rotation = Quaternion.AngleAxis(Mathf.Sin(t + offset)*angleBounds, Vector3.back);
			transform.position = shipCenter + Mathf.Cos(t)*0.11f*Vector3.up;

			yield return null;
		}
	}

	/// <summary>
	/// Clearing the reference lets expiry and a button press both call this without a second fade.
	/// </summary>
	private void StopQTELoop() {
		if (clanShipQTELoop != null) {
			Singleton<AudioController>.instance.FadeOutSound (clanShipQTELoop, 0.75F);
			clanShipQTELoop = null;
		}
	}

	/// <summary>
	/// The projectile is created in CannonShootStart's second callback, so the damage leaves with
	/// the shot's animation.
	/// </summary>
	public void Attack(double dmg)
	{
		cannon.PlayAnimation("CannonShootStart", LWFAnimationClipType.PlayOnce, 0, null, () => { CreateProjectile(dmg); });
		cannon.QueueAnimation("CannonShootEnd", LWFAnimationClipType.PlayOnce, 0, null, null);
		cannon.QueueAnimation("CannonIdle", LWFAnimationClipType.Loop, 0, null, null);
	}

	/// <summary>
	/// Reuses a pooled projectile or clones the template. Only new clones are parented under
	/// projectileParent. Both get the template's x and y with z forced to 3.
	/// </summary>
	protected void CreateProjectile(double iDamage)
	{
		StartCoroutine("Recoil");
		Singleton<AudioController>.instance.PlaySound(SoundEnum.MagicLaunch, AudioGroupEnum.SoundEffects, 1f);
		HelperProjectile projectile = null;
		Vector3 projStartPos = new Vector3(shipProjectile.transform.position.x, shipProjectile.transform.position.y, 3f);
		if(allProjectiles.Count > 0)
			projectile = allProjectiles.Dequeue();
		else {
			GameObject proj = Instantiate(shipProjectile.gameObject, projStartPos, shipProjectile.transform.rotation) as GameObject;
			projectile = proj.GetComponent<HelperProjectile>();
			proj.transform.SetParent(Singleton<HelperController>.instance.projectileParent);
		}
		if(projectile != null)
		{
			projectile.initialTransform = shipProjectile.transform;
			projectile.transform.position = new Vector3(shipProjectile.transform.position.x, shipProjectile.transform.position.y, 3f);
			projectile.gameObject.SetActive(true);
			projectile.DoAttack(iDamage, allProjectiles);
		}
	}

	/// <summary>
	/// Kicks shipCenter up and left by 0.1 and eases it back over 0.3 s; a shot fired while the ship
	/// enters or exits leaves its move alone.
	/// </summary>
	private IEnumerator Recoil()
	{
		if (state == ClanShipStates.ENTERING || state == ClanShipStates.EXITING)
			yield break;
		Vector3 recoilVec = new Vector3(-.1f, .1f, 0f);
		Vector3 orgShipCenter = shipCenter;
		Vector3 newShipVec = shipCenter + recoilVec;
		float frac = 0f;
		// frac rises by deltaTime / 0.3, so at 60 fps the ease back takes about 18 frames.
		while (frac < 1f) {
			shipCenter = Vector3.Lerp (newShipVec, orgShipCenter, frac);
			yield return null;
			frac += Time.deltaTime/.3f;
		}
		yield return null;
		shipCenter = orgShipCenter;
	}
}
