using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// The game's texts in the current language, read from Resources/Localization/&lt;Language&gt;.csv
/// (columns Key, Text); English stands in for a language without its own file.
/// </summary>
public class LocalizationModel : Singleton<LocalizationModel>, ISavable<ISavableGlobal>, ISavableGlobal
{
	public System.Action<Language> LanguageChangedDelegate;

	public static Language currentLanguage { get; private set; }

	private static Dictionary<string, string> strings;
	private static readonly Dictionary<string, TMP_FontAsset> fonts = new Dictionary<string, TMP_FontAsset>();

	/// <summary>
	/// The text for the key; an unknown key comes back as the key itself.
	/// </summary>
	public static string GetLocalizedString(string key)
	{
		if (key == null) return string.Empty;
		if (strings == null) strings = LoadStrings(currentLanguage);
		string text;
		return strings.TryGetValue(key, out text) ? text : key;
	}

	private static Dictionary<string, string> LoadStrings(Language language)
	{
		Dictionary<string, string> table = new Dictionary<string, string>();
		TextAsset asset = Resources.Load<TextAsset>("Localization/" + language);
		if (asset == null && language != Language.English) asset = Resources.Load<TextAsset>("Localization/" + Language.English);
		if (asset == null)
		{
			GHDebug.LogError("No localization file for " + language);
			return table;
		}
		InfoDoc doc = new InfoDoc(asset.text);
		for (int i = 0; i < doc.GetRowCount(); i++)
		{
			string key = doc.GetCellString(i, "Key");
			if (key.Length > 0) table[key] = doc.GetCellString(i, "Text");
		}
		return table;
	}

	public void SetLanguage(Language language)
	{
		currentLanguage = language;
		strings = LoadStrings(language);
		if (LanguageChangedDelegate != null) LanguageChangedDelegate(language);
	}

	public void SetFont(TextMeshPro text)
	{
		SetFont(text, currentLanguage);
	}

	/// <summary>
	/// Gives the text the font that has the language's letters.
	/// </summary>
	public void SetFont(TextMeshPro text, Language language)
	{
		if (text == null) return;
		string fontName = "TitanOne";
		if (language == Language.Japanese || language == Language.Korean || language == Language.Chinese) fontName = "NotoSansCJK";
		else if (language == Language.Russian) fontName = "NotoSans";
		TMP_FontAsset font;
		if (!fonts.TryGetValue(fontName, out font) || font == null)
		{
			font = Resources.Load<TMP_FontAsset>("Fonts/" + fontName);
			fonts[fontName] = font;
		}
		text.font = font;
	}

	public void SaveToSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		saveDict.Add("language", (int)currentLanguage);
	}

	public void LoadFromSaveDict(SaveDict<ISavableGlobal> saveDict)
	{
		Language language = (Language)saveDict.GetValueOrDefault("language", (int)Language.English);
		if (language != currentLanguage || strings == null) SetLanguage(language);
	}
}
