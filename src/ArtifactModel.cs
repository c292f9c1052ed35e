using System;

/// <summary>
/// Artifacts are discovered for relics, each one dearer than the last. Relics are spent only on artifacts, so
/// the count follows from the relics spent (SyncArtifactList). Saved with the game.
/// </summary>
public class ArtifactModel : Singleton<ArtifactModel>, ISavable<ISavableGlobal>, ISavableGlobal
{
	public double artifactBaseCost = 1;
	public double artifactCostGrowth = 1.5;
	public int artifactCount { get; private set; }

	public double nextArtifactCost
	{
		get { return GetArtifactCost(artifactCount); }
	}

	public double GetArtifactCost(int ownedCount)
	{
		return artifactBaseCost * Math.Pow(artifactCostGrowth, ownedCount);
	}

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		saveDict.Add("artifactCount", artifactCount);
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		artifactCount = saveDict.GetValueOrDefault("artifactCount", 0);
	}

	/// <summary>
	/// Spends the next artifact's price (rounded up, as the panel shows it) and shows the discovery.
	/// </summary>
	public void BuyArtifact(Action onSuccess, Action onFail)
	{
		double cost = Math.Ceiling(nextArtifactCost);
		if (!Singleton<PlayerModel>.instance.SpendRelics(cost))
		{
			if (onFail != null) onFail();
			return;
		}
		artifactCount++;
		Singleton<RewardAnimationController>.instance.DoRewardAnimation(RewardAnimationType.Artifact,
			LocalizationModel.GetLocalizedString("ARTIFACT_DISCOVERED"), "artifact" + artifactCount);
		if (onSuccess != null) onSuccess();
	}

	/// <summary>
	/// Counts the artifacts whose prices fit in the relics spent. Relics added to the balance lower the spent
	/// total, so the count never goes down here.
	/// </summary>
	public void SyncArtifactList()
	{
		double spent = (double)Singleton<PlayerModel>.instance.relicsSpentServer;
		int count = 0;
		while (spent >= Math.Ceiling(GetArtifactCost(count)))
		{
			spent -= Math.Ceiling(GetArtifactCost(count));
			count++;
		}
		if (count > artifactCount) artifactCount = count;
	}
}
