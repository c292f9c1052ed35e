/*
 * Animates a round skill gauge made of two semicircle halves and a blocker half. It either fills
 * the gauge during active use, with a countdown label, or empties it during cooldown. OnActive and
 * OnCooldown stop every coroutine on this component before starting new ones, so only one sweep
 * and one timer run at a time. The sweep turns the first half through up to 180 degrees, then
 * hides it and turns the blocker half through the rest, and finally calls the callback. Awake
 * caches each piece's child sprite so later calls can recolour them.
 */
using System;
using System.Collections;
using UnityEngine;

public class CircleSkillFiller : MonoBehaviour
{
    public GameObject skillSemiCircle1;
    public GameObject skillSemiCircle2;
    public GameObject blockerSemiCircle;

    public tk2dSprite backgroundColor1;
    public tk2dSprite backgroundColor2;
    public tk2dSprite mainIcon;
    public Color skillColor;
    public Color usingColor;

    public tk2dTextMesh timerText;

    tk2dSprite semiCircle1Sprite;
    tk2dSprite semiCircle2Sprite;
    tk2dSprite blockerSprite;

    /// <summary>
    /// Each of the three objects must have a child named "sprite". FillSkillCircle and SetIsUsable
    /// recolour these cached sprites.
    /// </summary>
    void Awake()
    {
        semiCircle1Sprite = skillSemiCircle1.transform.FindChild("sprite").GetComponent<tk2dSprite>();
        semiCircle2Sprite = skillSemiCircle2.transform.FindChild("sprite").GetComponent<tk2dSprite>();
        blockerSprite = blockerSemiCircle.transform.FindChild("sprite").GetComponent<tk2dSprite>();
    }

    /// <summary>
    /// percentage only sets the starting angles. The remaining sweep and the countdown still take
    /// the full duration.
    /// </summary>
    public void OnActive(float duration, float percentage = 0, Action callback = null)
    {
        StopAllCoroutines();
        StartCoroutine(FillSkillCircle(true, duration, percentage, callback));
        StartCoroutine(TimerReduction(duration));
        timerText.gameObject.SetActive(true);
    }

    public void OnCooldown(float duration, float percentage = 0, Action callback = null)
    {
        StopAllCoroutines();
        StartCoroutine(FillSkillCircle(false, duration, percentage, callback));
        timerText.gameObject.SetActive(false);
    }

    /// <summary>
    /// In fill mode the backgrounds and blocker take skillColor and the rotating halves take
    /// usingColor. In cooldown the backgrounds and blocker are white, the halves take skillColor
    /// and the icon is greyed. Whichever pieces carry skillColor are scaled by 1.0099.
    /// </summary>
    IEnumerator FillSkillCircle(bool isFill, float duration, float percentage = 0, Action callback = null)
    {
        var cooldownColor = isFill ? usingColor : Color.white;

        mainIcon.color = isFill ? Color.white : Color.grey;
        backgroundColor1.color = isFill ? skillColor : cooldownColor;
        backgroundColor2.color = isFill ? skillColor : cooldownColor;

        blockerSemiCircle.SetActive(false);
        blockerSemiCircle.transform.rotation = Quaternion.identity;

        blockerSprite.color = isFill ? skillColor : cooldownColor;
        blockerSemiCircle.transform.localScale = isFill ? Vector3.one * 1.0099f : Vector3.one;

        skillSemiCircle1.SetActive(true);
        skillSemiCircle1.transform.rotation = Quaternion.identity;
        semiCircle1Sprite.color = isFill ? cooldownColor : skillColor;
        skillSemiCircle1.transform.localScale = isFill ? Vector3.one : Vector3.one * 1.0099f;

        skillSemiCircle2.SetActive(true);
        semiCircle2Sprite.color = isFill ? cooldownColor : skillColor;
        skillSemiCircle2.transform.localScale = isFill ? Vector3.one : Vector3.one * 1.0099f;

        // Example: percentage 0.3 gives 108 degrees, under half, so the first half starts at 108
        // and the blocker at 0. Percentage 0.75 gives 270, so the first half is pinned at 180 and
        // skipped, and the blocker starts at 90.
        var overrideRotate = 360 * percentage;
        var isOver50 = overrideRotate > 180;
        overrideRotate = isOver50 ? 180 : overrideRotate;
        var overrideRotate2 = isOver50 ? 360 * percentage - 180 : 0;

        if (overrideRotate > 0)
        {
            skillSemiCircle1.transform.rotation = Quaternion.Euler(-Vector3.forward * overrideRotate);
        }

        // The first half only rotates when under halfway, and then each half takes half of
        // duration; past halfway the second half takes all of it.
        if (!isOver50)
        {
            GHTool.Rotate(skillSemiCircle1, skillSemiCircle1.transform.rotation.eulerAngles, Vector3.forward * 180, duration / 2);
            yield return new WaitForSeconds(duration / 2);
        }

        // Once the first half's sweep is done it is hidden, and the blocker half covers the
        // remaining 180 degrees.
        skillSemiCircle1.SetActive(false);
        blockerSemiCircle.SetActive(true);

        if (overrideRotate2 > 0)
        {
            blockerSemiCircle.transform.rotation = Quaternion.Euler(-Vector3.forward * overrideRotate2);
        }
        GHTool.Rotate(blockerSemiCircle, blockerSemiCircle.transform.rotation.eulerAngles, Vector3.forward * 180, isOver50 ? duration : duration / 2);

        yield return new WaitForSeconds(isOver50 ? duration : duration / 2);

        // Cooldown greyed the icon at the start, so the icon turns white again only when the sweep
        // ends.
        if(!isFill)
        {
            mainIcon.color = Color.white;
        }

        if (callback != null)
            callback();

        yield break;
    }

    /// <summary>
    /// Subtracts frame time each frame and shows minutes:seconds. For example, 75.4 seconds left
    /// shows 01:15. The label hides once the time runs out.
    /// </summary>
    IEnumerator TimerReduction(float duration)
    {
        timerText.gameObject.SetActive(true);
        TimeSpan t = TimeSpan.FromSeconds(duration);
        while (duration > 0)
        {
            duration -= Time.deltaTime;
            t = TimeSpan.FromSeconds(duration);
            timerText.text = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
            yield return null;
        }

        timerText.gameObject.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Overwrites every tinted piece with plain white or grey, dropping the skill colours until the
    /// next OnActive or OnCooldown. It does not stop a running sweep.
    /// </summary>
    public void SetIsUsable(bool isAble)
    {
        var color = isAble ? Color.white : Color.grey;
        mainIcon.color = color;
        backgroundColor1.color = color;
        backgroundColor2.color = color;
        semiCircle1Sprite.color = color;
        semiCircle2Sprite.color = color;
        blockerSprite.color = color;
    }
}
