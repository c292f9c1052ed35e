/// <summary>
/// Kinds of stage; Main is the only one and so also the default.
/// </summary>
public enum StageType
{
	Main
}
