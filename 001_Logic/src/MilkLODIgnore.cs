/*
 * A marker only; MilkLODAuto stops toggling renderers found under it.
 */
using UnityEngine;

class MilkLODIgnore : MonoBehaviour
{
}
