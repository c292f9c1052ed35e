using System.Collections.Generic;
using Stores;

/// <summary>
/// The player's payer level, worked out from the purchases the app store reports.
/// </summary>
public class IAPModel : Singleton<IAPModel>
{
	public PayerStatus payerStatus
	{
		get
		{
			double spent = 0;
			List<StorePurchase> purchases = AppStore.GetPurchases();
			foreach (StorePurchase purchase in purchases)
			{
				spent += purchase.price;
			}
			if (purchases.Count == 0) return PayerStatus.NonPayer;
			if (spent >= ServerVarsModel.payerWhaleSpend) return PayerStatus.Whale;
			if (spent >= ServerVarsModel.payerDolphinSpend) return PayerStatus.Dolphin;
			return PayerStatus.Minnow;
		}
	}

	/// <summary>
	/// A player who has bought nothing.
	/// </summary>
	public bool IsPlayerCheap()
	{
		return payerStatus == PayerStatus.NonPayer;
	}
}
