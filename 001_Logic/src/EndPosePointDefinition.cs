/*
 * Memberless component whose only role is to tag its GameObject.
 */
using UnityEngine;

public class EndPosePointDefinition : MonoBehaviour
{
}
