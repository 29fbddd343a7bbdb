/*
 * Drives the monster player's camera look and its object highlighting. Start fetches the lens,
 * tonemapping and glitch components, loads the monster LUT and fog, and subscribes to monster,
 * monster-data and survivor events. Those handlers mostly set target flags or clear highlights,
 * while Update does the per-frame work. Each frame Update eases vignette, contrast, temperature
 * and tint toward targets picked from the monster's state and writes the grading back to the
 * tonemapping component. At most every 0.15 seconds it also highlights nearby specials, survivors,
 * totem previews, the finale portal, goals and pickups. ResetEffects returns everything to neutral
 * and switches to the survivor LUT and fog.
 */
using UnityEngine;
using Lorrevia.Utils;
using Lorrevia;
using System.Collections.Generic;
using UnityStandardAssets.CinematicEffects;
using Kino;
using UnityEngine.Rendering;
using HighlightingSystem;

class MonsterCameraEffects : CameraEffects
{
    /// <summary>
    /// Update sets this each frame to 1 minus the monster's endurance progress, so it is 0 at full
    /// endurance. It darkens the vignette target and drives the glitch strength.
    /// </summary>
    [Range(0f, 1f)]
    public float Weakness;

    MonsterController monster;

    UnityStandardAssets.CinematicEffects.LensAberrations aberration;
    UnityStandardAssets.CinematicEffects.TonemappingColorGrading tonemapping;
    AnalogGlitch glitch;

    /// <summary>
    /// Working copies of the tonemapping component's grading and LUT settings. Edits show only once
    /// they are assigned back to the component, which Update does for the grading every frame.
    /// </summary>
    UnityStandardAssets.CinematicEffects.TonemappingColorGrading.ColorGradingSettings colorGradingSettings;
    UnityStandardAssets.CinematicEffects.TonemappingColorGrading.LUTSettings lutSettings;

    /// <summary>
    /// SmoothDamp velocity for the contrast value, carried from frame to frame.
    /// </summary>
    float contrastVel;

    /// <summary>
    /// Smoothing time for every contrast change in Update, including the settle back from the spike
    /// to 8 set on teleport.
    /// </summary>
    const float TELEPORT_TIME = .25f;
    const float INVISIBLE_TIME = .5f;
    /// <summary>
    /// Full-strength temperature and tint offsets per state. Update scales each by that state's
    /// eased 0..1 weight and sums them, so overlapping states add up.
    /// </summary>
    const float INVISIBLE_TEMPERATURE_SHIFT = -2;
    const float INVISIBLE_TINT = .85f;

    const float TERROR_TIME = .5f;
    const float TERROR_TEMPERATURE_SHIFT = .5f;
    const float TERROR_TINT = -2;

    const float IMMUNE_TIME = .5f;
    const float IMMUNE_TEMPERATURE_SHIFT = 1;
    const float IMMUNE_TINT = 1.5f;

    const float SPEEDBOOST_TIME = 0.5f;
    const float SPEEDBOOST_TEMPERATURE_SHIFT = 1.5f;
    const float SPEEDBOOST_TINT = -1.8f;

    Camera _camera;

    //The xyz components are the current effect value
    //,the target value and smoothing velocity of the value respectively.
    Vector3 invisible;

    /// <summary>
    /// Same layout as invisible: the data events write y as exactly 0 or 1, and Update eases x
    /// toward it with z as velocity.
    /// </summary>
    Vector3 terror;

    Vector3 immune;

    Vector3 speedBoost;

    /// <summary>
    /// Unscaled time of the last highlight pass. Update compares it with HighlightUpdateInterval,
    /// so the scans run at most about seven times a second.
    /// </summary>
    float lastHighlightUpdate;
    const float HighlightUpdateInterval = .15f;

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Highlights the source of a noise only when it is a living survivor and the monster's
    /// highlighting is not disabled; any other source is ignored.
    /// </summary>
    void OnNoiseDetected(Vector3 position, NoiseTypes noiseType, EntityController source)
    {
        if (!monster.Data.HighlightingDisabled)
        {
            SurvivorController sc = source as SurvivorController;
            if (sc != null && sc.Data.IsAlive)
                EnableHighlight(source.gameObject, HighlightTypes.SurvivorNoise);
        }
    }


