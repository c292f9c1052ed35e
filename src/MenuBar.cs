/*
 * Runs a bottom tab bar with six tab buttons, a close button and one shared scroll canvas that
 * shows one of six lists at a time. The button handlers registered in Awake call SwitchTab.
 * SwitchTab plays a sound, moves the canvas in or out through GHTool.MoveUI and activates the
 * matching list and content. It then records activeTab, restyles the tab icons and highlight, and
 * fires tabSwitchedDelegate; tapping the open tab again turns into a close. Start places the
 * canvas using the HUD camera, and each tab's notification circle is counted, shown and hidden
 * through methods indexed by tab value minus one.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MovementEffects;

/// <summary>
/// Derives from the same Singleton base the code uses to reach the GameController, AudioController
/// and HUD instances.
/// </summary>
public class MenuBar : Singleton<MenuBar>
{
	public GameObject blackBarBG;
	public GameObject scrollCanvas;
	public UnityEngine.UI.ScrollRect scrollRect;
	public tk2dUIItem closeScrollListButton;
	public tk2dSlicedSprite scrollBG;
	public GameObject maskTop;
	public GameObject maskBottom;
	public tk2dUIItem tab1TabButton;
	public tk2dUIItem tab2TabButton;
	public tk2dUIItem tab3TabButton;
	public tk2dUIItem tab4TabButton;
	public tk2dUIItem tab5TabButton;
	public tk2dUIItem tab6TabButton;
	public GameObject scrollList1;
	public GameObject scrollList2;
	public GameObject scrollList3;
	public GameObject scrollList4;
	public GameObject scrollList5;
	public GameObject scrollList6;
	public RectTransform content1;
	public RectTransform content2;
	public RectTransform content3;
	public RectTransform content4;
	public RectTransform content5;
	public RectTransform content6;
	/// <summary>
	/// Parallel to tabButtonSprites and tabButtonIcons: slot i belongs to the tab whose enum value
	/// is i + 1, so each array needs one entry per tab in that order.
	/// </summary>
	public CircleCountScript[] notificationCircles;
	public tk2dSlicedSprite[] tabButtonSprites;
	public tk2dSprite[] tabButtonIcons;
	public tk2dSlicedSprite tabHighlight;
	/// <summary>
	/// Raised at the end of each SwitchTab that completes, with the tab now active; a re-tap that
	/// becomes a close raises it once, from the inner call.
	/// </summary>
	public Action<Tab> tabSwitchedDelegate;
	/// <summary>
	/// Despite the name, every button handler raises it after its SwitchTab, tab buttons included,
	/// passing activeTab as it stands after the switch; GameLoadedHandler does not raise it.
	/// </summary>
	public Action<Tab> ClosedScrollListDelegate;

	/// <summary>
	/// Starts at the enum's zero value, which SwitchTab treats the same as Tab.Closed.
	/// </summary>
	public Tab activeTab { get; private set; }
	/// <summary>
	/// The lambdas are kept in fields so OnDestroy can remove the very same delegate instances; a
	/// newly written lambda would not match and would stay subscribed.
	/// </summary>
	private Action closeReleased, tab1Released, tab2Released, tab3Released, tab4Released, tab5Released, tab6Released;

	void Awake()
	{
		// Removed again in OnDestroy; GameController's singleton must already be reachable when
		// Awake runs.
		Singleton<GameController>.instance.GameLoadedDelegate += GameLoadedHandler;

		//add button listeners
		closeScrollListButton.OnRelease += closeReleased = () => { SwitchTab(Tab.Closed); if(ClosedScrollListDelegate != null) ClosedScrollListDelegate(activeTab); };
		// Each handler reads activeTab after SwitchTab returns, so re-tapping the open tab reports
		// Tab.Closed.
		tab1TabButton.OnRelease += tab1Released = () => { SwitchTab(Tab.TabPlayer); if(ClosedScrollListDelegate != null) ClosedScrollListDelegate(activeTab); };
		tab2TabButton.OnRelease += tab2Released = () => { SwitchTab(Tab.TabHelper); if(ClosedScrollListDelegate != null) ClosedScrollListDelegate(activeTab); };
		tab3TabButton.OnRelease += tab3Released = () => { SwitchTab(Tab.TabEquipment); if(ClosedScrollListDelegate != null) ClosedScrollListDelegate(activeTab); };
		tab4TabButton.OnRelease += tab4Released = () => { SwitchTab(Tab.TabPet); if(ClosedScrollListDelegate != null) ClosedScrollListDelegate(activeTab); };
		tab5TabButton.OnRelease += tab5Released = () => { SwitchTab(Tab.TabArtifact); if(ClosedScrollListDelegate != null) ClosedScrollListDelegate(activeTab); };
		tab6TabButton.OnRelease += tab6Released = () => { SwitchTab(Tab.TabPerk); if(ClosedScrollListDelegate != null) ClosedScrollListDelegate(activeTab); };

		// Resets each tab's circle and hides it, so no badge shows before anything is added.
		ClearNotificationCount(Tab.TabArtifact);
		ClearNotificationCount(Tab.TabEquipment);
		ClearNotificationCount(Tab.TabHelper);
		ClearNotificationCount(Tab.TabPerk);
		ClearNotificationCount(Tab.TabPet);
		ClearNotificationCount(Tab.TabPlayer);
		// All six lists start active; the close done by GameLoadedHandler hides them again.
		ActivateAllScrollLists(true, false);
	}
	
	void Start()
	{
		// Runs in Start, after Awake has run on the scene's objects, because it reads HUD's camera
		// and bottom anchor.
		SetScrollCanvasInPos();
	}

	void OnDestroy()
	{
		Singleton<GameController>.instance.GameLoadedDelegate -= GameLoadedHandler;
		closeScrollListButton.OnRelease -= closeReleased;
		tab1TabButton.OnRelease -= tab1Released;
		tab2TabButton.OnRelease -= tab2Released;
		tab3TabButton.OnRelease -= tab3Released;
		tab4TabButton.OnRelease -= tab4Released;
		tab5TabButton.OnRelease -= tab5Released;
		tab6TabButton.OnRelease -= tab6Released;
	}

	void GameLoadedHandler()
	{
		// Closes with useAnimation false, which also skips the sound, and raises no
		// ClosedScrollListDelegate.
		SwitchTab(Tab.Closed, false);
	}

	/// <summary>
	/// Toggles the six list objects only; their content objects are left as they are.
	/// </summary>
	void ActivateAllScrollLists(bool isActive, bool activateContent = true)
	{
		scrollList1.gameObject.SetActive(isActive);
		scrollList2.gameObject.SetActive(isActive);
		scrollList3.gameObject.SetActive(isActive);
		scrollList4.gameObject.SetActive(isActive);
		scrollList5.gameObject.SetActive(isActive);
		scrollList6.gameObject.SetActive(isActive);
	}

	/// <summary>
	/// Changes between tabs/cloes/reopens scroll list
	/// </summary>
	/// <param name="newTab"></param>
	/// <param name="useAnimation"></param>
	public void SwitchTab(Tab newTab, bool useAnimation = true)
	{
		// A sound plays only for an animated change. Re-tapping the open tab gives no sound here,
		// but the recursive close call plays Unavailable when animated.
		if(useAnimation && newTab != activeTab)
		{
			// The zero value is checked alongside Tab.Closed so it also counts as a close.
			if(newTab == Tab.Closed || newTab == 0)
				Singleton<AudioController>.instance.PlaySound(SoundEnum.Unavailable, AudioGroupEnum.SoundEffects, 1f);
			else
				Singleton<AudioController>.instance.PlaySound(SoundEnum.TapButton2, AudioGroupEnum.SoundEffects, 0.8f);
		}
		//close current tab
		if(newTab == Tab.Closed || newTab == 0)
		{
			//move the scrollCanvas down and hide the list
			GHTool.MoveUI(scrollCanvas, false, useAnimation, null, () =>
			{
				// These run in the callback handed to GHTool.MoveUI rather than inline, so hiding
				// the lists and masks is tied to the canvas move.
				ActivateAllScrollLists(false); 
				maskTop.SetActive(false);
				maskBottom.SetActive(false);
			});
			// Set here, not in the callback, so later calls see Closed as soon as SwitchTab
			// returns.
			activeTab = Tab.Closed;
		}
		else
		{
			// Masks and background colour are set before the same-tab check; on a re-tap the close
			// path's callback turns the masks off again.
			maskTop.SetActive(true);
			maskBottom.SetActive(true);
			scrollBG.color = new Color(32f/255f, 32f/255f, 41f/255f);
			//open new tab, close current one first
			GameObject newScrollList = scrollList6;
			RectTransform newScrollContent = content6;
			if(newTab == Tab.TabPlayer)
			{
				newScrollList = scrollList1;
				newScrollContent = content1;
			}
			else if(newTab == Tab.TabHelper)
			{
				newScrollList = scrollList2;
				newScrollContent = content2;
			}
			else if(newTab == Tab.TabEquipment)
			{
				newScrollList = scrollList3;
				newScrollContent = content3;
			}
			else if(newTab == Tab.TabPet)
			{
				newScrollList = scrollList4;
				newScrollContent = content4;
			}
			else if(newTab == Tab.TabArtifact)
			{
				newScrollList = scrollList5;
				newScrollContent = content5;
			}

			//switch between lists
			if(activeTab != newTab)
			{
				// Every list is turned off first so only the chosen one stays active.
				ActivateAllScrollLists(false, true);
				newScrollList.SetActive(true);
				// Pointing scrollRect at the new content makes the shared ScrollRect scroll this
				// list.
				scrollRect.content = newScrollContent;
				newScrollContent.gameObject.SetActive(true);
				//move the scrollCanvas into place
				GHTool.MoveUI(scrollCanvas, true, useAnimation);
				activeTab = newTab;
			}
			else
			{
				//close this tab/reopen it
				SwitchTab(Tab.Closed, useAnimation);
				// The inner close already restyled the buttons and raised tabSwitchedDelegate, so
				// falling through would do both a second time.
				return;
			}
		}
		ResizeTabButtons2(activeTab);
		if(tabSwitchedDelegate != null)
			tabSwitchedDelegate(activeTab);
	}

	/// <summary>
	/// Dims every icon at scale 1 and parks tabHighlight at x = -1000. For an open tab it then
	/// moves the highlight to that button's x, swaps in the bright icon and grows it. The index
	/// comes from activeTab, which is what SwitchTab passes here, so targetTab only decides open or
	/// closed.
	/// </summary>
	void ResizeTabButtons2(Tab targetTab)
	{
		//set icons
		for(int i = 0; i < tabButtonSprites.Length; i++)
		{
			// Button i shows the tab whose value is i + 1, matching the notification indexing.
			Tab tab = (Tab)(i+1);
			tabButtonIcons[i].SetSprite(tab.GetEnumString() + "IconDimmed");
			tabButtonIcons[i].scale = new Vector3(1,1,1);
			tabHighlight.transform.position = new Vector3(-1000, tabHighlight.transform.position.y, tabHighlight.transform.position.z);
		}
		if(targetTab != Tab.Closed && targetTab != 0)
		{
			int targetIndex = (((int)activeTab) - 1);
			Vector3 highlightPos = tabHighlight.transform.position;
			highlightPos.x = tabButtonSprites[targetIndex].transform.position.x;
			tabHighlight.transform.position = highlightPos;
			Vector2 targetIconSize = new Vector2(1.2f,1.2f);
			// Starting from the scale 1 set above, the icon's x and y reach about 1.1 after 0.03
			// seconds and 1.2 at 0.06.
			Timing.RunCoroutine(_ResizeTabIcon(tabButtonIcons[targetIndex], targetIconSize, .06F), "TabButtonAnim");
			tabButtonIcons[targetIndex].SetSprite(targetTab.GetEnumString() + "Icon");
		}
	}

	/// <summary>
	/// Lays the buttons across 10.8 world units and animates each button's size, position and icon
	/// scale over 0.1 seconds. Every button keeps width 174, so the selected one differs only by
	/// height, 100 against 75, and icon scale 1.3.
	/// </summary>
	void ResizeTabButtons(Tab targetTab)
	{
		// Stops running TabButtonAnim coroutines so older animations don't keep writing over the
		// new targets.
		Timing.KillCoroutines("TabButtonAnim");

		float totalWidthSpace = 10.8F;//13.5F default
		Vector2 normalButtonSize = new Vector2(174, 75);
		Vector3 normalButtonIconSize = Vector3.one;
		Vector2 targetButtonSize = new Vector2(174, 100);
		Vector3 targetButtonIconSize = Vector3.one*1.3F;
		float animTime = .1F;

		//resize all to default size
		if(targetTab == Tab.Closed || targetTab == 0)
		{
			// With six buttons: 10.8 / 6 = 1.8 per button, and the first centre is at (1.8 - 10.8)
			// / 2 = -4.5, then -2.7, -0.9, 0.9, 2.7 and 4.5.
			float spacePerButton = totalWidthSpace/(float)tabButtonSprites.Length;
			Vector3 startButtonPos = tabButtonSprites[0].transform.position;
			startButtonPos.x = (spacePerButton - totalWidthSpace)/2F;
			
			for(int i = 0; i < tabButtonSprites.Length; i++)
			{
				Vector2 targetButtonSizeOrNormal = normalButtonSize;
				Vector3 targetButtonIconSizeOrNormal = normalButtonIconSize;
				Timing.RunCoroutine(_ResizeTabButton(tabButtonSprites[i], targetButtonSizeOrNormal, startButtonPos, animTime), "TabButtonAnim");
				Timing.RunCoroutine(_ResizeTabIcon(tabButtonIcons[i], targetButtonIconSizeOrNormal, animTime), "TabButtonAnim");
				startButtonPos.x += spacePerButton;
			}
		}
		//resize selected tab bigger, other tabs smaller
		else
		{
			int targetIndex = ((int)targetTab - 1);
			float targetSizeMultiplier = targetButtonSize.x/100F;//in percent
			float spacePerNormalButton = (totalWidthSpace - targetSizeMultiplier)/(tabButtonSprites.Length - 1) - 90;

			Vector3 startButtonPos = tabButtonSprites[0].transform.position;
			startButtonPos.x = -totalWidthSpace/2F;

			for(int i = 0; i < tabButtonSprites.Length; i++)
			{
				Vector2 targetButtonSizeOrNormal = i == targetIndex ? targetButtonSize : normalButtonSize;
				Vector3 targetButtonIconSizeOrNormal = i == targetIndex ? targetButtonIconSize : normalButtonIconSize;
				// Each button steps half its width in hundredths plus 0.05 before and after its
				// centre: 174 gives 0.92, so from -5.4 the first centre lands at -4.48 and the
				// next at -2.64.
				float sizeInX = targetButtonSizeOrNormal.x/100F/2F + 0.05F;
				startButtonPos.x += sizeInX;
				Timing.RunCoroutine(_ResizeTabButton(tabButtonSprites[i], targetButtonSizeOrNormal, startButtonPos, animTime), "TabButtonAnim");
				Timing.RunCoroutine(_ResizeTabIcon(tabButtonIcons[i], targetButtonIconSizeOrNormal, animTime), "TabButtonAnim");
				startButtonPos.x += sizeInX;
			}
		}
	}

	/// <summary>
	/// Moves linearly from the sprite's current size and position to the targets over animTime
	/// seconds of game time, and returns at once if both already match.
	/// </summary>
	IEnumerator<float> _ResizeTabButton(tk2dSlicedSprite buttonSprite, Vector2 newSize, Vector3 newPos, float animTime)
	{
		if(buttonSprite.dimensions == newSize && buttonSprite.transform.position == newPos)
			yield break;
		float startTime = Time.time;
		float progress = 0;
		Vector2 startSize = buttonSprite.dimensions;
		Vector3 startPos = buttonSprite.transform.position;
		while(true)
		{
			// Progress comes from elapsed Time.time, so the length doesn't depend on frame rate;
			// Lerp clamps above 1, so the last pass writes exactly the targets before breaking.
			progress = (Time.time - startTime)/animTime;
			buttonSprite.dimensions = Vector2.Lerp(startSize, newSize, progress);
			buttonSprite.transform.position = Vector3.Lerp(startPos, newPos, progress);
			if(progress >= 1)
				break;
			// With MEC's Timing, yielding 0 resumes on the next frame.
			yield return 0;
		}
	}
	
	/// <summary>
	/// Uses the same timing scheme as _ResizeTabButton, applied to the icon's scale alone.
	/// </summary>
	IEnumerator<float> _ResizeTabIcon(tk2dSprite iconSprite, Vector3 newSize, float animTime)
	{
		if(iconSprite.scale == newSize)
			yield break;
		float startTime = Time.time;
		float progress = 0;
		Vector2 startSize = iconSprite.scale;
		while(true)
		{
			progress = (Time.time - startTime)/animTime;
			iconSprite.scale = Vector3.Lerp(startSize, newSize, progress);
			if(progress >= 1)
				break;
			yield return 0;
		}
	}

	void SetScrollCanvasInPos()
	{
		// An orthographic size is half the camera's visible height in world units.
		float rawScreenHeight = Singleton<HUD>.instance.HUDCamera.orthographicSize;
		
		//the percentage of the actual screen height this screen takes up (the rest is black bar)
		float percScreenFilled = 0.4619F;
		float totalScreenHeight = (2F * rawScreenHeight);
		float heightFilled = (percScreenFilled * totalScreenHeight);
		
		//calculate y height of bottom edge of the visible screen (as positive # from center)
		float visibleHeightEdge = rawScreenHeight - heightFilled;
		
		//height of the tab buttons in the list. This must be the same as the local position of the buttons.
		float scrollCanvasTabButtonsHeight = 6.711416F;
		
		//bake it
		visibleHeightEdge = visibleHeightEdge - scrollCanvasTabButtonsHeight;
		// Worked example with orthographic size 10: the screen is 20 units tall and 9.238 of them
		// are filled. The edge is 10 - 9.238 = 0.762, minus 6.711416 gives about -5.949, and then
		// the bottom anchor's distance from centre is added.
		visibleHeightEdge += Mathf.Abs(Singleton<HUD>.instance.bottomAnchor.transform.localPosition.y);
		Vector3 pos = scrollCanvas.transform.localPosition;
		pos.y = visibleHeightEdge;
		scrollCanvas.GetComponent<UILocationInfo>().BakePositionSpecial(pos, true);
		
		//calculate scrollCanvas padding size (don't need left and right side)
		int extraScrollCanvasPadding = (int)System.Math.Ceiling(16*Singleton<HUD>.instance.HUDCamera.aspect - 8F);
		//set padding size on content lists
		UnityEngine.UI.VerticalLayoutGroup vlg = content1.GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
		// The bottom padding is ceil(16 × aspect - 8): an aspect of 0.5625 gives 9 - 8 = 1, and
		// 0.75 gives 4. Left, right and top are copied from the current padding, so only the
		// bottom changes.
		vlg.padding = new UnityEngine.RectOffset(vlg.padding.left, vlg.padding.right, vlg.padding.top, extraScrollCanvasPadding);
		vlg = content2.GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
		vlg.padding = new UnityEngine.RectOffset(vlg.padding.left, vlg.padding.right, vlg.padding.top, extraScrollCanvasPadding);
		vlg = content3.GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
		vlg.padding = new UnityEngine.RectOffset(vlg.padding.left, vlg.padding.right, vlg.padding.top, extraScrollCanvasPadding);
		vlg = content4.GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
		vlg.padding = new UnityEngine.RectOffset(vlg.padding.left, vlg.padding.right, vlg.padding.top, extraScrollCanvasPadding);
		vlg = content5.GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
		vlg.padding = new UnityEngine.RectOffset(vlg.padding.left, vlg.padding.right, vlg.padding.top, extraScrollCanvasPadding);
		vlg = content6.GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
		vlg.padding = new UnityEngine.RectOffset(vlg.padding.left, vlg.padding.right, vlg.padding.top, extraScrollCanvasPadding);
	}

	/* NOTIFICATION CODE */
	void ClearNotificationCount(Tab tab)
	{
		// Values below 1 have no circle, so they are ignored here and in the other notification
		// methods; GetNotificationCount returns -1 for them.
		if((int)tab < 1)
			return;
		// The circle is hidden as well as reset.
		notificationCircles[(int)tab - 1].ClearCount();
		notificationCircles[(int)tab - 1].gameObject.SetActive(false);
	}

	public int GetNotificationCount(Tab tab)
	{
		if((int)tab < 1)
			return -1;
		return notificationCircles[(int)tab - 1].CurrentCount;
	}

	public void IncreaseNotificationCount(Tab tab, int count = 1)
	{
		if((int)tab < 1)
			return;
		notificationCircles[(int)tab - 1].Increase(count);
		// CheckNotificationCount then shows or hides the circle from the new count and refreshes
		// its text.
		CheckNotificationCount(tab);
	}

	public void DecreaseNotificationCount(Tab tab, int count = 1)
	{
		if((int)tab < 1)
			return;
		notificationCircles[(int)tab - 1].Decrease(count);
		CheckNotificationCount(tab);
	}

	/// <summary>
	/// Has no guard for values below 1 itself; its callers return before reaching it for those.
	/// </summary>
	void CheckNotificationCount(Tab tab)
	{
		int notificationIndex = (int)tab - 1;
		// A count of 0 or less hides the circle and a count above 0 shows it; the activeSelf
		// checks skip SetActive when the state already matches.
		if(notificationCircles[notificationIndex].CurrentCount <= 0 && notificationCircles[notificationIndex].gameObject.activeSelf)
			notificationCircles[notificationIndex].gameObject.SetActive(false);
		if(notificationCircles[notificationIndex].CurrentCount > 0 && !notificationCircles[notificationIndex].gameObject.activeSelf)
			notificationCircles[notificationIndex].gameObject.SetActive(true);
		notificationCircles[notificationIndex].UpdateText();
	}

	void SetNotificationCount(Tab tab, int count)
	{
		if((int)tab < 1)
			return;
		// Shows the circle for any count given, zero included, without going through
		// CheckNotificationCount.
		if(!notificationCircles[(int)tab - 1].gameObject.activeSelf)
			notificationCircles[(int)tab - 1].gameObject.SetActive(true);
		notificationCircles[(int)tab - 1].Set(count);
	}
}
