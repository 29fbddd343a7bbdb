// Kino replacement: the analog and digital glitch image effects keep their settings; drawing is plain.
using UnityEngine;

namespace Kino
{
    /// <summary>
    /// Analog TV glitch effect; keeps what is set.
    /// </summary>
    public class AnalogGlitch : MonoBehaviour
    {
        public float scanLineJitter;
        public float horizontalShake;
        public float colorDrift;
    }

    /// <summary>
    /// Digital block glitch effect; keeps what is set.
    /// </summary>
    public class DigitalGlitch : MonoBehaviour
    {
        public float intensity;
    }
}
