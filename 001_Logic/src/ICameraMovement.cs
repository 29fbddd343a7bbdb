/*
 * Lets callers reach the Camera of any implementing type through a single read-only property.
 */
using UnityEngine;

public interface ICameraMovement
{
    Camera Camera { get; }
}
