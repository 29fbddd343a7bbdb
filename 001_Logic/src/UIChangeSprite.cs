using UnityEngine;

/// <summary>
/// Changes a sprite to the given name in the Awake.
/// </summary>
[RequireComponent(typeof (UISprite))]
public class UIChangeSprite : MonoBehaviour
{
    public string SpriteName = "SpriteName";

    /// <summary>
    /// The value used in Random.value to check if the skin should change.
    /// </summary>
    [Range(0f, 1f)]
    public float RandomChance = 0.5f;

    private void Awake()
    {
        // Swaps when Random.value is at or below RandomChance, so 1 always swaps and 0.5 about
        // half the time.
        if (Random.value > RandomChance)
        {
            return;
        }

        UISprite sprite = GetComponent<UISprite>();
        sprite.spriteName = SpriteName;
    }
}
