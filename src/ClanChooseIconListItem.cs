/*
 * Sets up one entry in a clan icon picker: it shows the sprite named after the icon ID and passes
 * that ID to the given callback when clicked.
 */
using System;
using UnityEngine;

public class ClanChooseIconListItem:MonoBehaviour
{
	public ClanCreatePanel clanCreatePanel;
	public tk2dUIItem iconButton;
	public tk2dSprite clanIcon;
	public GameObject border;
	public GameObject checkMark;

	private ClanIconID clanIconID;

	public void Initialize (ClanIconID ID,Action<ClanIconID> clanIconClickedAction,bool isSelected)
	{
		clanIconID = ID;
		iconButton.OnClick += delegate {clanIconClickedAction.Invoke(clanIconID);};
		clanIcon.SetSprite (clanIconID.ToString());
		// A non-selected item leaves the border and check mark as the prefab set them.
		if (isSelected) {
			border.SetActive (true);
			checkMark.SetActive (true);
		}
	}
}
