/*
 * Drives a survivor's flashlight: a child Light, the glowing skin material, the on/off objects and
 * the sounds, all kept in step with the SurvivorData events subscribed in Start. Awake finds the
 * Light and switches it off. Start turns it on, applies range and intensity multipliers based on
 * whose flashlight it is, and records the resulting range as the base. Each frame, Update scales
 * intensity, spot angle, range and color from battery progress and adds a flicker that grows as
 * the battery drains. Show and Hide scale the model in or out, and SetLight toggles the beam and
 * reruns updateFlashlight.
 */
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

public class FlashlightScript : MonoBehaviour
{
    public Color FullPower;
    public Color LowPower;
    public GameObject EnabledObj;
    public GameObject DisabledObj;
    public AudioClip[] EnableSounds;
    public AudioClip[] OverheatSounds;
    public AudioClip[] RechargeSounds;
    public GripType Grip;

    SurvivorController sc;
    Light flashlight;
    AudioSource audio;
    Color emissionColor;
    IEnumerator changeScaleCoroutine;

    /// <summary>
    /// Battery progress copied from SurvivorData each Update; 1 is full.
    /// </summary>
    float batteryLife = 1f;
    float baseIntensity = 1f;
    /// <summary>
    /// Replaced in Awake by the Light's own spot angle; Update scales from it.
    /// </summary>
    float baseSpotAngle = 50f;
    float baseRange = 10f;

    List<Material> skinMats = new List<Material>();

    public float BatteryLife
    {
        get { return batteryLife; }
    }

    public Light Light
    {
        get { return flashlight; }
    }

    public static int EmissionId
    {
        get { return emissionID; }
    }

    public List<Material> SkinMats
    {
        get { return skinMats; }
    }

    /// <summary>
    /// Shader id for _EmissionColor, resolved once and shared by every instance.
    /// </summary>
    static int emissionID = 0;

    void Awake()
    {
        if (emissionID == 0)
        {
            emissionID = Shader.PropertyToID("_EmissionColor");
        }

        flashlight = GetComponentInChildren<Light>();
        flashlight.enabled = false;

        audio = GetComponent<AudioSource>();
        baseSpotAngle = flashlight.spotAngle;

        if (audio != null)
        {
            audio.spatialBlend = 1f;
            audio.rolloffMode = AudioRolloffMode.Linear;
            audio.maxDistance = 30f;
            audio.minDistance = 0f;
        }
    }

    /// <summary>
    /// Every renderer on the Default layer gets this one copy of the skin. Its emission color is
    /// kept so updateFlashlight can switch the glow between it and black.
    /// </summary>
    public void SetSkin(Material skin)
    {
        var solidMat = new Material(skin);
        var defaultLayer = LayerMask.NameToLayer("Default");
        var rends = GetComponentsInChildren<MeshRenderer>();
        foreach (var r in rends)
        {
            if (r.gameObject.layer == defaultLayer)
            {
                r.material = solidMat;
                skinMats.Add(r.material);
            }
        }

        emissionColor = solidMat.GetColor(EmissionId);
        updateHue();
        updateFlashlight(false);
    }

    /// <summary>
    /// Moves FullPower's hue onto the skin's emission hue and keeps LowPower the same hue distance
    /// away, leaving saturation and value unchanged. Example: FullPower hue 0.10, LowPower 0.05 and
    /// emission 0.50 give 0.50 and 0.45.
    /// </summary>
    void updateHue()
    {
        var emissionHue = 0f;
        var emissionSaturation = 0f;
        var emissionValue = 0f;
        Color.RGBToHSV(emissionColor, out emissionHue, out emissionSaturation, out emissionValue);

        var fullPowerHue = 0f;
        var fullPowerSaturation = 0f;
        var fullPowerValue = 0f;
        Color.RGBToHSV(FullPower, out fullPowerHue, out fullPowerSaturation, out fullPowerValue);

        var lowPowerHue = 0f;
        var lowPowerSaturation = 0f;
        var lowPowerValue = 0f;
        Color.RGBToHSV(LowPower, out lowPowerHue, out lowPowerSaturation, out lowPowerValue);

        var fullPowerDelta = lowPowerHue - fullPowerHue;
        fullPowerHue = emissionHue;
        lowPowerHue = fullPowerHue + fullPowerDelta;

        FullPower = Color.HSVToRGB(fullPowerHue, fullPowerSaturation, fullPowerValue);
        LowPower = Color.HSVToRGB(lowPowerHue, lowPowerSaturation, lowPowerValue);
    }

