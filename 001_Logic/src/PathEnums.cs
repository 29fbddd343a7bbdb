using UnityEngine;

/** State for a path. Calculated or not */
public enum PathCompleteState {
	/// <summary>
	/// Partial means a path was found, but it does not reach the target.
	/// </summary>
	NotCalculated,
	Error,
	Complete,
	Partial
}

/** State in the pathfinding pipeline */
public enum PathState {
	/** Created. The path can be in this state for quite some time before it is taken for calculation */
	Created = 0,
	/** Waiting in the pathfinder's queue. */
	PathQueue = 1,
	/** The path is being calculated */
	Processing = 2,
	/// <summary>
	/// Finished and waiting for its callback to run.
	/// </summary>
	ReturnQueue = 3,
	/// <summary>
	/// The callback has run and the path is done.
	/// </summary>
	Returned = 4,
}

/// <summary>How much to log when paths are calculated</summary>
public enum PathLog {
	/** No logging. */
	None,
	/// <summary>
	/// Normal and Heavy give more detail in that order.
	/// </summary>
	Normal,
	Heavy,
	/** Logs in the in-game debugger. */
	InGame,
	/** Only logs if there is an error */
	OnlyErrors,
}
