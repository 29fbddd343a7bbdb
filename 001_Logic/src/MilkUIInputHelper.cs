/*
 * While its object is NGUI's selected object, releasing the menu Back input moves the selection to
 * Proxy, and NGUI select changes are passed on through OnSelected.
 */
using System;
using Lorrevia.Input;
using UnityEngine;

internal class MilkUIInputHelper : MonoBehaviour
{
    public GameObject Proxy;

    void Update()
    {
        if (UICamera.selectedObject == gameObject)
        {
            if (InputManager.Instance.MenuGroup.IsReleased((int)InputManager.MenuInputCodes.Back))
            {
                UICamera.selectedObject = Proxy;
            }
        }
    }

    public event Action<bool> OnSelected;

    void OnSelect(bool selected)
    {
        if (OnSelected != null)
        {
            OnSelected(selected);
        }
    }
}
