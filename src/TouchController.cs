using UnityEngine;

/// <summary>
/// Turns swipes on the screen into swipe attacks at a point of the world; coins and fairies listen.
/// </summary>
public class TouchController : Singleton<TouchController>
{
	public System.Action<Vector3> SwipeAttackedDelegate;

	public void SwipeAttack(Vector3 worldPos)
	{
		if (SwipeAttackedDelegate != null)
			SwipeAttackedDelegate(worldPos);
	}
}
