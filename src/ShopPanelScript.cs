/*
 * Shows the shop grid, the detail pane for the selected slot and the countdown to the next
 * restock, reading all item data from ShopModel.shopItemInfos. Init wires the handlers and, after
 * 0.2 seconds, calls Refresh, which either fetches from the server or redraws cached data through
 * UpdateUICallBack. Selecting a grid button stores it in currentShopItem and fills the detail
 * pane; the buy button then sends the purchase to ShopModel and on success redraws the pane and
 * plays the buy effects, or on failure refreshes. Update calls Refresh once when the countdown
 * reaches zero.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System;

public class ShopPanelScript : PanelScript
{
	[Header("General")]
	public GameObject shopContentGO;
	public GameObject itemInfoGO;
	public tk2dUIItem shopInfoCloseButton;
	public TextMeshPro diamondText;
	public TextMeshPro timeLeftText;
	public ShopPanelItemScript[] shopPanelItems;
	public TextMeshPro shopKeeperDialogueText;

	[Header("Highlights")]
	public tk2dSprite highlightSprite;
	public tk2dSprite itemAnimationSprite;
	public ParticleSystem buyPS;

	[Header("Item Info")]
	public tk2dSprite itemIcon;
	public TextMeshPro itemName;
	public TextMeshPro itemStats;
	public TextMeshPro itemDescription;
	public TextMeshPro itemCost;
	public tk2dUIItem itemBuyButton;

	[Header("Collections")]
	public tk2dSpriteCollectionData HUDCollection;
	public tk2dSpriteCollectionData ShopCollection;
	public tk2dSpriteCollectionData EquipmentCollection;
	public tk2dSpriteCollectionData HelperWeaponCollection;
	/// <summary>
	/// Not set in the inspector; Awake loads it from Resources for pet icons.
	/// </summary>
	tk2dSpriteCollectionData PetCollection;

	[Header("No Internet")]
	public GameObject noInternetPanelGO;
	public tk2dUIItem noInternetTryAgainButton;
	public TextMeshPro noInternetText;
	
	/// <summary>
	/// Set by SelectItemHandler2 and read by BuyItemHandler, so a slot must be selected before
	/// buying.
	/// </summary>
	private ShopPanelItemScript currentShopItem;
	/// <summary>
	/// Local position of the selected grid item; the highlight and the buy animation start 1.765
	/// units above it.
	/// </summary>
	private Vector3 selectedItemPos;
	private float updateTimer;
	/// <summary>
	/// Allows one automatic Refresh per expiry: cleared when the countdown triggers one and set
	/// again only by a successful UpdateUICallBack with the shop active.
	/// </summary>
	bool needToRefresh = true;

	protected override void Awake()
	{
		base.Awake();

		Singleton<LocalizationModel>.instance.LanguageChangedDelegate += LanguageChangedHandler;
		PetCollection = Resources.Load<tk2dSpriteCollectionData>("Collections/PetImagesCollection Data/PetImagesCollection");
	}

	void Update()
	{
		// The body runs about every half second rather than every frame.
		updateTimer -= Time.deltaTime;
		if (updateTimer < 0)
		{
			updateTimer = 0.5f;
			TimeSpan timeSpan = Singleton<ShopModel>.instance.shopExpireTime - GHTime.currentTimeUTC;
			string timeLeftStr = "<color=#fff233>" + GHTool.ShowTimeSpanHoursMinutesSeconds(timeSpan) + "</color>";
			// Past expiry the span is negative, so the display is held at zero.
			if (timeSpan.TotalSeconds < 0)
            {
				timeLeftStr = "<color=#fff233>00:00:00</color>";
			}
            timeLeftText.text = GHTool.ReplaceStringInString(LocalizationModel.GetLocalizedString("TIME_LEFT_VALUE"), "{0}", timeLeftStr);
		
            // when shop item got refreshed
            if (timeSpan.TotalSeconds <= 0 && needToRefresh)
            {
				// Cleared before Refresh so later ticks cannot start another sync while this one
				// waits; if the sync fails, no further automatic refresh happens until one
				// succeeds, for example through the try-again button.
				needToRefresh = false;
				Refresh();
            }
		}
	}

	protected override void OnDestroy()
	{
		// Removes the diamond, buy and try-again handlers that Init added.
		Singleton<PlayerModel>.instance.DiamondChangedDelegate -= DiamondChangedHandler;
		itemBuyButton.OnClick -= BuyItemHandler;
		noInternetTryAgainButton.OnClick -= TryAgainButtonHandler;
		Singleton<LocalizationModel>.instance.LanguageChangedDelegate -= LanguageChangedHandler;
		base.OnDestroy();
	}

	protected IEnumerable HoverItem(ShopPanelItemScript shopPanelItemScript)
	{
		float DUR = 0.5f;
		while (true)
		{
			yield return new WaitForSeconds(DUR);
		}
	}
    



    public void Init()
	{
		SetTitle("SHOP_TITLE");
		SetMessage("SHOP_DESC");
		// Applies fonts for the current language now rather than waiting for a change event.
		LanguageChangedHandler(LocalizationModel.currentLanguage);
		Singleton<PlayerModel>.instance.DiamondChangedDelegate += DiamondChangedHandler;
		itemBuyButton.OnClick += BuyItemHandler;
		noInternetTryAgainButton.OnClick += TryAgainButtonHandler;

		shopInfoCloseButton.OnClick += () =>
        {
		};

		// Content, detail pane and highlight start hidden; UpdateUICallBack shows the content and
		// a selection shows the rest.
		shopContentGO.SetActive(false);
		itemInfoGO.SetActive(false);
		highlightSprite.gameObject.SetActive(false);
		for (int j = 0; j < shopPanelItems.Length; j++)
		{
			shopPanelItems[j].itemBuyButton.OnClickUIItem += SelectItemHandler;
		}

		// Invoke finds Refresh by its name string, so renaming the method breaks this call without
		// a compile error.
		Invoke("Refresh", 0.2f);
        // Shows the current balance now instead of waiting for the next change.
        DiamondChangedHandler(Singleton<PlayerModel>.instance.Diamonds);
	}

	public void Refresh()
	{
		// With no sync due, the cached slot data is redrawn as if a fetch had succeeded.
		if (Singleton<ShopModel>.instance.NeedToSync())
		{
			Singleton<ShopModel>.instance.Refresh(UpdateUICallBack);
		}
        else
        {
			UpdateUICallBack(true);
        }
	}

	public void UpdateUICallBack(bool isSuccess)
	{
		// Grid index i also indexes shopItemInfos, so shopPanelItems must have at most four
		// entries.
		for (int i = 0; i < shopPanelItems.Length; i++)
		{
			var shopItemInfo = Singleton<ShopModel>.instance.shopItemInfos[i];
			var shopItemType = shopItemInfo.shopItemType;
			shopPanelItems[i].slot = i;
			// Grid icon scale: 1.5 for equipment and weapon upgrades, 0.7 for pets, 1 otherwise.
			float scaleAmount = 1;
			

			if (shopItemType == ShopItem.Egg)
			{
				shopPanelItems[i].collection = ShopCollection;
				shopPanelItems[i].iconName = "ShopGoldenEgg";
			}
            else if (shopItemType == ShopItem.Equipment)
            {
				shopPanelItems[i].collection = EquipmentCollection;
				// Equipment and pet sprites are named by the item id string.
				shopPanelItems[i].iconName = shopItemInfo.itemID + string.Empty;
				scaleAmount = 1.5f;
			}
			else if (shopItemType == ShopItem.HelperWeaponUpgrade)
			{
				shopPanelItems[i].collection = HUDCollection;
				shopPanelItems[i].iconName = "helperWeaponUpgradeIconTab";
				scaleAmount = 1.5f;
			}
			else if (shopItemType == ShopItem.Pet)
			{
				shopPanelItems[i].collection = PetCollection;
				shopPanelItems[i].iconName = shopItemInfo.itemID + string.Empty;
				scaleAmount = 0.7f;
			}
			else if (shopItemType == ShopItem.Relics)
			{
				shopPanelItems[i].collection = ShopCollection;
				shopPanelItems[i].iconName = "ShopRelic";
			}
            else if (shopItemType == ShopItem.SkillPoint)
            {
				shopPanelItems[i].collection = ShopCollection;
				shopPanelItems[i].iconName = "ShopSkillPoint";
			}
			// A count of zero or less shows the sold-out text instead of the diamond sprite and
			// cost.
			shopPanelItems[i].costText.text = shopItemInfo.itemsLeft <= 0 ? LocalizationModel.GetLocalizedString("SOLD_OUT") : "<sprite=\"textSprites\" index=0>" + shopItemInfo.cost; 
            // A type matched by none of the branches keeps the previous collection and icon name.
            if (shopPanelItems[i].collection != null)
            {
				shopPanelItems[i].itemIcon.SetSprite(shopPanelItems[i].collection, shopPanelItems[i].iconName);
				shopPanelItems[i].itemIcon.scale = new Vector3(scaleAmount, scaleAmount, scaleAmount);
			}
		}
        // Slots are redrawn even on failure, but content shows only when the fetch succeeded and
        // the shop is active; otherwise the no-internet panel takes its place.
        if (isSuccess && ServerVarsModel.shopCurrentlyActive)
        {
			noInternetPanelGO.SetActive(false);
			shopContentGO.SetActive(true);
			needToRefresh = true;
		}
        else
        {
			noInternetPanelGO.SetActive(true);
			shopContentGO.SetActive(false);
		}
	}

	private void SelectItemHandler(tk2dUIItem button)
	{
		// The ShopPanelItemScript must sit on the same GameObject as the clicked button.
		ShopPanelItemScript itemScript = button.transform.GetComponent<ShopPanelItemScript>();
		SelectItemHandler2(itemScript);
	}

	/// <summary>
	/// With firstOpened true the pane and highlight are not shown or moved; only the pane's
	/// contents are filled.
	/// </summary>
	private void SelectItemHandler2(ShopPanelItemScript itemScript, bool firstOpened = false)
	{
        if (!firstOpened)
        {
			// Play pop animation/highlight 
			itemInfoGO.SetActive(true);
			highlightSprite.gameObject.SetActive(true);
			selectedItemPos = shopPanelItems[itemScript.slot].transform.localPosition;
			highlightSprite.transform.localPosition = new Vector3(selectedItemPos.x, selectedItemPos.y + 1.765f, highlightSprite.transform.localPosition.z);
		}

		var shopItemInfo = Singleton<ShopModel>.instance.shopItemInfos[itemScript.slot];
		currentShopItem = itemScript;
		string iconPath = itemScript.iconName;
		tk2dSpriteCollectionData collection = itemScript.collection;
		if (collection != null)
		{
			float scaleAmount = 1;
			// Detail icon scale: 0.7 for eggs, 0.5 for pets, 1 otherwise, separate from the grid
			// scale.
			if (shopItemInfo.shopItemType == ShopItem.Egg)
			{
				scaleAmount = 0.7f;
			}
            else if (shopItemInfo.shopItemType == ShopItem.Pet)
            {
				scaleAmount = 0.5f;
			}
			itemIcon.scale = new Vector3(scaleAmount, scaleAmount, scaleAmount);
			itemIcon.SetSprite(collection, iconPath);
		}

		if (shopItemInfo.itemsLeft <= 0)
		{
			// A sold-out slot disables the buy button and also updates the grid label, keeping
			// both in step with itemsLeft.
			itemBuyButton.enabled = false;
			itemCost.text = LocalizationModel.GetLocalizedString("SOLD_OUT");
			itemScript.costText.text = LocalizationModel.GetLocalizedString("SOLD_OUT");
		}
		else
		{
			itemBuyButton.enabled = true;
			itemCost.text = "<sprite=\"textSprites\" index=0>" + shopItemInfo.cost;
			itemScript.costText.text = "<sprite=\"textSprites\" index=0>" + shopItemInfo.cost;
		}

		if (shopItemInfo.shopItemType == ShopItem.Equipment)
		{
			var equipmentID = GHTool.GetEnum<EquipmentID>(shopItemInfo.itemID);
			// Equipment names may carry a {0} placeholder, filled with the item's category.
			itemName.text = shopItemInfo.itemName.Replace("{0}", Singleton<EquipmentModel>.instance.GetEquipmentInfo(equipmentID).category.ToString());
		}
        else
        {
			itemName.text = shopItemInfo.itemName;
		}
		itemStats.text = shopItemInfo.itemStats;
		itemDescription.text = shopItemInfo.itemDescription;
	}

	private void BuyItemHandler()
	{
		// The bought entry is the one for the slot last selected.
		var shopItemInfo = Singleton<ShopModel>.instance.shopItemInfos[currentShopItem.slot];
		if (shopItemInfo.shopItemType == ShopItem.Egg)
		{
			Singleton<ShopModel>.instance.BuyEgg((isSuccess) =>
			{
				if (isSuccess)
				{
					ShowBuyAnimation(currentShopItem.collection, currentShopItem.iconName);
					// Reselecting redraws the pane with the cost, count and stats ShopModel just
					// wrote.
					SelectItemHandler2(currentShopItem);
					// The particles are placed 0.1 units along world forward from the grid icon.
					buyPS.transform.position = currentShopItem.itemIcon.transform.position + Vector3.forward * 0.1f;
					buyPS.Play();
				}
				else
				{
					// A failed purchase resyncs, which redraws the grid and may show the
					// no-internet panel.
					Refresh();
				}
			});
		}
        else
        {
			Singleton<ShopModel>.instance.BuyItem(shopItemInfo, (isSuccess) =>
			{
				if (isSuccess)
				{
					ShowBuyAnimation(currentShopItem.collection, currentShopItem.iconName);
					SelectItemHandler2(currentShopItem);
					buyPS.transform.position = currentShopItem.itemIcon.transform.position + Vector3.forward * 0.1f;
					buyPS.Play();
				}
                else
                {
					Refresh();
                }
            });
		}        
	}

	void ShowBuyAnimation(tk2dSpriteCollectionData collection, string iconPath)
	{
		// Resetting to opaque white undoes the previous fade so a repeat purchase is visible.
		itemAnimationSprite.color = Color.white;
		itemAnimationSprite.SetSprite(collection, iconPath);
		itemAnimationSprite.transform.localPosition = new Vector3(selectedItemPos.x, selectedItemPos.y + 1.765f, itemAnimationSprite.transform.localPosition.z);
		// The sprite moves one unit up and one unit toward negative z over one second while fading
		// to transparent.
		var to = itemAnimationSprite.transform.localPosition + new Vector3(0,1,-1);
		GHTool.MoveToLocal(itemAnimationSprite.gameObject, to, 1, 0, LeanTweenType.linear);
		GHTool.FadeTo(itemAnimationSprite.gameObject, new Color(0, 0, 0, 0), 1);
	}
	

    /// <summary>
    /// Shows the error code when the request failed, or a did_purchase note when it succeeded
    /// without a purchase.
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

    /// <summary>
    /// Reveals the message one character every 0.025 seconds, so a 40-character line takes about
    /// one second.
    /// </summary>
    private IEnumerator TypeText(string message)
	{
		shopKeeperDialogueText.text = string.Empty;
		foreach (char letter in message.ToCharArray())
		{
			shopKeeperDialogueText.text += letter;
			yield return new WaitForSeconds(0.025f);
		}
		yield break;
	}

	private void DiamondChangedHandler(int amount)
	{
		diamondText.text = "<sprite=\"textSprites\" index=0>" + amount;
	}

	private void TryAgainButtonHandler()
	{
		Refresh();
	}

	/// <summary>
	/// Reapplies language-specific fonts to the countdown and detail-pane texts.
	/// </summary>
	void LanguageChangedHandler(Language language)
	{
		Singleton<LocalizationModel>.instance.SetFont(timeLeftText, language);
		Singleton<LocalizationModel>.instance.SetFont(itemName, language);
		Singleton<LocalizationModel>.instance.SetFont(itemStats, language);
		Singleton<LocalizationModel>.instance.SetFont(itemDescription, language);
		Singleton<LocalizationModel>.instance.SetFont(itemCost, language);
	}
}
