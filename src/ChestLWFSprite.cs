/*
 * Ties the generic LWF sprite to the chest animation set, adding nothing.
 */
using UnityEngine;

public class ChestLWFSprite : LWFSprite<ChestAnimations>
{
}
