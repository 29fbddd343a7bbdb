// Engine stand-in: random numbers from one generator.
using System;

namespace UnityEngine
{
    /// <summary>The engine's random numbers.</summary>
    public static class Random
    {
        private static System.Random generator = new System.Random();

        /// <summary>A float in [0, 1].</summary>
        public static float value => (float)generator.NextDouble();

        /// <summary>A float in [min, max].</summary>
        public static float Range(float min, float max) => min + (max - min) * value;

        /// <summary>An int in [min, max), or min when max is not above it.</summary>
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);

        public static Vector3 onUnitSphere
        {
            get
            {
                // Uniform on the sphere: z uniform in [-1, 1], angle uniform.
                float z = Range(-1f, 1f), angle = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(1f - z * z);
                return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
    }
}
