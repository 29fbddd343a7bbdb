/*
 * Picks the background texture for a loading screen. If persistent game data names a next level, a
 * random texture is taken from the TextureGroup at "Loading/" plus that level's id. If there is no
 * next level or no such group, a random texture from a random group under "Loading/" is used.
 */
using Logic.Mode;

using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;

using UnityEngine;

[RequireComponent(typeof(UITexture))]
internal class LoadScreen : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        var uiTexture = GetComponent<UITexture>();
        Texture2D texture2D = null;

        WhiteNoisePersistentGameData data;
        if (GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out data) && data.NextLevel != null)
        {
            var textureGroup = Resources.Load<TextureGroup>("Loading/" + data.NextLevel.Id);
            if (textureGroup != null)
            {
                texture2D = GameMath.Random.PickOne(textureGroup.Textures);
            }
        }

        //Fallback
        if (texture2D == null)
        {

            var groups = Resources.LoadAll<TextureGroup>("Loading/");

            texture2D = GameMath.PickOne(GameMath.PickOne(groups).Textures);
        }
        uiTexture.mainTexture = texture2D;
    }
}
