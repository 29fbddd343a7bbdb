// HighlightingSystem replacement: highlighters and renderers keep their settings; drawing is plain.
using UnityEngine;

namespace HighlightingSystem
{
    /// <summary>
    /// Outlines its object: constantly in one colour, or flashing between two.
    /// </summary>
    public class Highlighter : MonoBehaviour
    {
        public void ConstantOn(Color color, float time) { }

        public void ConstantOff(float time) { }

        public void FlashingOn(Color color1, Color color2, float freq) { }

        public void FlashingOff() { }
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
