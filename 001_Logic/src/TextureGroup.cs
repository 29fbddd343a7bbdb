/*
 * A ScriptableObject asset that holds only an array of Texture2D references.
 */
using UnityEngine;

class TextureGroup : ScriptableObject
{
    public Texture2D[] Textures;
}
