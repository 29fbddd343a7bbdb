/*
 * Drives the scan-line jitter of an AnalogGlitch from the same fade value as the base intro fade.
 */
using UnityEngine;
using Kino;

namespace Scripts.AudioVisual
{
    class WhiteNoise2IntroFadeHandler : WidgetIntroFadeHandler
    {
        private AnalogGlitch glitch;

        private void Start()
        {
            glitch = UIRoot.list[0].GetComponentInChildren<Camera>().GetComponent<AnalogGlitch>();
        }

        public override void SetFade(float value)
        {
            base.SetFade(value);

            if (glitch != null)
            {
                // The value is squared so the jitter eases in, and a fade of 0.5 gives 0.25.
                glitch.scanLineJitter = value * value;
            }
        }
    }
}
