/*
 * Drives a Kino.DigitalGlitch screen effect and a noise sound on the same object. Panel changes
 * from PanelManager fire a full-strength glitch, and Update fires weak random glitches while no
 * stage allows input. Every frame the shared glitch intensity decays toward zero until the effect
 * is switched off.
 */
using System;
using UnityEngine;
using Lorrevia.Utils;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Kino.DigitalGlitch))]
public class GlitchOnPanelChange : MonoBehaviour
{
    const float RandomIntensity = 0.3f;
    const float RandomMinTime = 8f;
    const float RandomMaxTime = 20f;
    const float PanelChangeIntensity = 1f;
    Kino.DigitalGlitch glitch;
    AudioSource audio;
    float lastGlitchTime;
    float nextRandomGlitchTime;
    public AudioClip[] HighIntensityNoise;
    public AudioClip[] LowIntensityNoise;
    void Start()
    {
        audio = GetComponent<AudioSource>();
        glitch = GetComponent<Kino.DigitalGlitch>();
        PanelManager.Instance.OnPanelChange += Instance_OnPanelChange;
    }

    public void Glitch()
    {
        Glitch(0.5f);
    }

    /// <summary>
    /// Plays a digital glitch + sound effect
    /// </summary>
    /// <param name="intensity">How strong the effect should be from 0 - 1</param>
    public void Glitch(float intensity)
    {
        // A weaker request never cuts short a stronger glitch that is still fading; Update's decay
        // is what lets later, weaker glitches through.
        if (intensity < glitch.intensity)
            return;
        glitch.intensity = intensity;
        if(audio != null)
        {
            // Only values above 0.5 use the high list, so the parameterless Glitch (0.5) takes the
            // low list; if the chosen list is empty, the previous clip replays.
            if(intensity > 0.5f && HighIntensityNoise != null && HighIntensityNoise.Length > 0)
            {
                audio.clip = HighIntensityNoise.PickOne();
            } else if(LowIntensityNoise != null && LowIntensityNoise.Length > 0)
            {
                audio.clip = LowIntensityNoise.PickOne();
            }
            audio.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
            audio.Play();
        }
        // Real time keeps the random-glitch timer in Update independent of time scale.
        lastGlitchTime = Time.realtimeSinceStartup;
    }

    void Update()
    {

        float timeSinceGlitch = Time.realtimeSinceStartup - lastGlitchTime;
        //If we aren't in a lobby, don't randomly cause glitches
        if (StageScript.Instance == null || !StageScript.Instance.AllowInput)
        {
            if (PhotoModeCamera.instance == null && timeSinceGlitch > nextRandomGlitchTime)
            {
                Glitch(RandomIntensity);
                // Gives a delay of 5 to 17 seconds after the last glitch of any kind; it starts at
                // zero, so the first random glitch fires on the first eligible frame.
                nextRandomGlitchTime = 5f + Random.value * (RandomMaxTime - RandomMinTime);
            }
        }

        //Fade out the glitch over time
        glitch.intensity = Mathf.Lerp(glitch.intensity, 0f, Time.fixedDeltaTime * 10);
        //If we're almost completely done with the glitch, disable the script (improves performance)
        glitch.enabled = glitch.intensity > 0.05f;
    }

    void Instance_OnPanelChange(UIPanel obj)
    {
        Glitch(PanelChangeIntensity);
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the manager's event from calling into this destroyed component.
        if (PanelManager.Instance != null)
            PanelManager.Instance.OnPanelChange -= Instance_OnPanelChange;
    }
}
