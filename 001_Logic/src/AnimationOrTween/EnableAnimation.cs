/*
 * Pairs enable and disable rules for animations. DisableCondition uses the values -1, 0 and 1, so
 * its members match Direction's Reverse, Toggle and Forward numerically.
 */
using UnityEngine;
namespace AnimationOrTween
{
    public enum EnableCondition
    {
        DoNothing,
        EnableThenPlay,
        IgnoreDisabledState,
    }

    public enum DisableCondition
    {
        DisableAfterReverse = -1,
        DoNotDisable = 0,
        DisableAfterForward = 1,
    }
}
