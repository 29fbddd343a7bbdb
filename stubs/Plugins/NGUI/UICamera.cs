// NGUI replacement: the UI event camera's shared state (hovered, selected, touches, scheme) kept plainly; no input is read.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The camera that sends UI events. Its statics keep what the game sets; input devices are plain,
/// so no events are raised from here.
/// </summary>
public class UICamera : MonoBehaviour
{
    /// <summary>The input device in use.</summary>
    public enum ControlScheme
    {
        Mouse,
        Controller,
    }

    /// <summary>A pointer's state: what it pressed and what it is over.</summary>
    public class MouseOrTouch
    {
        public GameObject pressed;
        public GameObject current;
        public bool pressStarted;
    }

    /// <summary>The enabled event cameras.</summary>
    public static List<UICamera> list = new List<UICamera>();

    public static GameObject hoveredObject;
    public static GameObject selectedObject;
    public static ControlScheme currentScheme = ControlScheme.Mouse;
    public static MouseOrTouch currentTouch;

    /// <summary>The controller's pointer.</summary>
    public static MouseOrTouch controller = new MouseOrTouch();

    /// <summary>Last world position a pointer hit.</summary>
    public static Vector3 lastWorldPosition = Vector3.zero;

    public bool useMouse = true;

    /// <summary>The camera of the first event camera.</summary>
    public static Camera mainCamera
    {
        get { return list.Count > 0 ? list[0].GetComponent<Camera>() : null; }
    }

    protected void OnEnable() { list.Add(this); }

    protected void OnDisable() { list.Remove(this); }
}
