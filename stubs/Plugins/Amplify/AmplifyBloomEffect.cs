// Amplify Bloom replacement: the bloom image effect keeps its settings; drawing is plain.
using UnityEngine;

namespace AmplifyBloom
{
    /// <summary>
    /// Bloom image effect; keeps what is set.
    /// </summary>
    public class AmplifyBloomEffect : MonoBehaviour
    {
        public float OverallIntensity = 1f;
        public float OverallThreshold = 0.53f;
        public bool ApplyLensDirt = true;
        public int BloomDownsampleCount = 6;
        public MainThresholdSizeEnum MainThresholdSize = MainThresholdSizeEnum.Full;
        public AmplifyLensFlare LensFlareInstance = new AmplifyLensFlare();
        public AmplifyGlare LensGlareInstance = new AmplifyGlare();
    }

    /// <summary>The lens flare part of the bloom.</summary>
    public class AmplifyLensFlare
    {
        public bool ApplyLensFlare = true;
    }

    /// <summary>The lens glare part of the bloom.</summary>
    public class AmplifyGlare
    {
        public bool ApplyLensGlare = true;
    }
}
