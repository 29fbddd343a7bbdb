/*
 * Gives this sprite its own UIAtlas with the same sprites and pixel size but the assigned
 * material, so the material change affects only this button.
 */
using UnityEngine;

class MilkButtonShader : MonoBehaviour
{

    public Material material;

    // Use this for initialization
    void Awake()
    {
        var originalAtlas = GetComponent<UISprite>();
        var originalAtlasAtlas = originalAtlas.atlas;

        var newAtlas = gameObject.AddComponent<UIAtlas>();
        newAtlas.spriteList = originalAtlasAtlas.spriteList;
        newAtlas.pixelSize = originalAtlasAtlas.pixelSize;
        newAtlas.spriteMaterial = material;

        originalAtlas.atlas = newAtlas;
    }
}
