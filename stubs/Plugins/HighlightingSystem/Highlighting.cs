// HighlightingSystem replacement: highlighters keep their constant/flashing state and colours; drawing is plain.
using UnityEngine;

namespace HighlightingSystem
{
    /// <summary>
    /// Outlines its object: constantly in one colour, or flashing between two.
    /// </summary>
    public class Highlighter : MonoBehaviour
    {
        /// <summary>True while the constant highlight is on.</summary>
        public bool constantly;

        /// <summary>True while flashing.</summary>
        public bool flashing;

        public Color constantColor = Color.yellow;
        public Color flashingColorMin = new Color(0f, 1f, 1f, 0f);
        public Color flashingColorMax = new Color(0f, 1f, 1f, 1f);
        public float flashingFreq = 2f;

        public void ConstantOn(Color color, float time)
        {
            constantColor = color;
            constantly = true;
        }

        public void ConstantOff(float time) { constantly = false; }

        public void FlashingOn(Color color1, Color color2, float freq)
        {
            flashingColorMin = color1;
            flashingColorMax = color2;
            flashingFreq = freq;
            flashing = true;
        }

        public void FlashingOff() { flashing = false; }
    }

    /// <summary>
    /// Keeps its object from being highlighted through.
    /// </summary>
    public class HighlighterBlocker : MonoBehaviour
    {
    }

    /// <summary>
    /// Draws the highlight buffer onto a camera's image.
    /// </summary>
    public class HighlightingBlitter : MonoBehaviour
    {
    }

    /// <summary>
    /// Renders the highlights of a camera; keeps its blur settings.
    /// </summary>
    public class HighlightingRenderer : MonoBehaviour
    {
        public int downsampleFactor = 4;
        public int iterations = 2;
        public float blurMinSpread = 0.65f;
        public float blurSpread = 0.25f;
        public float blurIntensity = 0.3f;
    }
}
