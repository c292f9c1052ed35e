/*
 * A coin that, once on the ground, is collected when a swipe lands within squared distance 2 of it
 * in x and y, with z ignored. When it flies, it plays one of two particle effects depending on
 * wasDroppedIn. It switches between two sprite scales.
 */
using UnityEngine;

public class CoinDroppedItem : DroppedItem {

	public ParticleSystem coinFromDroppedPS;
	public ParticleSystem coinFromInactiveGoldPS;
	public tk2dSprite sprite;
	public Vector3 smallScale, bigScale;

	/// <summary>
	/// `new` hides the base Awake. The swipe subscription made here is removed in OnDestroy.
	/// </summary>
	public new void Awake()
	{
		base.Awake();
		Singleton<TouchController>.instance.SwipeAttackedDelegate += SwipeHandler;
	}

	private void SwipeHandler(Vector3 position)
	{
		if (!onGound)
			return;		
		Vector3 thisPos = transform.position;
		if (((Vector2)(position-thisPos)).SqrMagnitude () < 2f)
			Collect ();
	}

	private void OnDestroy()
	{
		Singleton<TouchController>.instance.SwipeAttackedDelegate -= SwipeHandler;
	}

	public override void Fly(Vector3 startPos, Vector3 targetPos)
	{
		base.Fly(startPos, targetPos);
		if (!wasDroppedIn) {
			coinFromInactiveGoldPS.gameObject.SetActive (true);
			coinFromInactiveGoldPS.Play ();
		} 
		else
			coinFromDroppedPS.Play ();
	}

	public void MakeBigCoin() {
		sprite.scale = bigScale;
	}

	public void MakeSmallCoin() {
		sprite.scale = smallScale;
	}
}
