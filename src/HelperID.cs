/// <summary>
/// Helpers, with None ignored by AddHelperWeapon; saved under their names, so renaming a member
/// loses saved data.
/// </summary>
public enum HelperID
{
	None,
	Helper1,
	Helper2,
	Helper3,
	Helper4,
	Helper5,
	Helper6
}
