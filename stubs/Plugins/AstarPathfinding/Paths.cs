// A* Pathfinding Project replacement: path requests, searched on the replacement's open-ground graph.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// A path request and, once searched, its result: vectorPath from start to end and the state.
    /// </summary>
    public abstract class Path
    {
        /// <summary>The points of the path, start first, end last.</summary>
        public List<Vector3> vectorPath = new List<Vector3>();

        /// <summary>Runs when the search is done, before the seeker's callbacks.</summary>
        public OnPathDelegate callback;

        public PathCompleteState CompleteState { get; protected set; }

        /// <summary>True when the search failed.</summary>
        public bool error
        {
            get { return CompleteState == PathCompleteState.Error; }
        }

        /// <summary>Searches the path on the graph and sets its state.</summary>
        internal abstract void Calculate(RecastGraph graph);
    }

    /// <summary>
    /// A path from a start point to an end point.
    /// </summary>
    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            ABPath p = new ABPath();
            p.startPoint = start;
            p.endPoint = end;
            p.callback = callback;
            return p;
        }

        internal override void Calculate(RecastGraph graph)
        {
            endPoint = ChooseEnd();
            if (graph.Search(startPoint, endPoint, vectorPath)) CompleteState = PathCompleteState.Complete;
            else
            {
                vectorPath.Clear();
                CompleteState = PathCompleteState.Error;
            }
        }

        /// <summary>Where the path ends; the end point given.</summary>
        protected virtual Vector3 ChooseEnd() { return endPoint; }

        /// <summary>searchLength in path cost (Int3.Precision a world unit) as a distance.</summary>
        protected static float Distance(int searchLength) { return searchLength / (float)Int3.Precision; }
    }

    /// <summary>
    /// A path from the start to a point searchLength away (in path cost, Int3.Precision a world
    /// unit) in a random direction.
    /// </summary>
    public class RandomPath : ABPath
    {
        public int searchLength;

        public static RandomPath Construct(Vector3 start, int length, OnPathDelegate callback = null)
        {
            RandomPath p = new RandomPath();
            p.startPoint = start;
            p.endPoint = start;
            p.searchLength = length;
            p.callback = callback;
            return p;
        }

        protected override Vector3 ChooseEnd() { return Away(RandomDirection()); }

        /// <summary>The point searchLength away from the start along the horizontal direction.</summary>
        protected Vector3 Away(Vector3 direction) { return startPoint + direction * Distance(searchLength); }

        protected static Vector3 RandomDirection()
        {
            double angle = UnityEngine.Random.value * 2.0 * Math.PI;
            return new Vector3((float)Math.Cos(angle), 0f, (float)Math.Sin(angle));
        }
    }

    /// <summary>
    /// A path from the start to a point searchLength away (in path cost, Int3.Precision a world
    /// unit) straight away from the point to avoid.
    /// </summary>
    public class FleePath : RandomPath
    {
        public Vector3 avoid;

        public static FleePath Construct(Vector3 start, Vector3 avoid, int searchLength, OnPathDelegate callback = null)
        {
            FleePath p = new FleePath();
            p.startPoint = start;
            p.endPoint = start;
            p.avoid = avoid;
            p.searchLength = searchLength;
            p.callback = callback;
            return p;
        }

        protected override Vector3 ChooseEnd()
        {
            Vector3 away = new Vector3(startPoint.x - avoid.x, 0f, startPoint.z - avoid.z);
            float length = away.magnitude;
            return Away(length > 0.001f ? away / length : RandomDirection());
        }
    }
}
