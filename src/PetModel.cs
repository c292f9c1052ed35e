/*
 * Builds the pet table once, on first use, from the rows of the PetInfo doc. Only each pet's level
 * is saved, as one PetID-to-level dictionary under petLevels. Loading sets every known pet's level
 * from that dictionary, or 0 when the pet or the whole entry is absent; pets in the save that the
 * doc lacks are ignored.
 */
using System.Collections.Generic;

/// <summary>
/// The pets of the "PetInfo" doc with the player's level of each, saved with the game.
/// </summary>
public class PetModel : Singleton<PetModel>, ISavable<ISavableGlobal>, ISavableGlobal
{
	/// <summary>
	/// Null until GetAllPetInfos first runs. Levels live on these PetInfo objects, so anyone
	/// holding one from GetPetInfo sees later level changes.
	/// </summary>
	private Dictionary<PetID, PetInfo> allPetInfos;

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		Dictionary<PetID, int> petLevels = new Dictionary<PetID, int>();
		foreach (PetInfo petInfo in GetAllPetInfos().Values)
			petLevels[petInfo.petID] = petInfo.level;
		saveDict["petLevels"] = petLevels;
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		Dictionary<PetID, int> petLevels = saveDict.GetValueOrDefault<Dictionary<PetID, int>>("petLevels") ?? new Dictionary<PetID, int>();
		foreach (PetInfo petInfo in GetAllPetInfos().Values)
			petInfo.level = petLevels.ContainsKey(petInfo.petID) ? petLevels[petInfo.petID] : 0;
	}

	private Dictionary<PetID, PetInfo> GetAllPetInfos()
	{
		if (allPetInfos == null)
		{
			allPetInfos = new Dictionary<PetID, PetInfo>();
			InfoDoc doc = InfoDocs.GetInfoDoc("PetInfo");
			for (int i = 0; i < doc.GetRowCount(); i++)
			{
				PetInfo info = new PetInfo();
				// Rows whose PetID cannot be read are skipped; a later row with the same PetID
				// replaces an earlier one.
				if (!doc.TryGetCell(i, "PetID", out info.petID))
					continue;
				doc.TryGetCell(i, "BonusType", out info.bonusType);
				doc.TryGetCell(i, "BaseDamage", out info.baseDamage);
				doc.TryGetCell(i, "DamagePerLevel", out info.damagePerLevel);
				doc.TryGetCell(i, "BaseBonus", out info.baseBonus);
				doc.TryGetCell(i, "BonusPerLevel", out info.bonusPerLevel);
				allPetInfos[info.petID] = info;
			}
		}
		return allPetInfos;
	}

	public PetInfo GetPetInfo(PetID petID)
	{
		PetInfo petInfo;
		if (GetAllPetInfos().TryGetValue(petID, out petInfo))
			return petInfo;
		GHDebug.LogError("No pet info for " + petID);
		return null;
	}

	public void AddPetLevel(PetID petID, int levels)
	{
		PetInfo petInfo = GetPetInfo(petID);
		// Unknown pets and zero or negative counts are ignored, so levels only rise here.
		if (petInfo == null || levels <= 0)
			return;
		petInfo.level += levels;
	}
}
