using UnityEngine;

/// <summary>
/// Where one part of the player's look sits in its atlas: name, bottom-left position and size in pixels.
/// </summary>
public class PlayerLayout
{
	public string name;
	public Vector2 position;
	public Vector2 size;
	public bool rotated;

	public PlayerLayout(string name, Vector2 position, Vector2 size, bool rotated)
	{
		this.name = name;
		this.position = position;
		this.size = size;
		this.rotated = rotated;
	}
}
