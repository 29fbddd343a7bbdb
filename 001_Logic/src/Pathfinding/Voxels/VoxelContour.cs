namespace Pathfinding.Voxels {
	/// <summary>
	/// verts holds nverts vertices, several ints each, so its length is a multiple of nverts.
	/// </summary>
	public struct VoxelContour {
		/** Number of vertices in the #verts array (not the number of ints) */
		public int nverts;
		/** Vertices in the contour */
		public int[] verts;
		/** Vertices in the contour (raw, before removing edge vertices etc.) */
		public int[] rverts;
		/** Region which the contour belongs to */
		public int reg;
		/** Grid area which the contour represents */
		public int area;
	}
}
