// Engine stand-in: bounds, planes, rays and layer masks.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An axis-aligned box.</summary>
    [Serializable]
    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_Center = center;
            m_Extents = size * 0.5f;
        }

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
        public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
        public Vector3 min => m_Center - m_Extents;
        public Vector3 max => m_Center + m_Extents;

        private void SetMinMax(Vector3 min, Vector3 max)
        {
            m_Extents = (max - min) * 0.5f;
            m_Center = min + m_Extents;
        }

        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }

        public override string ToString() => string.Format("Center: {0}, Extents: {1}", m_Center, m_Extents);
    }

    /// <summary>A plane through the origin offset by distance along its normal.</summary>
    [Serializable]
    public struct Plane
    {
        public Plane(Vector3 inNormal, float d)
        {
            normal = inNormal.normalized;
            distance = d;
        }

        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    /// <summary>A half-line from origin along a normalized direction.</summary>
    [Serializable]
    public struct Ray
    {
        /// <summary>
        /// This stub keeps neither argument; Unity's Ray stores the origin and the normalized
        /// direction.
        /// </summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
        }
    }

    /// <summary>A bit mask of layers. The built-in layers have their fixed numbers; other names get
    /// the user layers from 8 up in the order they are first asked for.</summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly List<string> layerNames = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
        };

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>
        /// Unity gives -1 for a name with no layer defined; this stub assigns the next free layer
        /// instead.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (layerNames)
            {
                int index = layerNames.IndexOf(layerName);
                if (index >= 0) return index;
                if (layerNames.Count >= 32) return -1;
                layerNames.Add(layerName);
                return layerNames.Count - 1;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
