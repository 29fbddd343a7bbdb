/*
 * Component with no members; it can only mark a GameObject.
 */
using UnityEngine;

public class IntroCameraDefinition : MonoBehaviour {
}
