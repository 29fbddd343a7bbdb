/*
 * Deactivates its object in Awake when no network manager singleton exists.
 */
using UnityEngine;

internal class DisableOnLocalPlay : MonoBehaviour
{
  private void Awake()
  {
    if (!((UnityEngine.Object) MilkNetworkManager.singleton == (UnityEngine.Object) null))
      return;
    this.gameObject.SetActive(false);
  }
}
