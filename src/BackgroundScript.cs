/*
 * Keeps each platform child of a background, found by the name of its PlatformPosition, together
 * with its authored local position. On Awake, every platform not marked unlocked in
 * BackgroundModel is lowered by platformRiseHeight and hidden. SetPlatformAvailable later shows
 * it, tweens it back up over platformRiseTime and can play a particle effect where it starts.
 * Positions with no matching child are skipped by both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A background with its platforms, children named after their PlatformPosition. Locked
/// platforms wait hidden below their place until SetPlatformAvailable raises them.
/// </summary>
public class BackgroundScript : MonoBehaviour
{
	public float platformRiseHeight = 3f;
	public float platformRiseTime = 1f;
	private Dictionary<PlatformPosition, Transform> platforms = new Dictionary<PlatformPosition, Transform>();
	private Dictionary<PlatformPosition, Vector3> raisedPositions = new Dictionary<PlatformPosition, Vector3>();

	void Awake()
	{
		foreach (PlatformPosition platformPosition in Enum.GetValues(typeof(PlatformPosition)))
		{
			Transform platform = transform.FindChild(platformPosition.ToString());
			if (platform == null)
				continue;
			platforms[platformPosition] = platform;
			// The raised position is saved before any lowering, so the tween always returns the
			// platform to its place in the scene.
			raisedPositions[platformPosition] = platform.localPosition;
			bool unlocked;
			// A position missing from platformUnlockedDict counts as locked.
			if (!BackgroundModel.instance.platformUnlockedDict.TryGetValue(platformPosition, out unlocked) || !unlocked)
			{
				platform.localPosition = platform.localPosition - Vector3.up * platformRiseHeight;
				platform.gameObject.SetActive(false);
			}
		}
	}

	public void SetPlatformAvailable(PlatformPosition platformPosition, ParticleSystem risePS)
	{
		Transform platform;
		// A position with no platform child does nothing, not even the particle effect.
		if (!platforms.TryGetValue(platformPosition, out platform))
			return;
		platform.gameObject.SetActive(true);
		LeanTween.moveLocal(platform.gameObject, raisedPositions[platformPosition], platformRiseTime).setEase(LeanTweenType.easeOutSine);
		if (risePS != null)
		{
			// The effect is placed at the platform's lowered position, where the rise begins.
			risePS.transform.position = platform.position;
			risePS.Play();
		}
	}
}
