// Stand-in for 2D Toolkit UI (tk2dUI): buttons, their tween effect and the UI manager; the host taps a button with SimulateTap().
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown;
    public event Action OnUp;
    public event Action OnClick;
    public event Action OnRelease;
    public event Action<tk2dUIItem> OnClickUIItem;

    // A tap as the touch screen would give it: only while enabled, active in the hierarchy and UI input is on.
    public bool SimulateTap()
    {
        if (this == null || !enabled || !gameObject.activeInHierarchy || !tk2dUIManager.inputOn)
            return false;
        Collider collider = GetComponent<Collider>();
        if (collider != null && !collider.enabled)
            return false;
        if (OnDown != null) OnDown();
        if (OnUp != null) OnUp();
        if (OnClick != null) OnClick();
        if (OnRelease != null) OnRelease();
        if (OnClickUIItem != null) OnClickUIItem(this);
        return true;
    }
}

public class tk2dUITweenItem : MonoBehaviour { }

public class tk2dUIManager : MonoBehaviour
{
    static tk2dUIManager instance;
    internal static bool inputOn { get { return instance == null || instance.InputEnabled; } }

    public bool InputEnabled = true;

    // The scene's UI manager; one is made when the scene has none.
    public static tk2dUIManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<tk2dUIManager>() ?? new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
            return instance;
        }
    }
}
