/*
 * Drives one on-screen active-skill button and keeps its look in step with ActiveSkillModel,
 * PlayerModel mana and the skill tree. A press spends mana and activates the skill. A local state
 * then runs from Ready to Active to OnCooldown and back to Ready, and CircleSkillFiller starts
 * each step by invoking a callback when its timer ends. Init rebuilds that state from the model's
 * remaining timers on game load, resume and reset, so the circle picks up part-way through. Mana,
 * level and bonus events only refresh the usable look and the cost text, and a menu event hides
 * the cost shortly after a scroll list opens.
 */
using System;
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(tk2dUITweenItem))]
[RequireComponent (typeof(tk2dUIItem))]
public class ActiveSkillButton : MonoBehaviour
{
	/// <summary>
	/// Every handler filters events or looks up model data by this skill id.
	/// </summary>
	public ActiveSkillID activeSkillID;
	public CircleSkillFiller circSkillFiller;
	public tk2dUIItem button;
	public GameObject manaParent;
	public tk2dTextMesh manaText;
	public BoxCollider buttonCollider;
	public GameObject ring;

	private bool handlersRegistered;
	private bool isUnlocked;
	/// <summary>
	/// Local mirror of the skill's status, set by Init and the ButtonOn methods. ManaChangedHandler
	/// only changes the look while this is Ready.
	/// </summary>
	private SkillStatus buttonStatus;
	private bool manaMSGShown;

	void Awake()
	{
		Singleton<GameController>.instance.GameLoadedDelegate += Init;
		Singleton<GameController>.instance.GameResumeDelegate += Resume;
		Singleton<GameController>.instance.GameResetDelegate += Init;

		Singleton<SkillTreeModel>.instance.SkillTreeSkillChangedDelegate += SkillTreeChanged;

		Singleton<ActiveSkillModel>.instance.skillStatusChangedDelegate += ActiveSkillStatusChangedHandler;
		Singleton<ActiveSkillModel>.instance.skillLevelChangedDelegate += ActiveSkillLevelChangedHandler;
		Singleton<BonusModel>.instance.bonusUpdatedDelegate += BonusUpdatedHandler;
		Singleton<PlayerModel>.instance.ManaChangedDelegate += ManaChangedHandler;

		button.OnRelease += ActiveSkillButtonPressed;
		
		Singleton<MenuBar>.instance.ClosedScrollListDelegate += ClosedScrollListHandler;
	}

