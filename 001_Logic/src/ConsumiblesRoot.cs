/*
 * Lazily creates and caches one GameObject named Consumibles carrying this component; destroying
 * it clears the cache, so the next Instance access builds a new one.
 */
using UnityEngine;

class ConsumiblesRoot : MonoBehaviour
{
    static GameObject instance = null;

    public static GameObject Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("Consumibles");
                instance.AddComponent<ConsumiblesRoot>();
            }

            return instance;
        }
    }

    void OnDestroy()
    {
        instance = null;
    }
}
