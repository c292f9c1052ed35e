using System;
using UnityEngine;

public class ClanChooseIconPanelScript:PanelScript
{
	public GameObject listItemPrefab;
	public RectTransform scrollListContent;
	public Canvas scrollListCanvas;

	public tk2dUIItem bigButtonTop;
	public tk2dUIItem bigButtonBottom;

	void Start ()
	{
		bigButtonTop.OnClick += BigCloseButtonHandler;
		bigButtonBottom.OnClick += BigCloseButtonHandler;
		//setting up a different camera for the scroll list cause the nguimenu camera is too far away to  event correctly
		scrollListCanvas.worldCamera = Singleton<HUD>.instance.HUDCamera;
	}

	protected override void Awake ()
	{
		base.Awake ();
	}

	public void Init(ClanIconID currentSelectedIconID, Action<ClanIconID> clanIconClickedAction)
	{
		SpawnListItems (currentSelectedIconID, clanIconClickedAction);
	}

	/// <summary>
	/// Starts at index 1, so the first value in ClanIconID's declared order is never offered. Items
	/// are only added, so calling this twice on the same panel shows every icon twice.
	/// </summary>
	public virtual void SpawnListItems (ClanIconID currentSelectedIconID, Action<ClanIconID> clanIconClickedAction)
	{
		ClanIconID[] iconIDs = (ClanIconID[])Enum.GetValues (typeof(ClanIconID));

		for (int i = 1; i<iconIDs.Length; i++) {
			GameObject item = UnityEngine.Object.Instantiate (listItemPrefab) as GameObject;
			item.transform.SetParent (scrollListContent, false);
			//make sure it's not weird by keeping Z to 0
			Vector3 pos = item.transform.localPosition;
			pos.z = 0;
			item.transform.localPosition = pos;

			//define data for item
			ClanIconID ID = iconIDs[i];

			//add data to the list item script on the object
			ClanChooseIconListItem newListScript = item.GetComponent<ClanChooseIconListItem> ();

			// The picked callback is added before the close handler, so the choice is reported
			// before the panel closes.
			newListScript.Initialize (ID, clanIconClickedAction,ID == currentSelectedIconID);

			//closes the panel when an icon is picked
			newListScript.iconButton.OnClick += SmallCloseButtonHandler;
		}
	}
}
