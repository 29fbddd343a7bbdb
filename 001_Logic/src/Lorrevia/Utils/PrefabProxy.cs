// Makers' framework: instantiating big prefabs from a coroutine.
using System.Collections;
using UnityEngine;

namespace Lorrevia.Utils {
    /// <summary>
    /// Instantiates prefabs from coroutines so the work is spread over frames.
    /// </summary>
    public static class PrefabProxy {
        /// <summary>
        /// Waits a frame, instantiates the prefab and puts the instance in result.
        /// </summary>
        public static IEnumerator InstantiateCoroutine( GameObject prefab, Future<GameObject> result ) {
            yield return null;
            result.Value = (GameObject)Object.Instantiate( prefab );
        }
    }
}
