/// <summary>
/// Positions, with None first as the default value.
/// </summary>
public enum PlatformPosition
{
	None,
	BottomLeft,
	TopLeft,
	BottomRight,
	MiddleBottomRight,
	MiddleTopRight,
	TopRight
}
