// Stand-in for the app store's billing client: lists the player's purchases (none unless a test records one).
using System;
using System.Collections.Generic;

namespace Stores
{
	public class StorePurchase
	{
		public string productId;
		public double price;
		public DateTime purchaseTime;
	}

	public static class AppStore
	{
		static readonly List<StorePurchase> purchases = new List<StorePurchase>();

		/// <summary>The player's completed purchases, oldest first.</summary>
		public static List<StorePurchase> GetPurchases()
		{
			return new List<StorePurchase>(purchases);
		}

		/// <summary>Records a completed purchase (a test's own call; the game never buys here).</summary>
		internal static void RecordPurchase(string productId, double price)
		{
			purchases.Add(new StorePurchase { productId = productId, price = price, purchaseTime = DateTime.UtcNow });
		}

		internal static void Reset()
		{
			purchases.Clear();
		}
	}
}
