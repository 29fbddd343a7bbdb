/*
 * Names five star shapes, numbered 0 to 4 in declaration order, so Cross is the default.
 */
using UnityEngine;
namespace AmplifyBloom
{
    public enum StarLibType
    {
        Cross,
        Cross_Filter,
        Snow_Cross,
        Vertical,
        Sunny_Cross
    }
}
