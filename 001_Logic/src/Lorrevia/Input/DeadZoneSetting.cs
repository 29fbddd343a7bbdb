// Makers' framework: dead zones of gamepad sticks.
using UnityEngine;

namespace Lorrevia.Input
{
    /// <summary>
    /// Dead zone of a stick: values inside Inner read as zero, values past 1 - Outer as full, and
    /// the range between is rescaled to 0..1.
    /// </summary>
    public class DeadZoneSetting
    {
        public float Inner { get; private set; }
        public float Outer { get; private set; }

        public DeadZoneSetting(DeadZoneTypes type, float inner, float outer)
        {
            Inner = inner;
            Outer = outer;
        }

        float Rescale(float value)
        {
            float range = 1f - Outer - Inner;
            if (value <= Inner)
            {
                return 0f;
            }
            if (range <= 0f)
            {
                return 1f;
            }
            return Mathf.Clamp01((value - Inner) / range);
        }

        /// <summary>
        /// Applies the dead zone to a raw stick value.
        /// </summary>
        public Vector2 Apply(Vector2 raw)
        {
            float magnitude = raw.magnitude;
            if (magnitude <= Inner)
            {
                return Vector2.zero;
            }
            return raw * (Rescale(magnitude) / magnitude);
        }
    }
}
