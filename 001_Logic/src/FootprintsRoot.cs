/*
 * Lazily creates and caches one GameObject named Footprints carrying this component; destroying it
 * clears the cache, so the next Instance access builds a new one.
 */
using UnityEngine;

class FootprintsRoot : MonoBehaviour
{
    static GameObject instance = null;

    public static GameObject Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("Footprints");
                instance.AddComponent<FootprintsRoot>();
            }

            return instance;
        }
    }

    void OnDestroy()
    {
        instance = null;
    }
}
