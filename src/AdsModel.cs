using Ads;

/// <summary>
/// Shows rewarded videos through the ad network and tells VideoWatchedDelegate when one was
/// watched to the end.
/// </summary>
public class AdsModel : Singleton<AdsModel>
{
	public System.Action VideoWatchedDelegate;
	public bool isShowingVideo { get; private set; }

	public void ShowFairyVideo()
	{
		ShowVideo("fairy");
	}

	private void ShowVideo(string placement)
	{
		if (isShowingVideo) return;
		isShowingVideo = true;
		AdNetwork.ShowRewardedVideo(placement, VideoFinished);
	}

	private void VideoFinished(bool watched)
	{
		isShowingVideo = false;
		if (watched && VideoWatchedDelegate != null) VideoWatchedDelegate();
	}
}
