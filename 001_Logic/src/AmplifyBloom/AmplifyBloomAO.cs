/*
 * Declares the option enums used by the bloom effect, plus an internal interface whose one member,
 * Destroy, lets items be torn down through a common call. None of the enums set explicit values,
 * so each member's number is its position from zero.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
namespace AmplifyBloom
{
    internal interface IAmplifyItem
    {
        void Destroy();
    }
    public enum LogType
    {
        Normal,
        Warning,
        Error
    }
    public enum PrecisionModes
    {
        Low,
        High
    }
    public enum ApertureShape
    {
        Square,
        Hexagon,
        Octagon
    }
    public enum UpscaleQualityEnum
    {
        Realistic,
        Natural
    }

    /// <summary>
    /// None is 0, so a field of this type that is never set selects no debug output.
    /// </summary>
    public enum DebugToScreenEnum
    {
        None,
        Bloom,
        MainThreshold,
        FeaturesThreshold,
        TemporalFilter,
        BokehFilter,
        LensFlare,
        LensGlare,
        LensDirt,
        LensStarburst
    }

    public enum MainThresholdSizeEnum
    {
        Full,
        Half,
        Quarter
    }

}
