// A* Pathfinding Project replacement: the open-ground graph, its nodes and nearest-node queries.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// An integer position in thousandths of a world unit.
    /// </summary>
    public struct Int3
    {
        public const int Precision = 1000;

        public int x;
        public int y;
        public int z;

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Int3(Vector3 position)
        {
            x = (int)Math.Round(position.x * Precision);
            y = (int)Math.Round(position.y * Precision);
            z = (int)Math.Round(position.z * Precision);
        }

        public static explicit operator Vector3(Int3 o)
        {
            return new Vector3(o.x / (float)Precision, o.y / (float)Precision, o.z / (float)Precision);
        }

        public static Int3 operator -(Int3 a, Int3 b) { return new Int3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    /// <summary>
    /// A point of a graph that paths go through.
    /// </summary>
    public class GraphNode
    {
        public Int3 position;

        public GraphNode(Int3 position) { this.position = position; }
    }

    /// <summary>
    /// What a nearest-node query found: the node (null when none) and the closest point on it.
    /// </summary>
    public struct NNInfo
    {
        public GraphNode node;
        public Vector3 clampedPosition;
        public Vector3 constClampedPosition;

        public NNInfo(GraphNode node, Vector3 clampedPosition)
        {
            this.node = node;
            this.clampedPosition = clampedPosition;
            constClampedPosition = clampedPosition;
        }
    }

    /// <summary>
    /// Filters the nodes a nearest-node query may return. Open ground has one area, no tags and every
    /// node walkable, so the base filter accepts every node; subclasses add their own tests.
    /// </summary>
    public class NNConstraint
    {
        public int graphMask = -1;
        public bool constrainArea;
        public bool constrainWalkability = true;
        public bool constrainTags = true;
        public bool constrainDistance = true;

        /// <summary>A new constraint with the default settings.</summary>
        public static NNConstraint Default
        {
            get { return new NNConstraint(); }
        }

        /// <summary>True when the node may be returned.</summary>
        public virtual bool Suitable(GraphNode node) { return true; }
    }

    /// <summary>Details of a line cast against a graph.</summary>
    public struct GraphHitInfo
    {
    }

    /// <summary>Progress of a graph scan.</summary>
    public struct Progress
    {
    }

    /// <summary>An area of a graph to update.</summary>
    public class GraphUpdateObject
    {
    }

    /// <summary>
    /// Base of the graphs.
    /// </summary>
    public abstract class NavGraph
    {
        /// <summary>The nearest node the constraint accepts, searched however far the graph allows.</summary>
        public abstract NNInfo GetNearestForce(Vector3 position, NNConstraint constraint);
    }

    /// <summary>
    /// The navigation graph the replacement holds. With no scene geometry it is open ground: a grid
    /// of cellSize squares, all walkable, at the height of the positions asked about. Paths are
    /// searched on it with A* over the eight neighbours of each cell.
    /// </summary>
    public class RecastGraph : NavGraph, IRaycastableGraph
    {
        /// <summary>Side of a grid cell in world units.</summary>
        public float cellSize = 1f;

        /// <summary>Nearest-node queries look at most this many cells away.</summary>
        public int maxNearestCells = 64;

        /// <summary>A search gives up (the path fails) after expanding this many cells.</summary>
        public int maxSearchCells = 200000;

        /// <summary>Measure nearness in the XZ plane only; on open ground the answer is the same.</summary>
        public bool nearestSearchOnlyXZ;

        /// <summary>
        /// The nearest cell to the position the constraint accepts, looking in rings of cells
        /// outward; the clamped position is the closest point of that cell.
        /// </summary>
        public override NNInfo GetNearestForce(Vector3 position, NNConstraint constraint)
        {
            int cx = (int)Math.Round(position.x / cellSize);
            int cz = (int)Math.Round(position.z / cellSize);
            for (int r = 0; r <= maxNearestCells; ++r)
            {
                GraphNode best = null;
                float bestDist = float.MaxValue;
                for (int dx = -r; dx <= r; ++dx)
                {
                    int step = (dx == -r || dx == r) ? 1 : 2 * r;
                    for (int dz = -r; dz <= r; dz += Math.Max(1, step))
                    {
                        GraphNode node = NodeAt(cx + dx, cz + dz, position.y);
                        if (constraint != null && !constraint.Suitable(node)) continue;
                        Vector3 p = (Vector3)node.position;
                        float dist = (p.x - position.x) * (p.x - position.x) + (p.z - position.z) * (p.z - position.z);
                        if (dist < bestDist)
                        {
                            bestDist = dist;
                            best = node;
                        }
                    }
                }
                if (best != null)
                {
                    Vector3 c = (Vector3)best.position;
                    float half = cellSize * 0.5f;
                    Vector3 clamped = new Vector3(Mathf.Clamp(position.x, c.x - half, c.x + half), c.y, Mathf.Clamp(position.z, c.z - half, c.z + half));
                    return new NNInfo(best, clamped);
                }
            }
            return new NNInfo(null, position);
        }

        GraphNode NodeAt(int cx, int cz, float y)
        {
            return new GraphNode(new Int3(new Vector3(cx * cellSize, y, cz * cellSize)));
        }

        /// <summary>Open ground has no obstacles: a line never hits.</summary>
        public bool Linecast(Vector3 start, Vector3 end) { return false; }

        public bool Linecast(Vector3 start, Vector3 end, GraphNode hint) { return false; }

        public bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit)
        {
            hit = new GraphHitInfo();
            return false;
        }

        public bool Linecast(Vector3 start, Vector3 end, GraphNode hint, out GraphHitInfo hit, List<GraphNode> trace)
        {
            hit = new GraphHitInfo();
            return false;
        }

        /// <summary>
        /// A* from the start's cell to the end's cell. On success result holds the start, the cells
        /// where the route turns, and the end; false when the search ran out of cells.
        /// </summary>
        internal bool Search(Vector3 start, Vector3 end, List<Vector3> result)
        {
            int sx = (int)Math.Round(start.x / cellSize), sz = (int)Math.Round(start.z / cellSize);
            int ex = (int)Math.Round(end.x / cellSize), ez = (int)Math.Round(end.z / cellSize);
            long startKey = Key(sx, sz), endKey = Key(ex, ez);

            Dictionary<long, float> g = new Dictionary<long, float>();
            Dictionary<long, long> parent = new Dictionary<long, long>();
            HashSet<long> closed = new HashSet<long>();
            SortedSet<(float f, float negG, long key)> open = new SortedSet<(float, float, long)>();
            g[startKey] = 0f;
            open.Add((Octile(sx - ex, sz - ez), 0f, startKey));

            bool found = false;
            while (open.Count > 0)
            {
                var top = open.Min;
                open.Remove(top);
                long key = top.key;
                if (!closed.Add(key)) continue;
                if (key == endKey)
                {
                    found = true;
                    break;
                }
                if (closed.Count > maxSearchCells) break;
                int x = (int)(key >> 32), z = (int)key;
                float gKey = g[key];
                for (int dx = -1; dx <= 1; ++dx)
                {
                    for (int dz = -1; dz <= 1; ++dz)
                    {
                        if (dx == 0 && dz == 0) continue;
                        long next = Key(x + dx, z + dz);
                        if (closed.Contains(next)) continue;
                        float cost = gKey + (dx != 0 && dz != 0 ? 1.41421356f : 1f);
                        float known;
                        if (g.TryGetValue(next, out known) && known <= cost) continue;
                        g[next] = cost;
                        parent[next] = key;
                        open.Add((cost + Octile(x + dx - ex, z + dz - ez), -cost, next));
                    }
                }
            }
            if (!found) return false;

            List<long> cells = new List<long>();
            for (long k = endKey; k != startKey; k = parent[k]) cells.Add(k);
            cells.Add(startKey);
            cells.Reverse();

            result.Clear();
            result.Add(start);
            for (int i = 1; i < cells.Count - 1; ++i)
            {
                long a = cells[i - 1], b = cells[i], c = cells[i + 1];
                bool turns = (int)(b >> 32) - (int)(a >> 32) != (int)(c >> 32) - (int)(b >> 32) || (int)b - (int)a != (int)c - (int)b;
                if (turns)
                {
                    float t = (float)i / (cells.Count - 1);
                    result.Add(new Vector3((int)(b >> 32) * cellSize, start.y + (end.y - start.y) * t, (int)b * cellSize));
                }
            }
            result.Add(end);
            return true;
        }

        static long Key(int x, int z) { return ((long)x << 32) | (uint)z; }

        static float Octile(int dx, int dz)
        {
            dx = Math.Abs(dx);
            dz = Math.Abs(dz);
            return Math.Max(dx, dz) + 0.41421356f * Math.Min(dx, dz);
        }
    }
}