    void OnTotemDetectedSurvivors(Totem totem, List<SurvivorController> survivors)
    {
        // Hands the totem-radar highlight preset to the totem, together with true unless
        // highlighting is disabled.
        totem.Detect(highlightPresets[(int)HighlightTypes.TotemRadar], !monster.Data.HighlightingDisabled);
    }

    void OnTotemDetectedGoals(Totem totem, List<GoalInstance> goals)
    {
        foreach (GoalInstance gi in goals)
        {
            // Only detected goals closer than 50 units to the monster are highlighted; farther
            // ones get nothing.
            float dis = Vector3.Distance(gi.transform.position, monster.transform.position);
            if (dis < 50)
            {
                EnableHighlight(gi.gameObject, HighlightTypes.TotemGoal);
            }
        }
    }

    public override void Start()
    {
        // The lens and tonemapping components must be on this GameObject, since later code uses
        // them without checks; the glitch may be missing and is checked before each use.
        aberration = GetComponent<UnityStandardAssets.CinematicEffects.LensAberrations>();
        glitch = GetComponent<AnalogGlitch>();


        tonemapping = GetComponent<UnityStandardAssets.CinematicEffects.TonemappingColorGrading>();
        // The settings are copied into a local, edited and assigned back; the change reaches the
        // component only through that assignment.
        var ts = tonemapping.tonemapping;
        ts.exposure = 3f;
        tonemapping.tonemapping = ts;

        // Kept as a field so that Update and Data_OnTeleport can edit the grading and have it
        // reassigned each frame.
        colorGradingSettings = tonemapping.colorGrading;

        colorGradingSettings.enabled = true;
        lutSettings = tonemapping.lut;
        lutSettings.enabled = true;
        lutSettings.contribution = 1;
        // Loads the monster LUT at full contribution; ResetEffects swaps in the survivor LUT
        // through the same lutSettings copy.
        var texture = Resources.Load<Texture>("LUT/Monster");
        lutSettings.texture = texture;
        tonemapping.lut = lutSettings;

        // The monster is found on a parent. Update and several handlers dereference it, so it must
        // exist before any of them runs.
        monster = GetComponentInParent<MonsterController>();

        monster.OnTotemDetectedSurvivors += OnTotemDetectedSurvivors;
        monster.OnTotemDetectedGoals += OnTotemDetectedGoals;
        monster.OnNoiseDetected += OnNoiseDetected;

        monster.Data.OnCatchSurvivor += Data_OnCatchSurvivor;
        monster.Data.OnStartTeleport += Data_OnStartTeleport;
        monster.Data.OnSetInvisible += Data_OnSetInvisible;
        monster.Data.OnSetTerror += Data_OnSetTerror;
        monster.Data.OnSetDizzyImmunity += Data_OnSetImmune;
        monster.Data.OnHighlightingDisabled += Data_OnHighlightingDisabled;
        monster.Data.OnUsePower += Data_OnUsePower;
        monster.Data.OnStopSpeedBoost += Data_OnStopSpeedBoost;
        monster.Data.OnTeleport += Data_OnTeleport;

        // Only survivors present when Start runs get the teleport handler, which drops that
        // survivor's highlight when it teleports.
        foreach (SurvivorController sc in StageScript.Instance.Survivors)
        {
            sc.OnTeleport += OnSurvivorTeleport;
        }

        _camera = GetComponent<Camera>();

        // The camera clears to the same solid color as the fog, so the background matches fogged
        // geometry.
        RenderSettings.fogColor = GameGlobals.MonsterFogColor;
        _camera.backgroundColor = GameGlobals.MonsterFogColor;
        _camera.clearFlags = CameraClearFlags.SolidColor;

        RenderSettings.fogDensity = 0.13f;

        RenderSettings.ambientMode = AmbientMode.Skybox;


        base.Start();
    }