    public void Hide()
    {
        if (!enabled) return;
        if (!gameObject.activeInHierarchy) return;

        // Stopping the running scale coroutine first keeps a Show and a Hide from both driving
        // localScale.
        if (changeScaleCoroutine != null)
        {
            StopCoroutine(changeScaleCoroutine);
        }

        // Passes the current on/off state, though ChangeScale turns the light off anyway when
        // shrinking to 0.
        changeScaleCoroutine = ChangeScale(0f, sc.Data.FlashlightOn);
        StartCoroutine(changeScaleCoroutine);
    }

    public void Show(bool flashlightOn)
    {
        if (!enabled) return;
        if (!gameObject.activeInHierarchy) return;

        if (changeScaleCoroutine != null)
        {
            StopCoroutine(changeScaleCoroutine);
        }

        changeScaleCoroutine = ChangeScale(1f, flashlightOn);
        StartCoroutine(changeScaleCoroutine);
    }

    /// <summary>
    /// The light is switched on only when growing to full size with the flashlight on, and always
    /// off when shrinking. updateFlashlight then syncs glow and objects without sound before the
    /// 0.25 s linear scale.
    /// </summary>
    IEnumerator ChangeScale(float targetValue, bool isEnabled)
    {
        if (targetValue == 1f && isEnabled)
        {
            flashlight.enabled = true;
        }
        if (targetValue == 0f)
        {
            flashlight.enabled = false;
        }

        updateFlashlight(false);

        yield return Coroutines.LerpValue(
            this.transform.localScale.x, targetValue,
            f => this.transform.localScale = new Vector3(f, f, f),
            Coroutines.LerpType.Linear,
            0.25f, false);
    }

    /// <summary>
    /// Toggles only the first TransparentFX-layer renderer found under EnabledObj; Start uses this
    /// to hide the visible cone.
    /// </summary>
    public void setLightCone(bool enabled)
    {
        if (EnabledObj == null) return;

        var renderers = EnabledObj.GetComponentsInChildren<MeshRenderer>();
        var transparentFXLayer = LayerMask.NameToLayer("TransparentFX");

        foreach (var r in renderers)
        {
            if (r.gameObject.layer == transparentFXLayer)
            {
                r.enabled = enabled;
                break;
            }
        }
    }

    /// <summary>
    /// Ignores the state passed in and decides from IsFlashlightAvailable.
    /// </summary>
    void OnStateChanged(SurvivorData.SurvivorStates state)
    {
        if (sc.Data.IsFlashlightAvailable)
        {
            Show(sc.Data.FlashlightOn);
        }
        else
        {
            Hide();
        }
    }

    void Start()
    {
        sc = GetComponentInParent<SurvivorController>();
        baseIntensity = 1f;

        if (sc != null)
        {
            // Forces the light on, undoing the Awake switch-off, before updateFlashlight below
            // syncs the visuals.
            flashlight.enabled = true;
            sc.Data.OnFlashlightSwitch += OnFlashlightSwitch;
            sc.Data.OnStateChanged += OnStateChanged;
            sc.Data.OnFlashlightBreak += OnFlashlightBreak;
            sc.Data.OnBatteryCharged += OnBatteryCharged;

            if (BaseStageScript.HasInstance)
            {
                var flashlightModifier = GameGlobals.SurvivorFlashlightRangeMultiplier(sc.Data.CharacterDefinition.Flashlight);
                flashlight.range *= flashlightModifier;

                baseIntensity *= sc.Data.FlashlightDefinition.BaseIntensity;

                // Remote flashlights get 75% range. Their intensity is raised ×1.25 with the cone
                // hidden when the local player is the monster, and ×1.15 otherwise. The local
                // survivor keeps its range but loses the cone.
                if (!sc.IsLocal)
                {
                    if (StageScript.Instance.HasLocalCharacter &&
                        StageScript.Instance.LocalCharacter.IsMonster)
                    {
                        setLightCone(false);
                        flashlight.range *= 0.75f;
                        baseIntensity *= 1.25f;
                    }
                    else
                    {
                        flashlight.range *= 0.75f;
                        baseIntensity *= 1.15f;
                    }
                }
                else
                {
                    setLightCone(false);
                }
            }
        }
        else
        {
            // Without a SurvivorController parent the script stops updating, and the switch-off
            // from Awake leaves the light dark.
            this.enabled = false;
        }

        // Captured after every multiplier, so Update's battery scaling starts from the adjusted
        // range.
        baseRange = flashlight.range;

        updateFlashlight(false);
    }

