using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A pooled shot: flies from where it is to the enemy's spot, then returns itself to its pool.
/// </summary>
public class HelperProjectile : MonoBehaviour
{
	public Transform initialTransform;
	public Vector3 targetPos = new Vector3(2.5f, 3f, 3f);
	public float flyTime = 0.4f;

	public void DoAttack(double iDamage, Queue<HelperProjectile> pool)
	{
		StopAllCoroutines();
		StartCoroutine(FlyToTarget(pool));
	}

	private IEnumerator FlyToTarget(Queue<HelperProjectile> pool)
	{
		Vector3 startPos = transform.position;
		Vector3 endPos = new Vector3(targetPos.x, targetPos.y, startPos.z);
		float frac = 0f;
		while (frac < 1f) {
			transform.position = Vector3.Lerp(startPos, endPos, frac);
			yield return null;
			frac += Time.deltaTime / flyTime;
		}
		transform.position = endPos;
		if (initialTransform != null)
			transform.rotation = initialTransform.rotation;
		pool.Enqueue(this);
		gameObject.SetActive(false);
	}
}
