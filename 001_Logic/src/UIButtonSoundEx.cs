/*
 * Plays UI sounds for an NGUI button or slider. A random select clip plays when the pointer hovers
 * or the control gains selection, and a random interact clip plays on click or slider change. Each
 * sound gets a pitch between 0.95 and 1.05. It also gets a stereo pan taken from the widget's
 * horizontal screen position and scaled by Spatialize. The wasSelected flag lets a select sound
 * play once per hover or selection, and it is cleared when that ends.
 */
using Lorrevia.Utils;
using UnityEngine;

/// 
/// Adds a AudioClip to a Button.
/// 
[RequireComponent(typeof (UIButton))]
[AddComponentMenu("NGUI/Interaction/Button Sound Ex")]
public class UIButtonSoundEx : MonoBehaviour
{
    public AudioClip[] InteractAudios;
    public AudioClip[] SelectAudios;

    /// <summary>
    /// Spatialize volume in horizontal axis.
    /// </summary>
    [Range(0f, 1f)]
    public float Spatialize = 1f;

    private bool wasSelected;
    /// <summary>
    /// Optional key/gamepad component. While it reports IsSelected, hover sounds are skipped, and
    /// OnSelect plays nothing unless the component exists.
    /// </summary>
    private MilkUIButtonKeys keys;

    private void Start()
    {
        keys = base.GetComponent<MilkUIButtonKeys>();
        // Slider
        UISlider slider = base.GetComponent<UISlider>();
        if (slider != null)
        {
            EventDelegate.Add(slider.onChange, new EventDelegate.Callback(OnInteract));
        }
    }

    private void OnDestroy()
    {
        // Slider
        UISlider slider = base.GetComponent<UISlider>();
        if (slider != null)
        {
            EventDelegate.Remove(slider.onChange, new EventDelegate.Callback(OnInteract));
        }

        wasSelected = false;
    }

    public static void PlaySound(AudioClip clip, float pitch, float pan, bool important = false)
    {
        SceneUtils.PlaySound(clip, 1f, pitch, pan, important);
    }

    private void playAudio(AudioClip clip, bool important = false)
    {
        if (enabled && clip != null)
        {
            float pan = 0f;
            if (Spatialize > 0f)
            {
                // UIRoot is 2 units tall
                pan = UIRoot.list[0].manualHeight * Screen.width / Screen.height * 0.5f; // 1 unit of screen's width (2 units at normal scale)
                // The widget's x is converted to UIRoot units by the root scale and then divided
                // by half the UI width, which maps the screen edges to about -1 and 1. Example:
                // manualHeight 720 on a 1280x720 screen gives a half width of 640, so a button at
                // UI x 320 pans 0.5, and Spatialize 0.5 makes that 0.25.
                pan = ((transform.position.x / UIRoot.list[0].transform.localScale.x) / pan);
            }

            PlaySound(clip, GameMath.Random.NextFloat(0.95f, 1.05f), pan*Spatialize, important);
        }
    }

    private void OnHover(bool isOver)
    {
        // Stop interactions when disabling gamepad or keys as the disabler controller.
        if (keys != null && keys.IsSelected)
        {
            return;
        }

        if (SelectAudios != null && SelectAudios.Length > 0 && enabled && !wasSelected && isOver)
        {
            playAudio(GameMath.Random.PickOne(SelectAudios));
            // Set after playing so that further hover events stay silent until the pointer leaves.
            wasSelected = true;
        }

        if (!isOver)
        {
            wasSelected = false;
        }
    }

    private void OnSelect(bool selected)
    {
        if (keys == null)
        {
            keys = base.GetComponent<MilkUIButtonKeys>();
        }

        if (keys == null)
        {
            return;
        }

        if (SelectAudios != null && SelectAudios.Length > 0 && enabled && !wasSelected && selected)
        {
            playAudio(GameMath.Random.PickOne(SelectAudios));
            wasSelected = true;
        }

        if (!selected)
        {
            wasSelected = false;
        }
    }

    /// <summary>
    /// Callback for slider change.
    /// </summary>
    public void OnInteract()
    {
        OnClick();
    }

    private void OnClick()
    {
        if (enabled)
        {
            // Interact sounds pass important = true to SceneUtils.PlaySound, unlike select sounds.
            playAudio(GameMath.Random.PickOne(InteractAudios), true);
        }
    }
}
