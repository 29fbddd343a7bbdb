namespace Pathfinding.Voxels {
	/** A caputerd sub-part of a heightfield as a mesh */
	public struct VoxelMesh {
		/** Vertices of the mesh */
		public Int3[] verts;
		/** Triangles of the mesh. Indices in clockwise order */
		public int[] tris;
	}
}
