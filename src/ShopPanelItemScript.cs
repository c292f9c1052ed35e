/*
 * Holds one shop grid slot's icon, buy button, cost label, sprite choice and slot index.
 */
using UnityEngine;
using TMPro;


public class ShopPanelItemScript : MonoBehaviour
{
	public tk2dSprite itemIcon;
	public tk2dUIItem itemBuyButton;
	public TextMeshPro costText;
	public string iconName;
	public tk2dSpriteCollectionData collection;
	public int slot;
}
