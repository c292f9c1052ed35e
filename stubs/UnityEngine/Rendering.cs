// Stand-in for the Unity engine (UnityEngine): renderers, materials, shaders, cameras, canvases and 3D text (plain state holders; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material shared;
        [NonSerialized] bool ownMaterial;

        // Like Unity: the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    shared = shared == null ? new Material((Shader)null) : new Material(shared);
                    ownMaterial = true;
                }
                return shared;
            }
            set { shared = value; ownMaterial = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object { }

    public class Material : Object
    {
        Shader shaderRef;
        Dictionary<string, float> floats = new Dictionary<string, float>();
        public Color color = Color.white;

        public Material(Shader shader) { shaderRef = shader; }

        public Material(Material source)
        {
            shaderRef = source.shaderRef;
            floats = new Dictionary<string, float>(source.floats);
            color = source.color;
            name = source.name;
        }

        public Shader shader { get { return shaderRef; } set { shaderRef = value; } }
        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { return floats.TryGetValue(property, out float v) ? v : 0f; }
    }

    /// <summary>
    /// Unity works out aspect from the screen or target size unless it is assigned; here it is a
    /// plain field that stays 0.5625 until set.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 0.5625f;
    }

    public class Canvas : Behaviour
    {
        Camera cam;
        public Camera worldCamera { get { return cam; } set { cam = value; } }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text = "";
        public int fontSize;
    }
}
