/*
 * Encodes direction by sign: Reverse is -1, Toggle 0 and Forward 1, so Toggle is the default.
 */
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction
    {
        Reverse = -1,
        Toggle = 0,
        Forward = 1,
    }
}
