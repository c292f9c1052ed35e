using UnityEngine;

/// <summary>
/// Holds the parent under which the helpers' (and the clan ship's) projectiles live.
/// </summary>
public class HelperController : Singleton<HelperController>
{
	public Transform projectileParent;

	void Awake()
	{
		if (projectileParent == null) {
			projectileParent = new GameObject("Projectiles").transform;
			projectileParent.SetParent(transform, false);
		}
	}
}
