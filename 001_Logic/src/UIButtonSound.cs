/*
 * Plays a select sound when an NGUI button is first hovered or selected, and an interact sound on
 * click, with a random pitch and a pan taken from the button's horizontal position. wasSelected
 * stops repeated hover or select events from replaying the select sound until the pointer leaves
 * or the selection ends. It is also cleared when the component is disabled.
 */
using UnityEngine;
using System;
using Lorrevia.Utils;

/// <summary>
/// This script, when added to a clickable object, will make it play the specified sounds on hover, selection and click.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Sound")]
[RequireComponent(typeof(UIButton))]
public class UIButtonSound : MonoBehaviour
{
    public AudioClip InteractAudio;

    public AudioClip SelectAudio;

    private bool wasSelected;

    void Start()
    {
        keys = GetComponent<MilkUIButtonKeys>();
    }
    
    void OnDisable()
    {
        wasSelected = false;
    }

    public static void PlaySound(AudioClip clip, float pitch, float pan, bool important = false)
    {
        SceneUtils.PlaySound(clip, 1, pitch, pan, important);
    }

    MilkUIButtonKeys keys;

    void playAudio(AudioClip clip, bool important = false)
    {
        if (enabled && clip != null)
        {
            // ratio is half the UI root's width in its own units. For example, manualHeight 1080
            // at a 1920x1080 screen gives 960, so an x of 480 UI units pans 0.5.
            float ratio = UIRoot.list[0].manualHeight * Screen.width / Screen.height * 0.5f;
            float pan = transform.position.x / UIRoot.list[0].transform.localScale.x / ratio;
            
            PlaySound(clip, GameMath.Random.NextFloat(0.95f, 1.05f), pan, important);
        }
    }

    void OnHover(bool isOver)
    {
        // Hover sounds are skipped while the button is selected through its keys component.
        if (keys != null && keys.IsSelected)
            return;
        if (enabled && !wasSelected && isOver)
        {
            playAudio(SelectAudio);
            wasSelected = true;
        }
        if (!isOver)
            wasSelected = false;
    }

    void OnSelect(bool selected)
    {
        // Select sounds play only for buttons that have a MilkUIButtonKeys.
        if (keys == null)
            return;
        if (enabled && !wasSelected && selected)
        {
            playAudio(SelectAudio);
            wasSelected = true;
        }
        if (!selected)
            wasSelected = false;
    }

    public void OnInteract()
    {
        OnClick();
    }

    void OnClick()
    {
        if (enabled)
        {
            playAudio(InteractAudio, true);
        }
    }
}
