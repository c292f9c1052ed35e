/// <summary>
/// The bitmap fonts of the floating texts.
/// </summary>
public enum GHtk2dFont
{
	TitanOrange
}
