using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blocks taps while a request or an ad is under way. Each Add gives an id; the block lasts until
/// every id is removed or has run out of time.
/// </summary>
public class ScreenBlocker : Singleton<ScreenBlocker>
{
	const float DEFAULT_SECONDS = 10f;

	// Shown while a blocker that asked for it is active (a loading spinner).
	public GameObject spinner;

	private readonly Dictionary<int, float> blockerEndTimes = new Dictionary<int, float>();
	private readonly HashSet<int> spinnerIds = new HashSet<int>();
	private int nextId = 1;

	public static int Add(float seconds = DEFAULT_SECONDS, bool showSpinner = false)
	{
		ScreenBlocker blocker = instance;
		if (blocker == null) return 0;
		int id = blocker.nextId++;
		blocker.blockerEndTimes[id] = Time.time + seconds;
		if (showSpinner) blocker.spinnerIds.Add(id);
		blocker.Refresh();
		return id;
	}

	public static void Remove(int id)
	{
		ScreenBlocker blocker = instance;
		if (blocker == null) return;
		blocker.blockerEndTimes.Remove(id);
		blocker.spinnerIds.Remove(id);
		blocker.Refresh();
	}

	void Awake()
	{
		Refresh();
	}

	void Update()
	{
		if (blockerEndTimes.Count == 0) return;
		List<int> expired = new List<int>();
		foreach (KeyValuePair<int, float> pair in blockerEndTimes)
		{
			if (Time.time >= pair.Value) expired.Add(pair.Key);
		}
		foreach (int id in expired)
		{
			Remove(id);
		}
	}

	void OnDestroy()
	{
		blockerEndTimes.Clear();
		Refresh();
	}

	private void Refresh()
	{
		tk2dUIManager.Instance.InputEnabled = blockerEndTimes.Count == 0;
		if (spinner != null) spinner.SetActive(spinnerIds.Count > 0 && blockerEndTimes.Count > 0);
	}
}
