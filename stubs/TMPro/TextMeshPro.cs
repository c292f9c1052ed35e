// Stand-in for TextMesh Pro (TMPro): TextMeshPro texts and font assets (state only; nothing is drawn).
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : Object { }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : MonoBehaviour
    {
        string content = "";
        TMP_FontAsset fontAsset;
        public Color color = Color.white;

        public string text { get { return content; } set { content = value ?? ""; } }
        public TMP_FontAsset font { get { return fontAsset; } set { fontAsset = value; } }

        public void SetText(string sourceText) { text = sourceText; }
    }
}