    /// <summary>
    /// Resets the lens and the grading to neutral (contrast 1, no temperature or tint) and turns
    /// off the glitch. It clears every highlight and switches the LUT and fog colour to the
    /// survivor variants; fog density stays at the 0.13 set in Start.
    /// </summary>
    public override void ResetEffects()
    {

        aberration.vignette.intensity = 1;
        aberration.vignette.roundness = 1;
        aberration.vignette.blur = 0;
        aberration.distortion.amount = 0;

        colorGradingSettings.basics.value = 1;
        colorGradingSettings.basics.temperatureShift = 0;
        colorGradingSettings.basics.tint = 0;
        colorGradingSettings.enabled = true;

        tonemapping.colorGrading = colorGradingSettings;

        if (glitch != null)
        {
            glitch.enabled = false;
        }

        StopAllHighlights();


        var texture = Resources.Load<Texture>("LUT/Survivor");
        lutSettings.texture = texture;
        tonemapping.lut = lutSettings;

        RenderSettings.fogColor = GameGlobals.SurvivorFogColor;
        _camera.backgroundColor = GameGlobals.SurvivorFogColor;
        RenderSettings.fogDensity = 0.13f;
    }

    void OnSurvivorTeleport(SurvivorController sc, SurvivorData.TeleportReason reason, Vector3 arg1, Vector3 arg2)
    {
        StopHighlight(sc.gameObject);
    }

    /// <summary>
    /// Starting a teleport, catching a survivor and disabling highlighting each wipe every current
    /// highlight.
    /// </summary>
    void Data_OnStartTeleport(MonsterData.TeleportReason obj)
    {
        StopAllHighlights();
    }

    void Data_OnCatchSurvivor(SurvivorData arg1, bool arg2, SurvivorData.SurvivorStates arg3)
    {
        StopAllHighlights();
    }

    /// <summary>
    /// Re-enabling does nothing here; the next throttled pass in Update brings the highlights back.
    /// </summary>
    void Data_OnHighlightingDisabled(bool disabled)
    {
        if (disabled)
        {
            StopAllHighlights();
        }
    }

    /// <summary>
    /// Far clip grows with graphics quality. Mathf.Lerp clamps its factor, so quality 0 gives 30,
    /// quality 2 gives 40, and 4 or more gives 50.
    /// </summary>
    public override void ApplySettings()
    {
        base.ApplySettings();
        int quality = Config.GlobalConfig.GraphicsConfig.Quality;
        _camera.farClipPlane = Mathf.Lerp(30f, 50f, quality / 4f);
    }

    /// <summary>
    /// Only the speed boost power affects the camera. It sets the target weight to 1, and
    /// Data_OnStopSpeedBoost sets it back to 0.
    /// </summary>
    void Data_OnUsePower(MonsterPowerIndices index, MonsterPowers power)
    {
        if (power == MonsterPowers.SpeedBoost)
        {
            speedBoost.y = 1;
        }
    }

    void Data_OnStopSpeedBoost()
    {
        speedBoost.y = 0;
    }

    /// <summary>
    /// The invisible, terror and immunity events only set target weights; Update does the easing
    /// and the colour math.
    /// </summary>
    void Data_OnSetInvisible(bool invisible)
    {
        this.invisible.y = invisible ? 1 : 0;
    }

    void Data_OnSetTerror(bool terror)
    {
        this.terror.y = terror ? 1 : 0;
    }

    void Data_OnSetImmune(bool immune)
    {
        this.immune.y = immune ? 1 : 0;
    }

    /// <summary>
    /// Spikes contrast to 8 in the working copy. The next Update applies it and then eases it back
    /// toward that frame's target.
    /// </summary>
    void Data_OnTeleport(MonsterData.TeleportReason reason)
    {
        colorGradingSettings.basics.value = 8;

        StopAllHighlights();

        MilkLOD.ForceUpdateLODs();
    }

