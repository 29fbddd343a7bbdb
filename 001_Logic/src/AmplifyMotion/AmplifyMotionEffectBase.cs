/*
 * Declares object categories and quality tiers for motion effects. None holds 0, so an unset
 * ObjectType reads as None.
 */
using UnityEngine;
namespace AmplifyMotion
{
    public enum ObjectType
    {
        None,
        Solid,
        Skinned,
        Cloth,
        Particle
    }

    public enum Quality
    {
        Mobile,
        Standard,
        Standard_SM3,
        SoftEdge_SM3
    }
}
