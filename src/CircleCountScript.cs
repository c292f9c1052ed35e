/*
 * Keeps an integer counter shown in a text label. Each change goes through UpdateText, which
 * clamps the stored count to 0-99 before showing it.
 */
using UnityEngine;

public class CircleCountScript : MonoBehaviour
{
    public TMPro.TextMeshPro numberText;
    int currentCount = 0;

    public int CurrentCount { get { return currentCount; } }

    void Start()
    {
    }

    public void ClearCount()
    {
        currentCount = 0;
        UpdateText();
    }

    public void Increase(int count = 1)
    {
        currentCount += count;
        UpdateText();
    }

    public void Decrease(int count = 1)
    {
        currentCount -= count;
        UpdateText();
    }

    public void Set(int num)
    {
        currentCount = num;
        UpdateText();
    }

    public void ShowExclamation()
    {
        // UpdateText runs first, so the "!" replaces the count text instead of being overwritten.
        UpdateText();
        numberText.SetText("!");
    }

    public void UpdateText()
    {
        // The clamp writes back to the field. For example, Increase(5) at 97 stores 99, so a later
        // Decrease(1) gives 98, not 101.
        if (currentCount < 0)
            currentCount = 0;
        else if (currentCount > 99)
            currentCount = 99;

        numberText.text = "" + currentCount;
    }
}
