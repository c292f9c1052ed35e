/// <summary>
/// Binds the generic LWF sprite to the fairy's animation set.
/// </summary>
public class FairyLWFSprite : LWFSprite<FairyAnimations>
{
}
