/*
 * Empty component that only requires a UILocalize on the same object.
 */
using Lorrevia;

using UnityEngine;

[RequireComponent (typeof(UILocalize))]
internal class MilkUILocalizeALVIREL : MonoBehaviour
{
}
