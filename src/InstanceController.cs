using System;
using UnityEngine;

/// <summary>
/// Finds the live component of a type in the scene, for Singleton and the pools.
/// </summary>
public static class InstanceController
{
	public static Component GetInstance(Type type)
	{
		Component found = UnityEngine.Object.FindObjectOfType(type) as Component;
		if (found != null) return found;
		// Objects that are not active yet (the scene while it wakes up) are searched too.
		foreach (GameObject root in Engine.rootObjects)
		{
			found = root.GetComponentInChildren(type, true);
			if (found != null) return found;
		}
		return null;
	}
}
