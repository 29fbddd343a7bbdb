using UnityEngine;

namespace Pathfinding.RVO {
    /// <summary>Internal struct for VO lines</summary>
    public struct Line {
        /// <summary>
        /// One point on the line.
        /// </summary>
        public Vector2 point;

        /// <summary>Direction vector for the line.</summary>
        public Vector2 dir;
    }
}
