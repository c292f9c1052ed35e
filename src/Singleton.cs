/*
 * Gives each MonoBehaviour type one static instance, fetched from InstanceController on first
 * access and then cached.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;
	public static T instance
	{
		get
		{
			if (Singleton<T>._instance == null)
			{
				Singleton<T>._instance = (InstanceController.GetInstance(typeof(T)) as T);
			}
			return Singleton<T>._instance;
		}
	}
}
