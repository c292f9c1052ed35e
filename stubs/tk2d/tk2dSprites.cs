// Stand-in for 2D Toolkit (tk2d): sprites, sliced sprites, sprite collections and sprite definitions (state only; nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
    public string name;
    public Vector2[] uvs = { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
}

// A collection hands out sprite ids by name; a blank collection learns names as sprites ask for them.
public class tk2dSpriteCollectionData : UnityEngine.Object
{
    internal static readonly tk2dSpriteCollectionData shared = new tk2dSpriteCollectionData { name = "Default" };
    readonly List<tk2dSpriteDefinition> definitions = new List<tk2dSpriteDefinition>();

    public int GetSpriteIdByName(string spriteName)
    {
        int id = definitions.FindIndex(d => d.name == spriteName);
        if (id >= 0)
            return id;
        definitions.Add(new tk2dSpriteDefinition { name = spriteName });
        return definitions.Count - 1;
    }

    internal tk2dSpriteDefinition Definition(int id)
    {
        while (definitions.Count <= id)
            definitions.Add(new tk2dSpriteDefinition { name = "sprite" + definitions.Count });
        return definitions[Math.Max(id, 0)];
    }
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
    tk2dSpriteCollectionData collection;
    int id;
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;

    public tk2dSpriteCollectionData Collection { get { return collection ?? tk2dSpriteCollectionData.shared; } set { collection = value; } }
    public int spriteId { get { return id; } set { id = value; } }
    public tk2dSpriteDefinition CurrentSprite { get { return Collection.Definition(id); } }

    // The current sprite's name (set it to show another sprite of the collection).
    public string spriteName { get { return CurrentSprite.name; } set { SetSprite(value); } }

    public tk2dSpriteDefinition GetCurrentSpriteDef() { return CurrentSprite; }
    public void SetSprite(int newSpriteId) { id = newSpriteId; }
    public bool SetSprite(string name) { id = Collection.GetSpriteIdByName(name); return true; }

    public bool SetSprite(tk2dSpriteCollectionData newCollection, string name)
    {
        collection = newCollection;
        return SetSprite(name);
    }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSlicedSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(50f, 50f);
}
