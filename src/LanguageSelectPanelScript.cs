using UnityEngine;

/// <summary>
/// The language list; the current language's button is highlighted.
/// </summary>
public class LanguageSelectPanelScript : PanelScript
{
	public tk2dSprite[] selectedMarks;

	public void UpdateSelectedLanguageUI()
	{
		for (int i = 0; i < selectedMarks.Length; i++)
		{
			selectedMarks[i].gameObject.SetActive(i == (int)LocalizationModel.currentLanguage);
		}
	}
}
