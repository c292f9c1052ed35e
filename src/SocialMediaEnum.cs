/// <summary>
/// Social networks; FACEBOOK is first and so the default value.
/// </summary>
public enum SocialMediaEnum
{
	FACEBOOK,
	TWITTER
}