    void Update()
    {
        // Nothing runs without a stage or while it is ending, so the effects hold their last
        // values then.
        if (!BaseStageScript.HasInstance)
            return;

        if (StageScript.Instance.State == StageScript.StageState.Ending)
            return;

        Vector3 monsterPos = monster.transform.position;

        bool isCatching = false;
        if (monster != null)
        {
            Weakness = 1 - monster.Data.Endurance.Progress;
            isCatching = (monster.Data.State == MonsterData.MonsterStates.Catch);
        }

        // Each vignette value moves 10% of the remaining gap per frame, so the speed depends on
        // frame rate. Outside a catch, intensity targets 1.5 to 2.75 by the endurance-derived
        // value; at 0.4 that is 1.5 + 0.4 * 1.25 = 2.0. During a catch it targets 2, with tighter
        // roundness and more blur.
        aberration.vignette.intensity = Mathf.Lerp(aberration.vignette.intensity, isCatching ? 2 : Mathf.Lerp(1.5f, 2.75f, Weakness), .1f);
        aberration.vignette.roundness = Mathf.Lerp(aberration.vignette.roundness, isCatching ? .65f : 1, .1f);
        aberration.vignette.blur = Mathf.Lerp(aberration.vignette.blur, isCatching ? .6f : .3f, .1f);

        // Contrast target by priority: flashed (12) beats dizzy (3), which beats the invisible,
        // terror and speed boost checks. Of those three, only the first whose target is set is
        // tested; 1 means neutral.
        float contrast = 1;

        if (monster.Data.State == MonsterData.MonsterStates.Flashed)
        {
            contrast = 12;
        }
        else if (monster.Data.IsDizzy)
        {
            contrast = 3f;
        }
        else
        {
            //Check other effects
            if (invisible.y == 1)
            {
                // While invisible, contrast rises as the nearest survivor closes in. Beyond 7.5
                // units it stays 1, and crossing 7.5 jumps it to 1.5. At 6.5 InverseLerp gives 0.5
                // and contrast 2.25; at 5.5 or less it is 3.
                float dis;
                SurvivorController sc = StageScript.Instance.GetNearestSurvivor(monsterPos, true, out dis);
                if (sc != null && dis < 7.5f)
                {
                    contrast = Mathf.Lerp(1.5f, 3f, Mathf.InverseLerp(7.5f, 5.5f, dis));
                }
            }
            else if (terror.y == 1)
            {
                // Same ramp as invisibility, starting at 7 units.
                float dis;
                SurvivorController sc = StageScript.Instance.GetNearestSurvivor(monsterPos, true, out dis);
                if (sc != null && dis < 7f)
                {
                    contrast = Mathf.Lerp(1.5f, 3f, Mathf.InverseLerp(7f, 5.5f, dis));
                }
            }
            else if (speedBoost.y == 1)
            {
                // Same ramp again, from 8 units down to 6.
                float dis;
                SurvivorController sc = StageScript.Instance.GetNearestSurvivor(monsterPos, true, out dis);
                if (sc != null && dis < 8f)
                {
                    contrast = Mathf.Lerp(1.5f, 3f, Mathf.InverseLerp(8, 6f, dis));
                }
            }
        }

        // SmoothDamp keeps contrastVel across frames, so a spike such as the teleport's 8 settles
        // back over roughly TELEPORT_TIME.
        colorGradingSettings.basics.value = Mathf.SmoothDamp(colorGradingSettings.basics.value, contrast, ref contrastVel, TELEPORT_TIME);

        // Each state's visible weight follows its 0/1 target, so toggles fade in and out instead
        // of snapping.
        invisible.x = Mathf.SmoothDamp(invisible.x, invisible.y, ref invisible.z, INVISIBLE_TIME);
        terror.x = Mathf.SmoothDamp(terror.x, terror.y, ref terror.z, TERROR_TIME);
        immune.x = Mathf.SmoothDamp(immune.x, immune.y, ref immune.z, IMMUNE_TIME);
        speedBoost.x = Mathf.SmoothDamp(speedBoost.x, speedBoost.y, ref speedBoost.z, SPEEDBOOST_TIME);

        // With only invisibility fully faded in, temperature is -2 and tint 0.85; adding full
        // terror gives -1.5 and -1.15.
        colorGradingSettings.basics.temperatureShift =
            invisible.x * INVISIBLE_TEMPERATURE_SHIFT
            + terror.x * TERROR_TEMPERATURE_SHIFT
            + speedBoost.x * SPEEDBOOST_TEMPERATURE_SHIFT
            + immune.x * IMMUNE_TEMPERATURE_SHIFT;

        colorGradingSettings.basics.tint =
            invisible.x * INVISIBLE_TINT
            + speedBoost.x * SPEEDBOOST_TINT
            + immune.x * IMMUNE_TINT
            + terror.x * TERROR_TINT;

        // Grading stays on only while some value is off neutral, so it switches off once every
        // effect has faded out.
        colorGradingSettings.enabled = (
            !Mathf.Approximately(colorGradingSettings.basics.value, 1) ||
            !Mathf.Approximately(colorGradingSettings.basics.temperatureShift, 0) || 
            !Mathf.Approximately(colorGradingSettings.basics.tint, 0));

        // Writes the edited copy back; without this, none of the changes above would reach the
        // component.
        tonemapping.colorGrading = colorGradingSettings;

        // The glitch runs only while endurance is below full; at a value of 0.5, jitter is 0.2 and
        // colour drift 0.05.
        if (glitch != null)
        {
            glitch.enabled = Weakness > 0;
            if (glitch.enabled)
            {
                glitch.scanLineJitter = Weakness * 0.4f;
                glitch.colorDrift = Weakness * 0.1f;
            }
        }

        bool isFinale = StageScript.Instance.IsFinale;

        // Scans skip catches, teleports and the intro. They are throttled by unscaled time, so
        // slowed or paused time does not change the rate.
        bool shouldTryUpdateHighlights = monster.Data.State != MonsterData.MonsterStates.Catch &&
            monster.Data.State != MonsterData.MonsterStates.Teleporting && StageScript.Instance.State != StageScript.StageState.Intro;

        shouldTryUpdateHighlights = shouldTryUpdateHighlights && Time.unscaledTime - lastHighlightUpdate >= HighlightUpdateInterval;

        if (shouldTryUpdateHighlights)
        {
            lastHighlightUpdate = Time.unscaledTime;
            // Specials are scanned even when highlighting is disabled. A special can get the
            // interactable highlight within its own HighlightDistance, and the trap highlight if
            // it is one of the listed types within 50 units.
            foreach (Special s in StageScript.Instance.Specials)
            {
                if (s.HighlightForMonster)
                {
                    float dis = Vector3.Distance(s.transform.position, monsterPos);
                    if (dis < s.HighlightDistance)
                    {
                        EnableHighlight(s.gameObject, HighlightTypes.Interactable);
                    }
                }
                switch (s.SpecialType)
                {
                    case Special.SpecialTypes.Decoy:
                    case Special.SpecialTypes.Scarecrow:
                    case Special.SpecialTypes.EMP:
                    case Special.SpecialTypes.Cairn:
                    case Special.SpecialTypes.Spikes:
                    case Special.SpecialTypes.Beacon:
                    case Special.SpecialTypes.Mandrake:
                        {
                            float dis = Vector3.Distance(s.transform.position, monsterPos);
                            if (dis < 50f)
                            {
                                EnableHighlight(s.gameObject, HighlightTypes.MonsterTrap);
                            }
                        }
                        break;
                }
            }


            //Survivors
            if (!monster.Data.HighlightingDisabled)
            {
                // Survivor priority: a marked survivor is always highlighted, everyone is
                // highlighted in the finale, and otherwise only survivors with a flashlight on are
                // candidates.
                foreach (SurvivorController sc in StageScript.Instance.Survivors)
                {

                    if(sc.Data.IsAlive)
                    {
                        if (sc.Data.IsMarked)
                        {
                            EnableHighlight(sc.gameObject, HighlightTypes.SurvivorMarked);
                        }
                        else if (isFinale)
                        {
                            EnableHighlight(sc.gameObject, HighlightTypes.Survivor);
                        }
                        else if (sc.Data.FlashlightOn)
                        {
                            float dis = Vector3.Distance(sc.transform.position, monsterPos);
                            // Distance is scaled by stealth over instinct. With stealth 2 and
                            // instinct 4 the factor is 0.5, so a lit survivor shows between 5 and
                            // 30 units away; inside 5 units it is not highlighted here.
                            if (dis * ((float)sc.Data.Stealth / monster.Data.Instinct) < 15f && dis > 5)
                            {
                                EnableHighlight(sc.gameObject, HighlightTypes.Survivor);
                            }
                        }
                        
                    }
                }

                foreach(var preview in StageScript.Instance.TotemSpawnPreviews)
                {
                    float dis = Vector3.Distance(preview.transform.position, monsterPos);
                    // Totem spawn previews are highlighted only in the 5 to 35 unit band.
                    if(GameMath.Between(5,35, dis))
                    {
                        EnableHighlight(preview.gameObject, HighlightTypes.TotemPreview);
                    }
                }

                if(StageScript.Instance.IsFinale)
                {
                    var portal = StageScript.Instance.FinalePortal;
                    // Within 15 units of the portal neither branch runs, so its highlight keeps
                    // whatever state it had. Farther out, it is highlighted while playing and
                    // cleared otherwise.
                    if(portal != null && Vector3.Distance(monsterPos, portal.transform.position)>=15)
                    {
                        if (StageScript.Instance.State == StageScript.StageState.Playing)
                        {
                            EnableHighlight(StageScript.Instance.FinalePortal, HighlightTypes.Interactable);
                        }
                        else
                        {
                            StopHighlight(StageScript.Instance.FinalePortal);
                        }
                    }
                }


                //goals
                float instinct = monster.Data.Instinct;
                // Uncleared goals, unsabotaged batteries and unsabotaged consumables all go
                // through CheckGoal's instinct radius; picked items are skipped.
                foreach (GoalInstance gi in StageScript.Instance.Goals)
                {
                    if (gi.IsCleared)
                        continue;
                    CheckGoal(gi.transform, monsterPos, instinct);
                }

                //batteries
                foreach (PickableBattery b in StageScript.Instance.Batteries)
                {
                    if (b.IsPicked)
                        continue;
                    // Sabotaged pickups show as traps within 50 units, whatever the instinct.
                    if (b.IsSabotaged)
                    {
                        float dis = Vector3.Distance(b.transform.position, monsterPos);
                        if (dis < 50f)
                        {
                            EnableHighlight(b.gameObject, HighlightTypes.MonsterTrap);
                        }
                    }
                    else
                    {
                        CheckGoal(b.transform, monsterPos, instinct);
                    }
                }

                //consumibles
                foreach (PickableConsumible pc in StageScript.Instance.Consumibles)
                {
                    if (pc.IsPicked)
                        continue;
                    if (pc.IsSabotaged)
                    {
                        float dis = Vector3.Distance(pc.transform.position, monsterPos);
                        if (dis < 50f)
                        {
                            EnableHighlight(pc.gameObject, HighlightTypes.MonsterTrap);
                        }
                    }
                    else
                    {
                        CheckGoal(pc.transform, monsterPos, instinct);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Highlights the target as a monster goal when its plain distance is under 10 times instinct,
    /// so instinct 3 reaches 30 units.
    /// </summary>
    void CheckGoal(Transform t, Vector3 monsterPos, float instinct)
    {
        Vector3 diff = t.position - monsterPos;
        float sqrMag = 10 * instinct;
        if (Vector3.Magnitude(diff) < sqrMag)
        {
            EnableHighlight(t.gameObject, HighlightTypes.MonsterGoal);
        }

    }
}