	/// <summary>
	/// Shows the ring when the talent that boosts this button's skill is above level zero and hides
	/// it at zero. Talents for other skills are ignored.
	/// </summary>
	private void SkillTreeChanged(TalentID talentID)
	{
		if ((talentID == TalentID.BurstSkillBoost && this.activeSkillID == ActiveSkillID.BurstDamage) || 
		    (talentID == TalentID.CritSkillBoost && this.activeSkillID == ActiveSkillID.CritBoost) ||
		    (talentID == TalentID.MidasSkillBoost && this.activeSkillID == ActiveSkillID.HandOfMidas) ||
		    (talentID == TalentID.FireTapSkillBoost && this.activeSkillID == ActiveSkillID.TapBoost) ||
		    (talentID == TalentID.HelperDmgSkillBoost && this.activeSkillID == ActiveSkillID.HelperBoost) ||
		    (talentID == TalentID.CloneSkillBoost && this.activeSkillID == ActiveSkillID.ShadowClone))
		{
			if (Singleton<SkillTreeModel>.instance.GetTalentLevel(talentID) > 0)
			{
				this.ring.SetActive(true);
			}
			else
			{
				this.ring.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The float argument is not used; a resume rebuilds state the same way a load does.
	/// </summary>
	private void Resume(float val)
	{
		Init();
	}

	private void Init()
	{
		// Init skill state based on player skill levels and times left.
		ActiveSkillInfo skillInfo = Singleton<ActiveSkillModel>.instance.GetSkillInfo(this.activeSkillID);
		// A skill counts as unlocked from level 1. A locked button hides its circle and disables
		// its collider, so it cannot be tapped.
		this.isUnlocked = skillInfo.level >= 1;
		this.circSkillFiller.gameObject.SetActive(this.isUnlocked);
		this.buttonCollider.enabled = this.isUnlocked;

		SkillStatus buttonState = skillInfo.status;
		this.buttonStatus = buttonState;
		this.RefreshManaText();
		if (buttonState == SkillStatus.OnCooldown)
		{
			// The state branches only run while the circle is active in the hierarchy, which needs
			// the skill unlocked and every parent active.
			if (this.circSkillFiller.gameObject.activeInHierarchy)
			{
				float cooldown = Singleton<ActiveSkillModel>.instance.GetSkillInfo(this.activeSkillID).cooldownTimer;
				this.button.enabled = false;
				this.circSkillFiller.SetIsUsable(false);
				// The second argument is the fraction already elapsed. With 30 s left of a 120 s
				// cooldown it is 1 - 30/120 = 0.75, while a fresh cooldown from ButtonOnCooldown
				// passes 0. When the circle finishes it calls ButtonOnReady.
				this.circSkillFiller.OnCooldown(cooldown, 1f - cooldown / Singleton<ActiveSkillModel>.instance.GetSkillInfo(this.activeSkillID).cooldown, new Action(this.ButtonOnReady));
				this.manaText.gameObject.SetActive(false);
			}
		}
		else if (buttonState == SkillStatus.Active)
		{
			if (this.circSkillFiller.gameObject.activeInHierarchy)
			{
				float activeTime = Singleton<ActiveSkillModel>.instance.GetSkillInfo(this.activeSkillID).activeTimer;
				this.circSkillFiller.SetIsUsable(true);
				this.button.enabled = false;
				// Same resume pattern for the active phase, measured against GetDuration(false).
				// When it ends, ButtonOnCooldown starts the cooldown.
				this.circSkillFiller.OnActive(activeTime, 1f - activeTime / Singleton<ActiveSkillModel>.instance.GetSkillInfo(this.activeSkillID).GetDuration(false), new Action(this.ButtonOnCooldown));
				this.manaText.gameObject.SetActive(false);
			}
		}
		else if (this.circSkillFiller.gameObject.activeInHierarchy)
		{
			// For any other status, such as Ready, the cost is shown and the circle is greyed when
			// current mana cannot pay it.
			this.circSkillFiller.SetIsUsable(Singleton<PlayerModel>.instance.CheckEnoughMana(Singleton<ActiveSkillModel>.instance.GetCurrentManaCost(this.activeSkillID)));
			this.manaText.gameObject.SetActive(true);
		}
	}

	private void ActiveSkillStatusChangedHandler(ActiveSkillID skillID, SkillStatus status)
	{
		if (skillID != this.activeSkillID)
		{
			return;
		}
		// When an unlocked button's skill turns Ready, mana is rechecked so the usable look
		// matches current mana.
		if (this.isUnlocked && skillID == this.activeSkillID && status == SkillStatus.Ready)
		{
			this.ManaChangedHandler(Singleton<PlayerModel>.instance.currentMana);
		}
		// The first level bought while locked unlocks the button in place, without waiting for
		// Init.
		if (!this.isUnlocked && Singleton<ActiveSkillModel>.instance.GetSkillLevel(skillID) > 0)
		{
			this.isUnlocked = true;
			this.circSkillFiller.gameObject.SetActive(true);
			this.circSkillFiller.SetIsUsable(Singleton<PlayerModel>.instance.CheckEnoughMana(Singleton<ActiveSkillModel>.instance.GetCurrentManaCost(this.activeSkillID)));
			this.button.enabled = true;
			this.buttonCollider.enabled = true;
		}
	}

	// Update the mana cost when the level has been increased
	private void ActiveSkillLevelChangedHandler(ActiveSkillID skillID, int level)
	{
		// Runs for every skill's level change, not only this one's. The text it writes is always
		// this skill's cost.
		this.RefreshManaText();
	}

	private void RefreshManaText()
	{
		int skillLevel = Singleton<ActiveSkillModel>.instance.GetSkillLevel(activeSkillID);
		// The cost is cast to int, so a fractional cost such as 12.9 shows as 12.
		this.manaText.text = ((int)Singleton<ActiveSkillModel>.instance.GetManaCost(this.activeSkillID, skillLevel)).ToString() + string.Empty;
	}

	// Refresh mana cost text when SkillTree is upgraded
	private void BonusUpdatedHandler(BonusType bonusType, double amount)
	{
		// Any of the six mana bonus types refreshes the text, whichever skill this button
		// controls.
		if (bonusType == BonusType.BurstDamageSkillMana || bonusType == BonusType.CritBoostSkillMana || 
		    bonusType == BonusType.HandOfMidasSkillMana || bonusType == BonusType.HelperBoostSkillMana ||
		    bonusType == BonusType.ShadowCloneSkillMana || bonusType == BonusType.TapBoostSkillMana)
		{
			this.RefreshManaText();
		}
	}

	// When active skill is pressed
	private void ActiveSkillButtonPressed()
	{
		// Activate only when there's enough mana
		float manaCost = Singleton<ActiveSkillModel>.instance.GetCurrentManaCost(this.activeSkillID);
		// Mana is taken by UseMana only when the status is Ready, and always before ActivateSkill.
		// A false result from UseMana plays the unavailable sound instead.
		if (Singleton<ActiveSkillModel>.instance.GetSkillInfo(this.activeSkillID).status == SkillStatus.Ready)
		{
			if (Singleton<PlayerModel>.instance.UseMana(manaCost))
			{
				Singleton<AudioController>.instance.PlaySound(SoundEnum.ActiveSkillActivated, AudioGroupEnum.SoundEffects, 1f);
				Singleton<ActiveSkillModel>.instance.ActivateSkill(this.activeSkillID, false);
				// Starts the local Active phase from zero elapsed.
				this.ButtonOnActive();
			}
			else
			{
				Singleton<AudioController>.instance.PlaySound(SoundEnum.Unavailable, AudioGroupEnum.SoundEffects, 1f);
			}
		}
		else
		{
			Singleton<AudioController>.instance.PlaySound(SoundEnum.Unavailable, AudioGroupEnum.SoundEffects, 1f);
		}
	}

	private void ResetNoManaMSGShown()
	{
		this.manaMSGShown = false;
	}

	private void ButtonOnCooldown()
	{
		this.button.enabled = false;
		this.circSkillFiller.SetIsUsable(false);
		// Runs a full cooldown from zero elapsed. When it finishes, the circle calls
		// ButtonOnReady, which closes the cycle.
		this.circSkillFiller.OnCooldown(Singleton<ActiveSkillModel>.instance.GetSkillInfo(this.activeSkillID).cooldown, 0f, new Action(this.ButtonOnReady));
		this.buttonStatus = SkillStatus.OnCooldown;
		this.manaText.gameObject.SetActive(false);
	}

	private void ButtonOnActive()
	{
		this.button.enabled = false;
		this.circSkillFiller.SetIsUsable(true);
		this.circSkillFiller.OnActive(Singleton<ActiveSkillModel>.instance.GetSkillInfo(this.activeSkillID).GetDuration(false), 0f, new Action(this.ButtonOnCooldown));
		this.buttonStatus = SkillStatus.Active;
		this.manaText.gameObject.SetActive(false);
	}

	private void ButtonOnReady()
	{
		// Taps are re-enabled even when mana is short. Here the mana check sets only the circle's
		// look, not the button.
		this.button.enabled = true;
		this.circSkillFiller.gameObject.SetActive(true);
		this.circSkillFiller.SetIsUsable(Singleton<PlayerModel>.instance.CheckEnoughMana(Singleton<ActiveSkillModel>.instance.GetCurrentManaCost(this.activeSkillID)));
		this.buttonStatus = SkillStatus.Ready;
		this.manaText.gameObject.SetActive(true);
	}

	// Change the visual to notify player whether the skill is usable or not
	private void ManaChangedHandler(double manaVal)
	{
		if (this.buttonStatus == SkillStatus.Ready)
		{
			bool hasEnoughMana = Singleton<PlayerModel>.instance.CheckEnoughMana(Singleton<ActiveSkillModel>.instance.GetCurrentManaCost(this.activeSkillID));
			circSkillFiller.SetIsUsable(hasEnoughMana);
			// Unlike ButtonOnReady, this disables the button itself while mana is short.
			button.enabled = hasEnoughMana;
			manaText.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Forces the unusable look but keeps the cost visible. It leaves buttonStatus alone, so the
	/// next mana change while Ready restores the look.
	/// </summary>
	public void SetUnusable()
	{
		circSkillFiller.SetIsUsable(false);
		button.enabled = false;
		manaText.gameObject.SetActive(true);
	}

	// Hide/Show mana text once closed/opened scroll panel
	private void ClosedScrollListHandler(Tab tab)
	{
		// Stops any pending hide first, so a hide started by an earlier opening cannot fire after
		// the list closes. Stopping by name matches the coroutine because it is started by name.
		base.StopCoroutine("DelayHideManaCost");
		// The default Tab value is handled the same as Closed.
		if (tab == Tab.Closed || tab == default(Tab))
		{
			manaParent.SetActive(true);
		}
		else 
		{
			base.StartCoroutine("DelayHideManaCost");
		}
	}
	
	IEnumerator DelayHideManaCost()
	{
		// The cost stays visible for 0.3 s before it is hidden.
		yield return new WaitForSeconds(0.3f);
		manaParent.SetActive(false);
	}

	private void OnDestroy()
	{
		// Unsubscribes every handler added in Awake.
		Singleton<GameController>.instance.GameLoadedDelegate -= Init;
		Singleton<GameController>.instance.GameResumeDelegate -= Resume;
		Singleton<GameController>.instance.GameResetDelegate -= Init;
		Singleton<SkillTreeModel>.instance.SkillTreeSkillChangedDelegate -= SkillTreeChanged;
		Singleton<BonusModel>.instance.bonusUpdatedDelegate -= BonusUpdatedHandler;
		Singleton<MenuBar>.instance.ClosedScrollListDelegate -= ClosedScrollListHandler;
		this.button.OnRelease -= ActiveSkillButtonPressed;
		Singleton<ActiveSkillModel>.instance.skillStatusChangedDelegate -= ActiveSkillStatusChangedHandler;
		Singleton<ActiveSkillModel>.instance.skillLevelChangedDelegate -= ActiveSkillLevelChangedHandler;
		Singleton<PlayerModel>.instance.ManaChangedDelegate -= ManaChangedHandler;
	}
}
