using UnityEngine;

namespace Pathfinding.Util {
    /// <summary>Lets objects know when they are added to the object pool</summary>
    public interface IAstarPooledObject {
        /// <summary>Called when the object is put into the pool</summary>
        void OnEnterPool();
    }
}
