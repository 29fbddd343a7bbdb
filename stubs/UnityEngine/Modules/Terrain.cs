// Engine stand-in: terrains keep their data and trees; a terrain has no painted layers.
namespace UnityEngine
{
    /// <summary>A tree placed on a terrain; position is 0..1 of the terrain's size.</summary>
    public struct TreeInstance
    {
        public Vector3 position;
        public float widthScale;
        public float heightScale;
        public float rotation;
        public Color32 color;
        public int prototypeIndex;
    }

    /// <summary>A terrain's heights, paint and trees.</summary>
    public class TerrainData : Object
    {
        private TreeInstance[] trees = new TreeInstance[0];

        public Vector3 size { get; set; }
        public int alphamapWidth { get; set; } = 512;
        public int alphamapHeight { get; set; } = 512;

        public TreeInstance[] treeInstances
        {
            get { return (TreeInstance[])trees.Clone(); }
            set { trees = value == null ? new TreeInstance[0] : (TreeInstance[])value.Clone(); }
        }

        /// <summary>Layer weights of a block of cells as [y, x, layer]; the stand-in's terrains have no layers.</summary>
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            return new float[height, width, 0];
        }
    }

    /// <summary>A terrain in the scene.</summary>
    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        /// <summary>The first terrain of the loaded scenes.</summary>
        public static Terrain activeTerrain
        {
            get
            {
                Terrain[] terrains = FindObjectsOfType<Terrain>();
                return terrains.Length > 0 ? terrains[0] : null;
            }
        }

        /// <summary>Pushes changed data to the renderer; nothing to do.</summary>
        public void Flush()
        {
        }
    }

    /// <summary>A terrain's collision shape.</summary>
    public class TerrainCollider : Collider
    {
    }
}
