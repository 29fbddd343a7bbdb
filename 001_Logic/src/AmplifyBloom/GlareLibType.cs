/*
 * Lists the glare presets by name. With implicit numbering CheapLens is 0 and Custom, declared
 * last, is 9.
 */
using UnityEngine;
namespace AmplifyBloom
{
    public enum GlareLibType
    {
        CheapLens,
        CrossScreen,
        CrossScreenSpectral,
        SnowCross,
        SnowCrossSpectral,
        SunnyCross,
        SunnyCrossSpectral,
        VerticalSlits,
        HorizontalSlits,        
        Custom
    }
}
