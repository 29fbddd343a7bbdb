// A* Pathfinding Project replacement: the pathfinder object, its graph data, the seeker and the funnel modifier.
using Pathfinding;
using UnityEngine;

/// <summary>
/// The pathfinder of the scene: the last one awake is active and holds the graph paths are searched
/// on.
/// </summary>
public class AstarPath : MonoBehaviour
{
    /// <summary>The active pathfinder, or null.</summary>
    public static AstarPath active;

    static readonly AstarData mFallback = new AstarData();

    public AstarData astarData = new AstarData();

    /// <summary>The graph searches use: the active pathfinder's, or open ground held here when none is active.</summary>
    internal static RecastGraph Graph
    {
        get { return active != null ? active.astarData.recastGraph : mFallback.recastGraph; }
    }

    protected void Awake() { active = this; }

    protected void OnDestroy()
    {
        if (active == this) active = null;
    }
}

/// <summary>
/// Starts paths for its object: each is searched on the active graph at once, the funnel modifier
/// on the object (if any) is applied, then the path's callback, the call's callback and
/// pathCallback run in that order.
/// </summary>
public class Seeker : MonoBehaviour
{
    /// <summary>Runs for every path this seeker completes.</summary>
    public OnPathDelegate pathCallback;

    public Path StartPath(Path p, OnPathDelegate callback = null)
    {
        p.Calculate(AstarPath.Graph);
        if (!p.error)
        {
            FunnelModifier funnel = GetComponent<FunnelModifier>();
            if (funnel != null && funnel.enabled) funnel.Apply(p);
        }
        if (p.callback != null) p.callback(p);
        if (callback != null) callback(p);
        if (pathCallback != null) pathCallback(p);
        return p;
    }
}

namespace Pathfinding
{
    /// <summary>
    /// The graph data of a pathfinder: its navigation graph and the cached scan it may start from.
    /// </summary>
    public class AstarData
    {
        public RecastGraph recastGraph = new RecastGraph();

        /// <summary>Load the graph from file_cachedStartup when the pathfinder starts.</summary>
        public bool cacheStartup;

        public TextAsset file_cachedStartup;

        /// <summary>
        /// Loads the cached scan. The cache holds navmesh baked from scene geometry, which the
        /// replacement has none of, so the graph stays open ground.
        /// </summary>
        public void LoadFromCache() { }
    }

    /// <summary>
    /// Pulls a path taut through the graph's free space. Open ground has no obstacles, so the taut
    /// path is the straight line from its start to its end.
    /// </summary>
    public class FunnelModifier : MonoBehaviour, IPathModifier
    {
        public int Order
        {
            get { return 10; }
        }

        public void PreProcess(Path p) { }

        public void Apply(Path p)
        {
            if (p.vectorPath.Count > 2) p.vectorPath.RemoveRange(1, p.vectorPath.Count - 2);
        }
    }
}
