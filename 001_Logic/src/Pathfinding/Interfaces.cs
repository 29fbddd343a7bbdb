public delegate void NodeDelegate(Pathfinding.GraphNode node);

namespace Pathfinding {
    using UnityEngine;
    using Pathfinding.Util;

    /// <summary>
    /// Return false to stop the walk over the nodes.
    /// </summary>
    public delegate bool GraphNodeDelegateCancelable(GraphNode node);
    public delegate void GraphNodeDelegate(GraphNode node);

    /// <summary>
    /// Path Modifier interface.
    /// </summary>
    public interface IPathModifier {
        /// <summary>
        /// Order in which the Apply function is called.
        /// </summary>
        int Order { get; }

        /// <summary>
        /// Called on all scripts in the same GameObject sorted by the IPathModifier.Order property.
        ///
        /// \param p The path for context. You may modify this path.
        /// </summary>
        void Apply(Path p);

        /// <summary>
        /// Called on all modifiers before pathfinding starts.
        /// </summary>
        void PreProcess(Path p);
    }

    /// <summary>
    /// Shape used when testing collisions.
    /// </summary>
    public enum ColliderType {
        Sphere,
        Capsule,
        Ray,
    }
}
