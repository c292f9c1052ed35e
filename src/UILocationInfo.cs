using UnityEngine;

/// <summary>
/// Remembers the world position where a UI piece is shown, so it can be moved away and brought back there.
/// </summary>
public class UILocationInfo : MonoBehaviour
{
	private Vector3 bakedPosition;
	private bool isBaked;

	void Awake()
	{
		if (!isBaked) BakePositionSpecial(transform.position, false);
	}

	public Vector3 GetBakedPosition()
	{
		if (!isBaked) BakePositionSpecial(transform.position, false);
		return bakedPosition;
	}

	/// <summary>
	/// Bakes the given position; isLocalPosition takes it in the parent's space.
	/// </summary>
	public void BakePositionSpecial(Vector3 position, bool isLocalPosition)
	{
		bakedPosition = isLocalPosition && transform.parent != null ? transform.parent.TransformPoint(position) : position;
		isBaked = true;
	}
}
