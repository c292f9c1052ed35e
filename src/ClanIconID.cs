/// <summary>
/// Twelve clan icons, with None as the zero value.
/// </summary>
public enum ClanIconID
{
	None,
	ClanIcon1,
	ClanIcon2,
	ClanIcon3,
	ClanIcon4,
	ClanIcon5,
	ClanIcon6,
	ClanIcon7,
	ClanIcon8,
	ClanIcon9,
	ClanIcon10,
	ClanIcon11,
	ClanIcon12
}
