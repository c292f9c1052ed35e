using UnityEngine;

/// <summary>
/// A button in the game world (not the HUD): fires OnClick when touched.
/// </summary>
public class TouchableButton : MonoBehaviour
{
	public event System.Action OnClick;

	/// <summary>
	/// A touch on the button: fires OnClick only while enabled, active and touchable (its collider on);
	/// returns whether it fired.
	/// </summary>
	public bool SimulateTap()
	{
		Collider touchArea = GetComponent<Collider>();
		if (!enabled || !gameObject.activeInHierarchy || (touchArea != null && !touchArea.enabled))
			return false;
		if (OnClick != null)
			OnClick();
		return true;
	}
}
