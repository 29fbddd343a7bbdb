/*
 * Produces lightstick colours from hand-picked HSV values, plus a bracketed hex colour tag for
 * text that uses a stronger version of the same hue.
 */
using UnityEngine;

public static class LightstickColorHelper
{
    static float GetFloat(byte value)
    {
        return value / 255f;
    }

    /// <summary>
    /// Hue is given in degrees out of 360, saturation and value as bytes out of 255, all mapped to
    /// the 0 to 1 range HSVToRGB expects.
    /// </summary>
    static Color GetHSV(int h, byte s, byte v)
    {
        return Color.HSVToRGB(h / 360f, GetFloat(s), GetFloat(v), false);
    }

    public static Color GetLightstickColor(LightstickColors color)
    {
        switch (color)
        {
            case LightstickColors.Aqua:
            // Unlisted colours fall back to Aqua.
            default:
                return GetHSV(155, 126, 255);

            case LightstickColors.Lime:
                return GetHSV(93, 76, 240);

            case LightstickColors.Yellow:
                return GetHSV(61, 126, 255);

            case LightstickColors.Green:
                return GetHSV(128, 126, 246);

            case LightstickColors.Orange:
                return GetHSV(30, 136, 255);

            case LightstickColors.Red:
                return GetHSV(359, 126, 255);

            case LightstickColors.Blue:
                return GetHSV(229, 100, 255);

            case LightstickColors.Purple:
                return GetHSV(276, 126, 255);

            case LightstickColors.Pink:
                return GetHSV(314, 80, 255);

            case LightstickColors.White:
                return GetHSV(0, 0, 220);
        }
    }

    /// <summary>
    /// Doubles the saturation and raises the brightness by a tenth, so text stays readable. White
    /// shows it: saturation stays 0, brightness 220/255 × 1.1 ≈ 0.949, which rounds to 242 and
    /// gives "[f2f2f2]".
    /// </summary>
    public static string GetLightstickColorText(LightstickColors color)
    {
        Color textColor = GetLightstickColor(color);

        float hue, saturation, brightness;
        Color.RGBToHSV(textColor, out hue, out saturation, out brightness);

        saturation *= 2f;
        brightness *= 1.1f;

        textColor = Color.HSVToRGB(hue, saturation, brightness, false);

        return string.Format("[{0:x2}{1:x2}{2:x2}]",
            Mathf.RoundToInt(textColor.r * 255f),
            Mathf.RoundToInt(textColor.g * 255f),
            Mathf.RoundToInt(textColor.b * 255f));
    }
}
