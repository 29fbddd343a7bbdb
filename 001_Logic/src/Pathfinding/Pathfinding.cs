using System.Collections.Generic;
using UnityEngine;

/** Called for each graph after they have been scanned. Use for post processing. */
public delegate void OnScanDelegate (AstarPath script);

/// <summary>
/// Callback run with a single graph.
/// </summary>
public delegate void OnGraphDelegate (Pathfinding.NavGraph graph);

/// <summary>
/// Callback run with a path once it is done.
/// </summary>
public delegate void OnPathDelegate (Pathfinding.Path p);

/// <summary>
/// Reports scan progress while graphs are scanned.
/// </summary>
public delegate void OnScanStatus (Pathfinding.Progress progress);

namespace Pathfinding {
	/** Defines an interface for graph updates that can be executed in async threads.
	 *
	 * @see AstarPath.UpdateGraphsNoBlock
	 */
	public interface IUpdatableGraph {
		/// <summary>
		/// Runs on the Unity thread before UpdateArea, so setup that needs Unity calls happens
		/// there.
		/// </summary>
		void UpdateAreaInit (GraphUpdateObject o);

		/** Update an area in the nodes of the graph. XZ is the primary plane. */
		void UpdateArea (GraphUpdateObject o);

		/** Returns if the graph can be updated in another thread.
		 * Some graphs use Unity methods to update the graph, those need to be updated
		 * in the Unity thread and they can use the UpdateAreaInit function which can
		 * do initialization in the Unity thread which can be used by the UpdateArea function
		 * which runs in an async thread.
		 */
		GraphUpdateThreading CanUpdateAsync (GraphUpdateObject o);
	}

	/** Enables Linecast to work on the graph. */
	public interface IRaycastableGraph {
		/// <summary>
		/// Returns true when the segment hits an obstacle.
		/// </summary>
		bool Linecast(Vector3 start, Vector3 end);
		bool Linecast(Vector3 start, Vector3 end, GraphNode hint);
		/// <summary>
		/// The hit details come back through the out parameter.
		/// </summary>
		bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit);
		/// <summary>
		/// trace gathers the nodes the line passes through.
		/// </summary>
		bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace);
	}

	/// <summary>
	/// Navmesh graphs list their nodes through a callback that can stop the walk early.
	/// </summary>
	public interface INavmesh {
		void GetNodes (GraphNodeDelegateCancelable del);
	}

	/** Number of neighbours for a single grid node */
	public enum NumNeighbours {
		/// <summary>
		/// The grid connection count; Six suits hex grids.
		/// </summary>
		Four,
		Eight,
		Six
	}

	/** Direction along which rays will be cast when snapping to the graph */
	public enum RayDirection {
		Up, /**< Cast ray upwards to snap */
		Down, /**< Cast ray downwards to snap */
		Both, /**< Cast rays both downwards and upwards to snap */
	}

	/** Used for heuristic optimization. */
	public enum HeuristicOptimizationMode {
		None,
		Random,
		RandomSpreadOut,
		Custom,
	}
}
