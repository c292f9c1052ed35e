// Stand-in for the ad network SDK: a rewarded video "plays" for videoSeconds of game frames, then reports it watched.
using System;
using UnityEngine;

namespace Ads
{
	public static class AdNetwork
	{
		public static float videoSeconds = 1f;

		/// <summary>Plays a rewarded video; onFinished(true) once it has run to the end.</summary>
		public static void ShowRewardedVideo(string placement, Action<bool> onFinished)
		{
			Debug.Log("[Ads] playing video " + placement);
			GameObject player = new GameObject("AdVideo_" + placement);
			player.AddComponent<AdVideoPlayer>().Play(videoSeconds, onFinished);
		}
	}

	public class AdVideoPlayer : MonoBehaviour
	{
		float timeLeft;
		Action<bool> onFinished;

		public void Play(float seconds, Action<bool> finished)
		{
			timeLeft = seconds;
			onFinished = finished;
		}

		void Update()
		{
			timeLeft -= Time.deltaTime;
			if (timeLeft > 0 || onFinished == null) return;
			Action<bool> finished = onFinished;
			onFinished = null;
			Destroy(gameObject);
			Debug.Log("[Ads] video watched");
			finished(true);
		}
	}
}
