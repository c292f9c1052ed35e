/// <summary>
/// The two audio groups: sound effects and music.
/// </summary>
public enum AudioGroupEnum
{
	SoundEffects,
	Music
}
