/*
 * Switches a tk2d sprite's material to a circle-crop shader and passes the sprite's UV rectangle
 * to it as a centre and half-size. Start loads the shader, so CropSprite must run after Start.
 */
using UnityEngine;

/// <summary>
/// This script use shader to crop a sprite to circle
/// </summary>
public class CircleCropScript : MonoBehaviour
{
    protected tk2dSprite icon;
    protected Material mat;
    protected Shader circleShader;
    // Use this for initialization
    protected virtual void Start()
    {
        circleShader = (Resources.Load("Shader/CircleCropShader") as Shader);
    }

    public void CropSprite()
    {
        icon = this.GetComponent<tk2dSprite>();
        mat = icon.GetComponent<Renderer>().material;
        mat.shader = circleShader;

        Vector2 minUV = icon.GetCurrentSpriteDef().uvs[0];
        Vector2 maxUV = icon.GetCurrentSpriteDef().uvs[3];

        // uvs[0] and uvs[3] act as opposite corners. For example, x UVs of 0.2 and 0.4 give
        // _CenterX 0.3 and _SizeX 0.1.
        float xWidthUV = maxUV.x - minUV.x;
        float yWidthUV = maxUV.y - minUV.y;

        mat.SetFloat("_CenterX", ((minUV.x + maxUV.x) / 2f));
        mat.SetFloat("_CenterY", ((minUV.y + maxUV.y) / 2f));
        mat.SetFloat("_SizeX", (xWidthUV / 2f));
        mat.SetFloat("_SizeY", (yWidthUV / 2f));
    }
}
