/// <summary>
/// Languages; English comes first, so it is the default value.
/// </summary>
public enum Language
{
	English,
	French,
	German,
	Spanish,
	Portuguese,
	Russian,
	Japanese,
	Korean,
	Chinese
}
