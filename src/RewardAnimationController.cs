/*
 * Queues reward showings and plays them with one coroutine. Each reward sets the text and icon,
 * runs its onShown, then waits its share of the showing's seconds. Calls made during a showing
 * only join the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows rewards one after the other (text and icon). A single reward shows for displayTime; a list shares the
/// seconds given. When a showing ends, its onDone runs and RewardAnimationEndedDelegate fires.
/// </summary>
public class RewardAnimationController : Singleton<RewardAnimationController>
{
	public TMPro.TextMeshPro rewardText;
	public tk2dSprite rewardIcon;
	public float displayTime = 1.5f;
	public Action RewardAnimationEndedDelegate;

	class RewardShowing
	{
		public List<RewardAnimationInfo> rewards;
		public Action onDone;
		public float seconds;
	}

	private Queue<RewardShowing> queue = new Queue<RewardShowing>();
	/// <summary>
	/// True for the coroutine's whole life, and false only once the queue is empty, so a second
	/// coroutine never starts alongside the first.
	/// </summary>
	private bool isShowing;

	void Awake()
	{
		rewardText.gameObject.SetActive(false);
		rewardIcon.gameObject.SetActive(false);
	}

	public void DoRewardAnimation(RewardAnimationInfo info)
	{
		DoRewardAnimation(new List<RewardAnimationInfo> { info }, null, displayTime);
	}

	public void DoRewardAnimation(RewardAnimationType type, string text, string icon)
	{
		DoRewardAnimation(new RewardAnimationInfo(type, text, icon));
	}

	public void DoRewardAnimation(List<RewardAnimationInfo> rewards, Action onDone, float seconds)
	{
		queue.Enqueue(new RewardShowing { rewards = rewards, onDone = onDone, seconds = seconds });
		if (!isShowing) StartCoroutine(ShowQueue());
	}

	IEnumerator ShowQueue()
	{
		isShowing = true;
		while (queue.Count > 0)
		{
			RewardShowing showing = queue.Dequeue();
			// Three rewards in 1.5 seconds show 0.5 each. An empty list avoids dividing by zero:
			// it shows nothing but still runs onDone and the event.
			float secondsEach = showing.rewards.Count > 0 ? showing.seconds / showing.rewards.Count : 0f;
			foreach (RewardAnimationInfo info in showing.rewards)
			{
				rewardText.gameObject.SetActive(true);
				rewardIcon.gameObject.SetActive(true);
				rewardText.text = info.text;
				// With no icon, the sprite is the type name plus Reward, so Gold gives GoldReward.
				rewardIcon.SetSprite(string.IsNullOrEmpty(info.icon) ? info.type + "Reward" : info.icon);
				if (info.onShown != null) info.onShown();
				yield return new WaitForSeconds(secondsEach);
			}
			rewardText.gameObject.SetActive(false);
			rewardIcon.gameObject.SetActive(false);
			// Runs after hiding and before the next showing. A DoRewardAnimation call made here
			// only enqueues, because isShowing is still true.
			if (showing.onDone != null) showing.onDone();
			if (RewardAnimationEndedDelegate != null) RewardAnimationEndedDelegate();
		}
		isShowing = false;
	}
}