    void OnBatteryCharged(SurvivorData survivor, PickableBattery obj)
    {
        if (audio != null)
        {
            audio.clip = GameMath.Random.PickOne(RechargeSounds);
            audio.Play();
        }
    }

    public void RemovePhysics()
    {
        var joints = GetComponentsInChildren<Joint>();
        foreach (var j in joints)
        {
            Destroy(j);
        }

        var rbs = GetComponentsInChildren<Rigidbody>();
        foreach (var rb in rbs)
        {
            Destroy(rb);
        }
    }

    void OnFlashlightBreak(float duration)
    {
        if (audio != null)
        {
            audio.clip = GameMath.Random.PickOne(OverheatSounds);
            audio.Play();
        }
    }

    void OnFlashlightSwitch(bool value)
    {
        // A switch request is ignored while the survivor is Crazy, Caught or Dead.
        switch (sc.Data.State)
        {
            case SurvivorData.SurvivorStates.Crazy:
            case SurvivorData.SurvivorStates.Caught:
            case SurvivorData.SurvivorStates.Dead:
                return;
        }

        SetLight(value);
    }

    void updateFlashlight(bool playSounds = true)
    {
        // Glow follows the Light's enabled flag: emission color when on, black when off.
        if (EmissionId != 0 && skinMats.Count > 0)
        {
            foreach (var solidMat in skinMats)
            {
                solidMat.SetColor(EmissionId, flashlight.enabled ? emissionColor : Color.black);
            }
        }

        if (EnabledObj != null)
        {
            EnabledObj.SetActive(flashlight.enabled);
        }
        if (DisabledObj != null)
        {
            DisabledObj.SetActive(!flashlight.enabled);
        }

        // Sound also needs an active object and a running stage; pitch varies between 0.92 and
        // 1.07.
        if (playSounds && audio != null && gameObject.activeInHierarchy && BaseStageScript.HasInstance)
        {
            audio.clip = GameMath.Random.PickOne(EnableSounds);
            audio.pitch = 1f + Random.Range(-0.08f, 0.07f);
            audio.Play();
        }
    }

    public void SetLight(bool value, bool playSounds = true)
    {
        flashlight.enabled = value;
        updateFlashlight(playSounds);
    }

    void OnDestroy()
    {
        if (sc != null)
        {
            sc.Data.OnStateChanged -= OnStateChanged;
            sc.Data.OnFlashlightBreak -= OnFlashlightBreak;
            sc.Data.OnFlashlightSwitch -= OnFlashlightSwitch;
            sc.Data.OnBatteryCharged -= OnBatteryCharged;
        }
    }

    void Update()
    {
        if (sc == null) return;

        batteryLife = sc.Data.BatteryLife.Progress;

        if (flashlight.enabled)
        {
            // Flicker: the product of four sines at unrelated rates swings between -1 and 1, and
            // the beam goes dark whenever its absolute value reaches lerp(0.4, 1, battery). At
            // full battery the threshold is 1, so it almost never cuts out; at empty, any peak of
            // 0.4 or more blacks it out.
            var isBreaking = (Mathf.Abs(Mathf.Sin(Time.time * 4.092f) * Mathf.Sin(Time.time * 6.713f) * Mathf.Sin(Time.time * 16.361f) * Mathf.Sin(Time.time * 18.192f)) < Mathf.Lerp(0.4f, 1f, BatteryLife)) ? 1 : 0;
            // Example at battery 0.5: intensity is base ×1.125, spot angle and range are ×0.85,
            // and color sits halfway between LowPower and FullPower.
            flashlight.intensity = baseIntensity * Mathf.Lerp(1f, 1.25f, BatteryLife);
            flashlight.intensity *= isBreaking;
            flashlight.spotAngle = baseSpotAngle * Mathf.Lerp(0.7f, 1f, BatteryLife);
            flashlight.color = Color.Lerp(LowPower, FullPower, BatteryLife);
            flashlight.range = baseRange * Mathf.Lerp(0.7f, 1f, BatteryLife);
        }
    }

    public enum GripType
    {
        Default, Vertical, Handle, Angled
    }
}
