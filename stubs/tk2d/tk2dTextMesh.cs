// Stand-in for 2D Toolkit (tk2d): the text mesh (keeps its text; nothing is drawn).
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
}
