/*
 * Fades a Light toward a target intensity with SmoothDamp in a coroutine. SetVisible chooses
 * between the intensity captured in Awake and zero, and UpdateLightIntensity lets a subclass pass
 * any target. Only one fade coroutine exists at a time, and later calls just move the target it is
 * chasing. If the object is inactive when a fade is requested, the coroutine is stored and
 * OnEnable starts it.
 */
using System.Collections;
using UnityEngine;

internal class DimLightScript : MonoBehaviour
{
    public float SmoothTime = 0.2f;

    protected Light light;
    float baseIntensity;
    protected float targetIntensity;
    float intensityVel;

    IEnumerator lightCoroutine;

    protected virtual void Awake()
    {
        light = GetComponent<Light>();
        baseIntensity = light.intensity;
    }

    public void SetVisible(bool value)
    {
        // Hidden means 0; visible restores the intensity read in Awake.
        targetIntensity = value ? baseIntensity : 0f;
        
        if (lightCoroutine == null)
        {
            lightCoroutine = LightCoroutine();

            if (this.enabled && gameObject.activeInHierarchy)
            {
                StartCoroutine(lightCoroutine);
            }
        }
    }

    protected void UpdateLightIntensity(float targetIntensity)
    {
        this.targetIntensity = targetIntensity;

        if (lightCoroutine == null)
        {
            lightCoroutine = LightCoroutine();

            if (this.enabled && gameObject.activeInHierarchy)
            {
                StartCoroutine(lightCoroutine);
            }
        }
    }

    void OnEnable()
    {
        if (lightCoroutine != null)
        {
            StartCoroutine(lightCoroutine);
        }
    }

    void OnDisable()
    {
        // Drops the handle, so the next SetVisible or UpdateLightIntensity builds a fresh
        // coroutine instead of resuming this one.
        lightCoroutine = null;
    }

    IEnumerator LightCoroutine()
    {
        while (!Mathf.Approximately(light.intensity, targetIntensity))
        {
            light.intensity = Mathf.SmoothDamp(light.intensity, targetIntensity, ref intensityVel, SmoothTime);

            // Switches the Light component off while intensity is 0.01 or below and back on above
            // that.
            light.enabled = light.intensity > 0.01f;

            yield return null;
        }

        light.enabled = light.intensity > 0.01f;
        // Snaps to the exact target and zeroes the SmoothDamp velocity so the next fade starts
        // from rest; clearing the handle lets the next request start a new coroutine.
        light.intensity = targetIntensity;
        intensityVel = 0f;
        lightCoroutine = null;
    }
}
