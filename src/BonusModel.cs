using System.Collections.Generic;

/// <summary>
/// Sums the bonuses that talents, skills and items give. Each source sets its own amount per BonusType; a
/// multiplier bonus is 1 plus the amounts, an addition bonus is the sum of the amounts.
/// </summary>
public class BonusModel : Singleton<BonusModel>
{
	public System.Action<BonusType, double> bonusUpdatedDelegate;

	private Dictionary<string, Dictionary<BonusType, double>> sourceBonuses = new Dictionary<string, Dictionary<BonusType, double>>();

	public static bool IsMultiplier(BonusType bonusType)
	{
		return bonusType == BonusType.TapDamage || bonusType == BonusType.AllDamage || bonusType == BonusType.CritDamage ||
			bonusType == BonusType.PetDamage || bonusType == BonusType.HelperDamage;
	}

	public double GetBonus(BonusType bonusType)
	{
		double total = IsMultiplier(bonusType) ? 1 : 0;
		foreach (Dictionary<BonusType, double> bonuses in sourceBonuses.Values)
		{
			double amount;
			if (bonuses.TryGetValue(bonusType, out amount)) total += amount;
		}
		return total;
	}

	/// <summary>
	/// Sets what one source gives to a bonus and tells the listeners when the total changes.
	/// </summary>
	public void SetBonus(string source, BonusType bonusType, double amount)
	{
		Dictionary<BonusType, double> bonuses;
		if (!sourceBonuses.TryGetValue(source, out bonuses))
		{
			bonuses = new Dictionary<BonusType, double>();
			sourceBonuses.Add(source, bonuses);
		}
		double old;
		bonuses.TryGetValue(bonusType, out old);
		if (old == amount) return;
		bonuses[bonusType] = amount;
		if (bonusUpdatedDelegate != null) bonusUpdatedDelegate(bonusType, GetBonus(bonusType));
	}

	/// <summary>
	/// The amount as players read it: percents for multipliers and fractions, plain numbers for mana.
	/// </summary>
	public string GetBonusDisplayString(double amount, BonusType bonusType)
	{
		string value;
		if (bonusType == BonusType.ManaPoolCap || bonusType == BonusType.ManaRegen || bonusType == BonusType.ManaTapRegen)
			value = "+" + GHTool.ShowDoubleInShortString(amount);
		else
			value = "+" + GHTool.ShowDoubleInShortString(amount * 100d) + "%";
		return value + " " + LocalizationModel.GetLocalizedString("BONUS_" + bonusType);
	}
}
