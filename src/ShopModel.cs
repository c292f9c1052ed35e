/*
 * Keeps the four shop slots the panel shows and the time the current stock expires. Refresh fills
 * slot 3 with the golden egg locally, then asks the server for the list and rebuilds slots 0 to 2
 * from its indexed item, item_type, item_level, shop_cost and shop_count_left keys, then fires
 * ShopHasNewItems and the caller's callback. BuyEgg and BuyItem spend diamonds on the client
 * first, call the server, apply the reward on success and give the diamonds back on failure.
 * NeedToSync decides whether a new fetch is due, using firstSync and shopExpireTime.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ShopModel : Singleton<ShopModel>
{
	/// <summary>
	/// Compared against GHTime.currentTimeUTC by NeedToSync and by the panel's countdown; it is set
	/// from shop_expire_time after each successful list fetch.
	/// </summary>
	public DateTime shopExpireTime { get; private set; }
	public Action ShopHasNewItems;
	/// <summary>
	/// Four entries created in Awake: slots 0 to 2 come from the server list and slot 3 is the
	/// golden egg. Entries are updated in place, so references held elsewhere see new values.
	/// </summary>
	public ShopItemInfo[] shopItemInfos { get; private set; }
	public bool isNewDay;
	/// <summary>
	/// True until a list fetch succeeds, making NeedToSync return true even before the expire time;
	/// it is set again on every game load.
	/// </summary>
	private bool firstSync = true;

	void Awake()
	{
		// Every game load resets firstSync and, for a registered player, refetches the shop.
		Singleton<GameController>.instance.GameLoadedDelegate += GameLoadedHandler;
		// Entries exist before the first server reply, so Refresh and the panel can index any slot
		// at once.
		shopItemInfos = new ShopItemInfo[4];
		for (int a = 0; a < 4; a++)
		{
			shopItemInfos[a] = new ShopItemInfo();
		}
    }

    void GameLoadedHandler()
    {
		firstSync = true;
		if (Singleton<AccountModel>.instance.IsPlayerRegistered)
		{
			Refresh();
		}
    }

	/// <summary>
	/// Returns false only when a fetch has already succeeded and the UTC time is still before
	/// shopExpireTime; with an expiry of 12:00, a time of 11:59 needs no sync while 12:00 does.
	/// </summary>
	public bool NeedToSync()
	{
		if (!firstSync && GHTime.currentTimeUTC < shopExpireTime)
		{
			GHDebug.LogError("Don't Sync yet. Current TIme:" + GHTime.currentTimeUTC + "   expireTime:" + shopExpireTime);
			return false;
		}
		return true;
	}

    public void Refresh(Action<bool> callBack = null)
    {
		// Slot 3 is filled before the request and does not depend on its outcome, so the egg stays
		// listed even when the fetch fails; its items-left count of 10000 keeps it from showing as
		// sold out.
		shopItemInfos[3].Update(ShopItem.Egg,
								"goldenEgg",
								LocalizationModel.GetLocalizedString("GOLDEN_EGG"),
								LocalizationModel.GetLocalizedString("SHOP_STATS_EGG"), 
								LocalizationModel.GetLocalizedString("SHOP_DESC_EGG"),
								0, ServerVarsModel.goldenEggDiamondCost, 3, 10000);

        ServerAPI.ShopGetList((result) =>
		{
			if (result.IsSuccess)
			{
				firstSync = false;
				// Only slots 0 to 2 are read; each key carries the slot index, so the second
				// slot's price is under shop_cost:1. Missing keys fall back to empty strings and
				// zeros.
				ServerResponse list = result.GetServerResponse("list");
                for (int i = 0; i < 3; i++)
				{
					var shopItemType = ShopItem.Egg;
					var petId = PetID.None;

					string itemID = list.GetValueOrDefault<string>("item:" + i, string.Empty);
					string itemName = string.Empty;
					string itemStats = string.Empty;
					string itemDescription = string.Empty;
					double level = list.GetValueOrDefault<double>("item_level:" + i, 0d);
					int cost = list.GetValueOrDefault<int>("shop_cost:" + i, 0);
					int itemLeft = list.GetValueOrDefault<int>("shop_count_left:" + i, 0);
					string iconPath = string.Empty;

					// Any type string not matched below, including a missing one, turns the slot
					// into a golden egg that keeps the server's item id.
					var itemType = list.GetString("item_type:" + i, string.Empty);
					if (itemType == "equipment") // equipment
					{
						shopItemType = ShopItem.Equipment;
						var equipID = GHTool.GetEnum<EquipmentID>(itemID);
						var equipmentInfo = Singleton<EquipmentModel>.instance.GetEquipmentInfo(equipID);
						string rarityText = string.Empty;
						// NORMAL gives a single space, RARE and EPIC append a coloured localized
						// tag after the name, and any other rarity adds nothing.
						switch (equipmentInfo.rarity)
						{
							case EquipmentRarity.NORMAL:
								rarityText = " ";
								break;
							case EquipmentRarity.RARE:
								rarityText = " (<#5f8eed>" + LocalizationModel.GetLocalizedString("RARE") + "</color>)";
								break;
							case EquipmentRarity.EPIC:
								rarityText = " (<#f9d224>" + LocalizationModel.GetLocalizedString("LEGENDARY") + "</color>)";
								break;
						}
						itemName = LocalizationModel.GetLocalizedString(equipmentInfo.equipmentID.ToString()) + rarityText;
						// Stats show the bonus at the level the shop offers.
						itemStats = Singleton<BonusModel>.instance.GetBonusDisplayString(equipmentInfo.GetBonusAmount(false, (int)level), equipmentInfo.bonusType);
						itemDescription = LocalizationModel.GetLocalizedString("SHOP_DESC_EQUIPMENT_" + equipmentInfo.category);
						cost = list.GetValueOrDefault<int>("shop_cost:" + i, 0);
						iconPath = equipID + string.Empty;
					}
					else if (itemType == "pet")  // pets
					{
						shopItemType = ShopItem.Pet;
						// The pet id is parsed from the same item key that supplies itemID.
						petId = list.GetValueOrDefault<PetID>("item:" + i, PetID.None);
						itemName = LocalizationModel.GetLocalizedString("PET_NAME_" + petId);
						itemStats = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("SHOP_STATS_PET"), "{0}", level + string.Empty);
						PetInfo petInfo = Singleton<PetModel>.instance.GetPetInfo(petId);
                        // Damage and bonus are shown for the owned level plus the offered levels:
                        // a level 5 pet offered with 3 levels shows the values for level 8.
                        itemDescription = 
						Singleton<BonusModel>.instance.GetBonusDisplayString(petInfo.GetActiveDamage(petInfo.level + (int)level), BonusType.PetDamage) + "\n" +
						Singleton<BonusModel>.instance.GetBonusDisplayString(petInfo.GetActiveBonus(petInfo.level + (int)level), petInfo.bonusType);
					}
					else if (itemType == "premium_weapon")  // premium weapon upgrade
					{
						shopItemType = ShopItem.HelperWeaponUpgrade;
						itemName = LocalizationModel.GetLocalizedString("PREMIUM_WEAPON_UPGRADE");
						itemStats = LocalizationModel.GetLocalizedString("SHOP_STATS_WEAPON_UPGRADE");
						itemDescription = LocalizationModel.GetLocalizedString("SHOP_DESC_WEAPON_UPGRADE");
						iconPath = "helperWeaponUpgradeIconTab";
					}
					else if (itemType == "skill_point") // skill point
					{
						shopItemType = ShopItem.SkillPoint;
						itemName = LocalizationModel.GetLocalizedString("SKILL_POINT");
						// The level is printed as a double straight after the plus sign, followed
						// by the localized skill point word.
						itemStats = "+" + level + LocalizationModel.GetLocalizedString("SKILL_POINT");
						itemDescription = LocalizationModel.GetLocalizedString("SHOP_DESC_SKILL_POINTS");
						iconPath = "skillPoint";
					}
					else if (itemType == "relics") // relics
					{
						shopItemType = ShopItem.Relics;
						itemName = LocalizationModel.GetLocalizedString("RELICS");
						itemStats = "+" + GHTool.ShowDoubleInShortString(level, true) + LocalizationModel.GetLocalizedString("RELICS");
						itemDescription = LocalizationModel.GetLocalizedString("SHOP_DESC_RELICS");
						iconPath = "relics";
					}
					else // golden egg
					{
						shopItemType = ShopItem.Egg;
						itemName = LocalizationModel.GetLocalizedString("GOLDEN_EGG");
						itemStats = LocalizationModel.GetLocalizedString("SHOP_STATS_EGG");
						itemDescription = LocalizationModel.GetLocalizedString("SHOP_DESC_EGG");
						// This branch replaces the server's cost and count with the server var egg
						// cost and 10000 left, matching slot 3.
						cost = ServerVarsModel.goldenEggDiamondCost;
						iconPath = "ShopGoldenEgg";
						itemLeft = 10000;
					}
					// The slot index is stored so BuyItem can read the same indexed keys from the
					// purchase response.
					shopItemInfos[i].Update(shopItemType, itemID, itemName, itemStats, itemDescription, level, cost, i, itemLeft);
				}
				// Listeners and the callback run before shopExpireTime is read below, so during
				// them it still holds the previous expiry.
				if (ShopHasNewItems != null)
				{
					ShopHasNewItems();
				}
				if (callBack != null)
				{
					callBack(true);
				}
				// Falls back to GHTime.currentTime when the key is absent.
				shopExpireTime = list.GetValueOrDefault<DateTime>("shop_expire_time", GHTime.currentTime);
			}
			else
			{
                // Sync shop info failed, show no internet
				if (callBack != null)
				{
					// A failed fetch leaves the previous slot data and firstSync as they were.
					callBack(false);
				}
			}
		});
	}

	/// <summary>
	/// Charges slot 3's cost up front; if the spend returns false, the method returns with no
	/// server call and without invoking callBack.
	/// </summary>
	public void BuyEgg(Action<bool> callBack)
	{
		var goldenEggSlot = 3;
		int cost = shopItemInfos[goldenEggSlot].cost;
        bool spendSuccess = Singleton<PlayerModel>.instance.CheckEnoughDiamondsThenSpend(cost,
                                                                                         DiamondTransactionType.Server,
                                                                                         PurchaseType.BearShop,
                                                                                         "Egg");

		if (spendSuccess)
		{
			// The screen blocker stays up until the reply arrives and is removed first in the
			// callback, whatever the result.
			int blockID = ScreenBlocker.Add();
			ServerAPI.ShopPurchaseGoldenEgg((result) =>
			{
				ScreenBlocker.Remove(blockID);
				if (result.IsSuccess)
				{
					PetID petId = result.GetValueOrDefault<PetID>("id", PetID.None);
					int level = result.GetValueOrDefault<int>("level", 0);
					// The server chooses the pet and the number of levels; both are applied
					// locally before the reward animation plays.
					Singleton<PetModel>.instance.AddPetLevel(petId, level);
					string petIdStr = GHTool.GetEnumString(petId);
					string petLevelStr = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("LEVEL_SHORT"), "{0}", level + string.Empty);
					string petAnimationText = LocalizationModel.GetLocalizedString("PET_NAME_" + petIdStr) + " " + petLevelStr;
					Singleton<RewardAnimationController>.instance.DoRewardAnimation(RewardAnimationType.Pet, petAnimationText, petIdStr + string.Empty);
					if (callBack != null)
					{
						callBack(true);
					}
				}
				else
				{
					// Return diamond
					Singleton<PlayerModel>.instance.AddDiamonds(cost,DiamondTransactionType.Server);
					// The refund above uses the cost captured before the request, so it equals the
					// amount charged even if slot 3 changed meanwhile.
					HandlerBuyFail(result, ShopItem.Egg);
					if (callBack != null)
					{
						callBack(false);
					}
				}
			});
		}
	}

	/// <summary>
	/// A null item is logged and ignored without calling callBack. As in BuyEgg, diamonds are spent
	/// before the request and a false spend ends the method without a callback.
	/// </summary>
	public void BuyItem(ShopItemInfo shopItemInfo, Action<bool> callBack)
	{
		if (shopItemInfo == null)
		{
			GHDebug.LogError("Have not selected an item. Return early");
			return;
		}
		var shopItemType = shopItemInfo.shopItemType;

		bool spendSuccess = Singleton<PlayerModel>.instance.CheckEnoughDiamondsThenSpend(shopItemInfo.cost,
                                                                                         DiamondTransactionType.Server,
                                                                                         PurchaseType.BearShop,
                                                                                         GHTool.GetEnumString(shopItemType));


		if (spendSuccess)
		{
			// The slot is copied before the async call and used to read that slot's keys from the
			// list the server returns.
			int slot = shopItemInfo.slot;
			int blockID = ScreenBlocker.Add();
			ServerAPI.ShopPurchaseItem(shopItemInfo.itemID, shopItemInfo.cost, (result) =>
			{
				GHDebug.LogError("result:" + result.ToString());
				ScreenBlocker.Remove(blockID);
				// A purchase counts only when the request succeeds and did_purchase is true; a
				// successful request with did_purchase false takes the refund path.
				if (result.IsSuccess && result.GetValueOrDefault<bool>("did_purchase", false))
				{
					ServerResponse list = result.GetServerResponse("list");
					// Level, count and new cost come from the returned list for this slot; a
					// missing level or cost becomes -1.
					double level = list.GetValueOrDefault<double>("item_level:" + slot, -1d);
					int itemLeft = list.GetValueOrDefault<int>("shop_count_left:" + slot, 0);
					int newCost = list.GetValueOrDefault<int>("shop_cost:" + slot, -1);
					string text = string.Empty;

					// Eggs go through BuyEgg; reaching here only logs, and the slot fields below
					// are still overwritten.
					if (shopItemType == ShopItem.Egg) // egg
					{
						GHDebug.LogError("Call ShopModel.BuyEgg method insstead");
					}
					else if (shopItemType == ShopItem.Pet) // pet
					{
						var petId = list.GetValueOrDefault<PetID>("item:" + slot, PetID.None);
						Singleton<PetModel>.instance.AddPetLevel(petId, (int)level);
						text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("SHOP_STATS_PET"), "{0}", level + string.Empty);

					}
					else if (shopItemType == ShopItem.Equipment) // equipment
					{
						var equipID = list.GetValueOrDefault<EquipmentID>("item:" + slot, EquipmentID.None);
						// Without a valid id nothing is added to the backpack and text stays
						// empty.
						if (equipID != EquipmentID.None)
						{
							var ServerEquipment = result.GetServerResponse("reward");
							// The backpack slot comes from the reward object and defaults to 0.
							var ServerEquipmentSlot = ServerEquipment.GetValueOrDefault<int>("slot", 0);

							EquipmentInfo equipmentInfo = new EquipmentInfo(equipID, ServerEquipmentSlot, (int)level, equipID);
							Singleton<EquipmentModel>.instance.AddToBackpack(equipmentInfo);
							text = Singleton<BonusModel>.instance.GetBonusDisplayString(equipmentInfo.GetBonusAmount(false, (int)level), equipmentInfo.bonusType);
							Singleton<AchievementModel>.instance.AddProgress(AchievementType.EquipmentCollected, 1d);
							if (Singleton<EquipmentModel>.instance.UpdatedBackpack != null)
							{
								Singleton<EquipmentModel>.instance.UpdatedBackpack(EquipmentAction.Add, equipmentInfo);
							}
						}
					}
					else if (shopItemType == ShopItem.SkillPoint) // skill point
					{
						Singleton<PlayerModel>.instance.AddSkillPoints((int)level);
						text = "+" + level + LocalizationModel.GetLocalizedString("SKILL_POINT");
					}
					else if (shopItemType == ShopItem.HelperWeaponUpgrade) // premium weapon upgrade
					{
						// Only the first element of reward is read, as a helper id string.
						var reward = result.GetValueOrEmpty<List<object>>("reward");
						var helperID = GHTool.GetEnum<HelperID>((string)reward[0]);
						Singleton<HelperModel>.instance.AddHelperWeapon(helperID);

						text = LocalizationModel.GetLocalizedString("SHOP_STATS_WEAPON_UPGRADE");
						var helperNameStr = LocalizationModel.GetLocalizedString("HELPERNAME_" + helperID);
						Singleton<RewardAnimationController>.instance.DoRewardAnimation(RewardAnimationType.HelperWeapon, helperNameStr, helperID.ToString());
					}
					else if (shopItemType == ShopItem.Relics) // relics
					{
						Singleton<PlayerModel>.instance.AddRelics(level);

						text = "+" + GHTool.ShowDoubleInShortString(level, true) + LocalizationModel.GetLocalizedString("RELICS");
					}
					// The item info is changed in place, so the panel sees the new cost, level,
					// count and stats on its next redraw; name and description keep their old
					// values.
					shopItemInfo.cost = newCost;
					shopItemInfo.level = level;
					shopItemInfo.itemsLeft = itemLeft;
					shopItemInfo.itemStats = text;
					if (callBack != null)
					{
						callBack(true);
					}
				}
				else
				{
					// Return diamond
					Singleton<PlayerModel>.instance.AddDiamonds(shopItemInfo.cost, DiamondTransactionType.Server);
					HandlerBuyFail(result, shopItemInfo.shopItemType);
					if (callBack != null)
					{
						callBack(false);
					}
				}
			});
		}
	}

	/// <summary>
	/// Shows one notice: the server error code if the request failed, otherwise a did_purchase
	/// note; when both checks pass nothing is shown.
	/// </summary>
	private void HandlerBuyFail(ServerResponse result, ShopItem shopItem)
	{
		if (!result.IsSuccess)
		{
			Singleton<NotificationModel>.instance.ShowNotification("ITEM PURCHASED FAILED_" + shopItem + "(Error:" + result.ErrorCode + ")");
		}
		else if (!result.GetValueOrDefault<bool>("did_purchase", false))
		{
			Singleton<NotificationModel>.instance.ShowNotification("ITEM PURCHASED FAILED_" + shopItem + "(did_purchase:false)");
		}
	}
}

/// <summary>
/// Display and price data for one slot; slot matches its index in shopItemInfos.
/// </summary>
public class ShopItemInfo
{
	public ShopItem shopItemType;
	public string itemID;
	public string itemName;
	public string itemStats;
	public string itemDescription;
	public int cost;
	public double level;
	public int itemsLeft;
	public int slot;

	/// <summary>
	/// Overwrites every field at once.
	/// </summary>
	public void Update(ShopItem shopItemType, string itemID, string name, string stats, string description, double level, int cost, int slot, int left)
	{
		this.shopItemType = shopItemType;
		this.itemID = itemID;
		this.itemName = name;
		this.itemStats = stats;
		this.itemDescription = description;
		this.itemsLeft = left;
		this.level = level;
		this.cost = cost;
		this.slot = slot;
	}

}
