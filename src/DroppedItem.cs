using UnityEngine;
using System.Collections;

/// <summary>
/// An item of a DroppedItemQueue: dropped in, it hops to the ground and waits there until it is collected
/// (or collects itself after groundTime); then it flies to its HUD counter and is recycled by its queue.
/// </summary>
public class DroppedItem : MonoBehaviour
{
	public double value;
	public bool wasDroppedIn;
	public float dropTime = 0.5f;
	public float hopHeight = 1.5f;
	public float groundTime = 8f;
	public float flyTime = 0.7f;

	protected bool onGound;
	private DroppedItemQueue queue;
	private Vector3 goalPos;

	public void Awake()
	{
		onGound = false;
	}

	public bool IsOnGround()
	{
		return onGound;
	}

	/// <summary>
	/// Sets the item up to hop from spawnPos to groundPos and, once collected, fly to goalPos (positions in
	/// the queue's space).
	/// </summary>
	public void Drop(DroppedItemQueue itemQueue, Vector3 spawnPos, Vector3 groundPos, Vector3 goal)
	{
		queue = itemQueue;
		goalPos = goal;
		wasDroppedIn = true;
		onGound = false;
		transform.localPosition = spawnPos;
		StopAllCoroutines();
		StartCoroutine(HopToGround(spawnPos, groundPos));
	}

	public void SpawnAndFly(DroppedItemQueue itemQueue, Vector3 startPos, Vector3 goal)
	{
		queue = itemQueue;
		goalPos = goal;
		wasDroppedIn = false;
		onGound = false;
		transform.localPosition = startPos;
		StopAllCoroutines();
		queue.ItemBeginFlying(this, true);
		Fly(startPos, goalPos);
	}

	private IEnumerator HopToGround(Vector3 startPos, Vector3 groundPos)
	{
		float frac = 0f;
		while (frac < 1f) {
			transform.localPosition = Vector3.Lerp(startPos, groundPos, frac) + Vector3.up * Mathf.Sin(frac * Mathf.PI) * hopHeight;
			yield return null;
			frac += Time.deltaTime / dropTime;
		}
		transform.localPosition = groundPos;
		onGound = true;
		yield return new WaitForSeconds(groundTime);
		Collect();
	}

	/// <summary>
	/// Picks the item up from the ground (a swipe or its own timer); items not on the ground ignore it.
	/// </summary>
	public void Collect()
	{
		if (!onGound)
			return;
		onGound = false;
		StopAllCoroutines();
		queue.ItemBeginFlying(this, false);
		Fly(transform.localPosition, goalPos);
	}

	public virtual void Fly(Vector3 startPos, Vector3 targetPos)
	{
		StartCoroutine(FlyToCounter(startPos, targetPos));
	}

	private IEnumerator FlyToCounter(Vector3 startPos, Vector3 targetPos)
	{
		float frac = 0f;
		while (frac < 1f) {
			// Eased in: slow off the ground, fast into the counter.
			transform.localPosition = Vector3.Lerp(startPos, targetPos, frac * frac);
			yield return null;
			frac += Time.deltaTime / flyTime;
		}
		transform.localPosition = targetPos;
		queue.Recycle(this);
	}

	/// <summary>
	/// Back to the pool: no longer on the ground, inactive.
	/// </summary>
	public void ResetItem()
	{
		StopAllCoroutines();
		onGound = false;
		value = 0;
		gameObject.SetActive(false);
	}
}
