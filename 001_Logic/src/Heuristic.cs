/** Determines how the heuristic is calculated */
public enum Heuristic {
	/// <summary>
	/// Picks the distance estimate used to order the search; None makes it zero.
	/// </summary>
	Manhattan,
	DiagonalManhattan,
	Euclidean,
	None,
}
