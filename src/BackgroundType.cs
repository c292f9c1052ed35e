/// <summary>
/// Six background themes, from Forest to Castle.
/// </summary>
public enum BackgroundType
{
	Forest,
	Desert,
	Snow,
	Cave,
	Volcano,
	Castle
}
