/*
 * Breakable egg goal, drained by survivors who look at it with their flashlight on. A coroutine
 * runs every 0.25 s and rebuilds lookingSurvivors from living survivors within 10 units whose
 * camera sees the egg above a visibility of 0.5. Each hit also adds to that survivor's running
 * look count. Update drains Energy while anyone is looking and drives light, core spin, particles
 * and audio filtering from the remaining energy. When Energy empties, the survivor with the
 * highest look count is told they broke the egg; Break then clears the goal and tears down its
 * visuals.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using Lorrevia.Utils;
using Logic;

public class EggInstance : GoalInstance
{
    /// <summary>
    /// Drained in Update; its OnEmpty event decides who gets credit for breaking the egg.
    /// </summary>
    LimitedFloat Energy = new LimitedFloat(1, 1);

    public override LandmarkGoalSpawns GoalType
    {
        get { return LandmarkGoalSpawns.BreakEgg; }
    }

    public override bool IsValidBotGoal
    {
        get { return true; }
    }

    /// <summary>
    /// Look counts accumulate for the whole egg's life, while lookingSurvivors is cleared on every
    /// detection pass and holds only the current viewers.
    /// </summary>
    Dictionary<SurvivorController, int> survivorLookCount = new Dictionary<SurvivorController, int>();
    List<SurvivorController> lookingSurvivors = new List<SurvivorController>();

    #region Gameplay
    
    public GameObject Core;
    public GameObject ExplosionPrefab;

    public ParticleSystem AliveParticles;
    public ParticleSystem ActiveParticles;

    Light light;
    float lightBaseIntensity;
    float lightBaseRange;
    new AudioSource audio;
    AudioLowPassFilter lowPassFilter;
    /// <summary>
    /// Base audio range, so updateCoreState can rescale from it each frame instead of compounding.
    /// </summary>
    float maxDistance;
    /// <summary>
    /// The local survivor, whose stats scale how far the egg's audio carries.
    /// </summary>
    SurvivorController survivor;

    private void Start()
    {
        Energy.OnEmpty += Energy_OnEmpty;

        if (BaseStageScript.HasInstance)
        {
            survivor = StageScript.Instance.LocalCharacter as SurvivorController;
        }

        foreach (var sc in StageScript.Instance.Survivors)
        {
            // Every survivor needs an entry here, because AddSurvivorLook increments by indexer
            // and would throw for a survivor missing at Start; Dictionary.Add throws if the list
            // holds the same survivor twice.
            survivorLookCount.Add(sc, 0);
        }

        audio = GetComponentInChildren<AudioSource>();

        light = GetComponentInChildren<Light>();
        if (light != null)
        {
            lightBaseIntensity = light.intensity;
            lightBaseRange = light.range;
        }

        if (audio != null)
        {
            maxDistance = audio.maxDistance;

            lowPassFilter = audio.GetComponent<AudioLowPassFilter>();

            if (lowPassFilter != null)
            {
                // Starts at the muffled end of the 2000 to 22000 range that updateCoreState moves
                // through.
                lowPassFilter.cutoffFrequency = 2000f;
            }
        }

        if (ActiveParticles != null)
        {
            ActiveParticles.Stop();
        }

        if (AliveParticles != null)
        {
            AliveParticles.Play();
        }

        updateCoreState();
    }

    /// <summary>
    /// Turns the drained share of Energy into a 0 to 1 progress value; it is halved when nobody
    /// looks, and mapped to 0.4 to 1 when someone does. Example: a drained share of 0.25 gives
    /// 0.125 unobserved but 0.55 observed, so looking makes the egg react at once.
    /// </summary>
    void updateCoreState()
    {
        float progress = 1f - Energy.Progress;

        if (lookingSurvivors.Count <= 0)
        {
            progress *= 0.5f;
        }
        else
        {
            progress = progress * 0.6f + 0.4f;
        }

        if (light != null)
        {
            var lightFactor = progress;

            // Observed eggs pulse fast with a 0.2 swing; idle eggs breathe slowly with a 0.08
            // swing.
            if (lookingSurvivors.Count > 0)
            {
                lightFactor = lightFactor + Mathf.Sin(Time.time * 10f) * 0.2f;
            }
            else
            {
                lightFactor = lightFactor + Mathf.Sin(Time.time) * 0.08f;
            }

            // Moves toward the target instead of jumping, so the light eases between 0.5 and 1
            // times its base intensity and range.
            light.intensity = Mathf.Lerp(light.intensity, lightBaseIntensity * Mathf.Lerp(0.5f, 1f, lightFactor), Time.deltaTime * 8f);
            light.range = Mathf.Lerp(light.range, lightBaseRange * Mathf.Lerp(0.5f, 1f, progress), Time.deltaTime * 5f);
        }

        if (Core != null)
        {
            // Spin rate runs from 5 degrees per second at zero progress to 1000 at full.
            Core.transform.localRotation *= Quaternion.AngleAxis(Time.deltaTime * Mathf.Lerp(5f, 1000f, progress), Vector3.forward);
        }

        // Break deactivates the audio object, so the audio tuning below stops after the egg is
        // broken.
        if (audio == null || !audio.gameObject.activeSelf)
        {
            return;
        }

        if (survivor != null)
        {
            audio.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor((int)survivor.Data.Exploration) * survivor.Data.Hearing;
        }

        if (lowPassFilter != null)
        {
            // The cutoff opens from 2000 to 22000 Hz as progress rises, so the egg sounds clearer
            // as it nears breaking.
            float targetFrequency = Mathf.Lerp(2000f, 22000f, progress);

            lowPassFilter.cutoffFrequency = Mathf.Lerp(lowPassFilter.cutoffFrequency, targetFrequency, Time.deltaTime * 6f);
        }
    }

    /// <summary>
    /// Gives credit to the survivor with the highest look count. On ties the first one met keeps
    /// it, because only a strictly greater count replaces it. If every count is zero, nobody is
    /// credited and BrokenEgg is not called.
    /// </summary>
    private void Energy_OnEmpty(float obj)
    {
        SurvivorController bestSurvivor = null;
        int bestLookCount = 0;

        foreach (var kvp in survivorLookCount)
        {
            if (kvp.Key == null)
            {
                continue;
            }

            if (kvp.Value > bestLookCount)
            {
                bestLookCount = kvp.Value;
                bestSurvivor = kvp.Key;
            }
        }

        if (bestSurvivor != null)
        {
            bestSurvivor.BrokenEgg(this);
        }
    }

    /// <summary>
    /// Marks the goal cleared, silences the audio, and when a core exists hides it. It then stops
    /// both particle systems, switches off the light (the search includes inactive children),
    /// spawns the explosion at the core's position and disables this component.
    /// </summary>
    public void Break()
    {
        SetCleared();

        audio.gameObject.SetActive(false);

        if (Core != null)
        {
            Core.SetActive(false);

            if (ActiveParticles != null)
            {
                ActiveParticles.Stop();
            }

            if (AliveParticles != null)
            {
                AliveParticles.Stop();

                Light light = GetComponentInChildren<Light>(true);
                if (light != null)
                {
                    light.enabled = false;
                }
            }

            if (ExplosionPrefab != null)
            {
                var explosion = (GameObject)Instantiate(ExplosionPrefab);

                explosion.transform.position = Core.transform.position;
            }

            this.enabled = false;
        }
    }
    #endregion

    /// <summary>
    /// Called once per detection pass per viewer, so a look count of 4 is about one second of
    /// steady looking.
    /// </summary>
    void AddSurvivorLook(SurvivorController sc)
    {
        lookingSurvivors.Add(sc);

        survivorLookCount[sc]++;
    }

    void Update()
    {
        updateCoreState();

        if (lookingSurvivors.Count > 0)
        {
            // Energy per second is the loss rate for the number of viewers divided by the time
            // required for the current survivor count; a rate of 1 and a required time of 20 drain
            // one unit of energy in 20 seconds.
            Energy.Value -= Time.deltaTime * GameGlobals.Goals_EggEnergyLossRate(lookingSurvivors.Count) / GameGlobals.Goals_EggRequiredTime(StageScript.Instance.CurrentSurvivorCount);
        }

        if (ActiveParticles != null)
        {
            // Checks play state before toggling, so the particle system is only restarted on the
            // change from unobserved to observed.
            if (ActiveParticles.isPlaying && lookingSurvivors.Count <= 0)
            {
                ActiveParticles.Stop();
            }
            else if (ActiveParticles.isStopped && lookingSurvivors.Count > 0)
            {
                ActiveParticles.Play();
            }
        }
    }

    public void Init(byte goalIndex, byte goalGroup, GoalVoiceList voiceList)
    {
        Init(goalIndex, goalGroup, voiceList, 0);
    }

    /// <summary>
    /// Scores 0 to 1 how well the camera sees a point 1.4 units above the egg. The score is the
    /// product of a distance term (1 at the camera, 0 at 10 or more horizontal units) and a facing
    /// term (horizontal angle dot 0.5 maps to 0 and 1.0 maps to 1). Example: distance 4 and dot 0.9
    /// give 0.6 × 0.8 = 0.48, just under the 0.5 detection threshold.
    /// </summary>
    float GetVisibility(Camera cam)
    {
        if (!BaseStageScript.HasInstance)
        {
            return 0f;
        }

        Vector3 target = transform.position + new Vector3(0f, 1.4f, 0f);

        Vector3 flatTarget = target - cam.transform.position;
        flatTarget.y = 0f;
        float distance = flatTarget.magnitude;

        // Targets beyond the far clip plane can't be rendered, so they score zero.
        if (distance > cam.farClipPlane)
        {
            return 0f;
        }

        float distanceVisibility = 1f - Mathf.Clamp01(distance / 10f);

        flatTarget.y = 0f;
        flatTarget.Normalize();

        Vector3 flatlash = Vector3.Scale(cam.transform.forward, new Vector3(1f, 0f, 1f)).normalized;

        float dot = Mathf.Clamp01(Vector3.Dot(flatlash, flatTarget));

        // More than 60 degrees off the horizontal view direction counts as not seen.
        if (dot < 0.5f)
        {
            return 0f;
        }

        float dotVisibility = (dot - 0.5f) * 2f;

        RaycastHit hit = new RaycastHit();
        bool visible = true;

        Vector3 screenSp = cam.WorldToScreenPoint(target);

        // The target must project in front of the camera and inside the pixel rectangle, else it
        // is treated as hidden.
        if (screenSp.z > 0f && screenSp.x > 0f && screenSp.y > 0f && screenSp.x < cam.pixelWidth && screenSp.y < cam.pixelHeight)
        {
            // The ray runs along the horizontal direction, so height differences are ignored; only
            // occluder-layer hits that aren't part of this egg block the view.
            if (Physics.Raycast(cam.transform.position, flatTarget, out hit, distance, 1 << GameGlobals.LayerOccluder)
                && hit.collider.GetComponentInParent<EggInstance>() == null)
            {
                visible = false;
            }
        }
        else
        {
            visible = false;
        }

        float visibility = visible ? Mathf.Clamp01(distanceVisibility * dotVisibility) : 0f;

        return visibility;
    }

    /// <summary>
    /// Breaks the egg first when it isn't cleared yet, so a disabled goal still shows as destroyed.
    /// </summary>
    public override void Disable()
    {
        if (!IsCleared)
        {
            Break();
        }

        SetCleared();
        this.enabled = false;
    }

    /// <summary>
    /// Stopping first means enabling the component again never leaves two detection loops running.
    /// </summary>
    private void OnEnable()
    {
        StopAllCoroutines();
        StartCoroutine(CheckDetection());
    }

    IEnumerator CheckDetection()
    {
        // Skips one frame, so the detection loop starts after the current frame.
        yield return null;

        if (!BaseStageScript.HasInstance)
        {
            yield break;
        }

        while (true)
        {
            lookingSurvivors.Clear();

            Vector3 pos = transform.position + new Vector3(0f, 1f, 0f);

            foreach (var survivor in StageScript.Instance.Survivors)
            {
                if (!survivor.Data.IsAlive)
                {
                    continue;
                }

                if (!survivor.Data.FlashlightOn)
                {
                    continue;
                }

                var cm = survivor.Movement as ICameraMovement;
                if (cm == null)
                {
                    continue;
                }

                Vector3 diff = survivor.transform.position - pos;

                // The range check uses the survivor's position, but visibility is measured from
                // their camera.
                if (Vector3.Magnitude(diff) < 10f)
                {
                    var visibility = GetVisibility(cm.Camera);
                    if (visibility > 0.5f)
                    {
                        AddSurvivorLook(survivor);
                    }
                }
            }

            yield return new WaitForSeconds(0.25f);
        }
    }
}
