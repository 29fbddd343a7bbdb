/*
 * Shows Object only while the pointer is over this widget or it is selected. It hides Object on
 * start and whenever the component is enabled.
 */
using UnityEngine;

/// <summary>
/// Hover-based game object activation.
/// </summary>
public class UIEnableOnHover : MonoBehaviour
{
    public GameObject Object;

    private void Start()
    {
        OnHover(false);
    }

    private void OnEnable()
    {
        OnHover(false);
    }

    private void OnSelect(bool selected)
    {
        OnHover(selected);
    }

    private void OnHover(bool isOver)
    {
        if (Object == null)
        {
            return;
        }

        Object.SetActive(isOver);
    }
}
