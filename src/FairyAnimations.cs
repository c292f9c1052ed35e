/// <summary>
/// Fairy animation names, with big variants of the flight and exit animations.
/// </summary>
public enum FairyAnimations
{
	FlyForward,
	LeftFlyForward,
	RightFlyForward,
	FlyDown,
	FlyDownRight,
	Exit,
	FlyForward_Big,
	FAT_LeftFlyForward,
	FAT_FlyForward_Right,
	FAT_FlyDown,
	FAT_FlyDown_Right,
	Exit_Big
}
