/*
 * Drives the camera's post-processing from the global graphics config, and runs its screen fade,
 * end-of-stage blur and object highlight presets. Start reads the SSAO radius, applies the quality
 * settings, which also create the fade component, and then fades in from full. That order matters
 * because the fade steps use that component. ApplySettings() turns the config into a
 * QualityOptions record, and the private overload enables, disables and tunes each effect
 * component found on the camera. FadeIn, FadeOut and UpdateFade share fadeValue and a single
 * coroutine handle, and the stage-ended event starts a blur that grows until the ending time.
 */
using UnityEngine;
using System;
using System.Collections;
using BlurOptimized = UnityStandardAssets.ImageEffects.BlurOptimized;
using UnityStandardAssets.CinematicEffects;
using Lorrevia.Utils;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class CameraEffects : MonoBehaviour
{
    public enum BloomQuality
    {
        Disabled,
        Low,
        Medium,
        High,
    };
    public enum MotionBlurQuality
    {
        Disabled,
        Low,
        High,
    };
    /// <summary>
    /// Full-screen fade pass, created by the first ApplySettings call. It is enabled only while the
    /// fade value is above 0.001, so a clear view costs no extra pass.
    /// </summary>
    private Postprocess fade;

    /// <summary>
    /// SSAO radius that the quality levels scale from. Start overwrites it with the component's own
    /// radius before settings are applied, so repeated ApplySettings calls do not compound the 0.7
    /// factor.
    /// </summary>
    private float defaultAORadius = 0.2f;
    private float fadeLength = 1f;
    private float startFadeTime;
    /// <summary>
    /// Fade state packed in one vector: x is the current value, y the value the fade started from,
    /// and z its target. At 0 the fade pass is off.
    /// </summary>
    private Vector3 fadeValue = new Vector3();
    /// <summary>
    /// Handle of the running UpdateFade coroutine, or null. FadeIn and FadeOut start a new loop
    /// only when it is null, so at most one fade loop runs.
    /// </summary>
    private IEnumerator fadeCoroutine = null;

    public bool PhotoMode = false;

    /// <summary>
    /// Per-effect choices built by the public ApplySettings and read by the private overload. The
    /// object is reused, so fields that the quality switch does not set keep their previous values
    /// across calls.
    /// </summary>
    protected class QualityOptions
    {
        public bool Reflections;
        public Config.AmbientOcclusionLevel AmbientOcclusion;
        public MotionBlurQuality MotionBlur;
        public bool HDR;
        public bool LightReflections;
        public BloomQuality Bloom;
        public bool AntiAlias;
        public bool FilmGrain;
        public Config.DepthOfFieldLevel DepthOfField;
        public bool Downsample;
    }
    protected QualityOptions settings;

    /// <summary>
    /// Enables, disables and tunes each post effect on this camera from the given options. Every
    /// effect component is optional and a missing one is skipped, while HDR and the global
    /// reflection settings are always written.
    /// </summary>
    private void ApplySettings(QualityOptions settings)
    {
        var reflections = GetComponent<ScreenSpaceReflection>();
        var ssao = GetComponent<SSAOPro>();
        var motionBlur = GetComponent<AmplifyMotionEffect>();
        var bloom = GetComponent<AmplifyBloom.AmplifyBloomEffect>();
        var cam = GetComponent<Camera>();
        cam.allowHDR = settings.HDR;
        var taa = GetComponent<TemporalAntiAliasing>();
        var antiAliasing = GetComponent<AntiAliasing>();

        // With light reflections off, the global reflection intensity is zeroed and the built-in
        // deferred reflections shader is disabled; with them on, both are restored.
        RenderSettings.reflectionIntensity = settings.LightReflections ? 1 : 0;
        UnityEngine.Rendering.GraphicsSettings.SetShaderMode(UnityEngine.Rendering.BuiltinShaderType.DeferredReflections, settings.LightReflections ? UnityEngine.Rendering.BuiltinShaderMode.UseBuiltin : UnityEngine.Rendering.BuiltinShaderMode.Disabled);

        var dof = GetComponent<DepthOfField>();
        var noise = GetComponent<CameraNoiseEffect>();
        var downsample = GetComponent<CameraDownsampleEffect>();

        if (reflections != null)
        {
            reflections.enabled = settings.Reflections;
        }

        if (ssao != null)
        {
            ssao.enabled = settings.AmbientOcclusion > Config.AmbientOcclusionLevel.Disabled;
            // High AO uses more samples, bilateral blur, no downsampling and a 25-unit cutoff. Any
            // other enabled level downsamples by 2, cuts off at 17.5 and scales the radius, so 0.2
            // becomes 0.14.
            if (settings.AmbientOcclusion == Config.AmbientOcclusionLevel.High)
            {
                ssao.Samples = SSAOPro.SampleCount.Medium;
                ssao.Blur = SSAOPro.BlurMode.Bilateral;
                ssao.Downsampling = 1;
                ssao.CutoffDistance = 25f;
                ssao.Radius = defaultAORadius;
            }
            else
            {
                ssao.Samples = SSAOPro.SampleCount.Low;
                ssao.Blur = SSAOPro.BlurMode.Gaussian;
                ssao.Downsampling = 2;
                ssao.CutoffDistance = 17.5f;
                ssao.Radius = defaultAORadius * 0.7f;
            }
        }

        if (motionBlur != null)
        {
            // Low and High both enable the effect; only High raises the quality steps from 2 to 4.
            // The companion AmplifyMotionCamera follows the effect's enabled state.
            motionBlur.enabled = settings.MotionBlur > MotionBlurQuality.Disabled;
            if (settings.MotionBlur == MotionBlurQuality.High)
            {
                motionBlur.QualitySteps = 4;
            }
            else
            {
                motionBlur.QualitySteps = 2;
            }

            var ampMotion = GetComponent<AmplifyMotionCamera>();
            if(ampMotion != null)
            {
                ampMotion.enabled = motionBlur.enabled;
            }
        }

        if (bloom != null)
        {
            // Disabled only switches the component off and keeps the last tuned parameters. Medium
            // and High differ only in downsample count, 4 versus 6.
            bloom.enabled = settings.Bloom > BloomQuality.Disabled;
            if (settings.Bloom == BloomQuality.Low)
            {
                bloom.MainThresholdSize = AmplifyBloom.MainThresholdSizeEnum.Quarter;
                bloom.BloomDownsampleCount = 3;
                bloom.LensGlareInstance.ApplyLensGlare = false;
                bloom.LensFlareInstance.ApplyLensFlare = false;
                bloom.ApplyLensDirt = false;
            }
            else if (settings.Bloom == BloomQuality.Medium)
            {
                bloom.MainThresholdSize = AmplifyBloom.MainThresholdSizeEnum.Half;
                bloom.LensGlareInstance.ApplyLensGlare = true;
                bloom.LensFlareInstance.ApplyLensFlare = true;
                bloom.ApplyLensDirt = true;
                bloom.BloomDownsampleCount = 4;
            }
            else if (settings.Bloom == BloomQuality.High)
            {
                bloom.MainThresholdSize = AmplifyBloom.MainThresholdSizeEnum.Half;
                bloom.LensGlareInstance.ApplyLensGlare = true;
                bloom.LensFlareInstance.ApplyLensFlare = true;
                bloom.ApplyLensDirt = true;
                bloom.BloomDownsampleCount = 6;
            }
        }

        // When temporal anti-aliasing is present it takes over, and clearing antiAliasing keeps
        // the other anti-aliasing component from being touched here.
        if(taa != null)
        {
            antiAliasing = null;
            taa.enabled = settings.AntiAlias;
        }
        if (antiAliasing != null)
        {
            antiAliasing.enabled = settings.AntiAlias;
        }

        if (dof != null)
        {
            dof.enabled = settings.DepthOfField > Config.DepthOfFieldLevel.Disabled;
            if (settings.DepthOfField == Config.DepthOfFieldLevel.High)
            {
                dof.settings.filteringQuality = DepthOfField.QualityPreset.High;
            }
            else
            {
                dof.settings.filteringQuality = DepthOfField.QualityPreset.Low;
            }
        }

        // The fade pass is created once, on the first call, and stays disabled until a fade value
        // above 0.001 turns it on.
        if (fade == null)
        {
            fade = this.gameObject.AddComponent<Postprocess>();
            fade.material = new Material(Shader.Find("Postprocess/Fade"));
            fade.enabled = false;
        }

        if (noise != null)
        {
            noise.SetInnerNoise(settings.FilmGrain);
        }

        // Downsampling renders at a fixed 1600x900. The highlighter camera gets its own downsample
        // component only when the main one is first created, so later calls add no second one.
        if (settings.Downsample)
        {
            if (downsample == null)
            {
                downsample = this.gameObject.AddComponent<CameraDownsampleEffect>();

                if(highlighter != null)
                {
                    var camHighlight = highlighter.GetComponent<Camera>();
                    var downHighlight = camHighlight.gameObject.AddComponent<CameraDownsampleEffect>();
                    downHighlight.Width = 1600;
                    downHighlight.Height = 900;
                    downHighlight.enabled = true;
                }
            }
            downsample.Width = 1600;
            downsample.Height = 900;
            downsample.enabled = true;
        }
        else if (downsample != null)
        {
            downsample.enabled = false;
        }
    }

    /// <summary>
    /// Builds QualityOptions from the global config and applies them, and the context menu entry
    /// runs the same rebuild from the editor. Each call resets Downsample to false and light
    /// reflections to true before the quality level can override them.
    /// </summary>
    [ContextMenu("Apply Settings")]
    public virtual void ApplySettings()
    {
        if(settings == null)
        {
            settings = new QualityOptions();
        }

        settings.LightReflections = true;
        settings.Downsample = false;

        // Quality levels 0 to 4 set reflections, motion blur, bloom and HDR, and screen-space
        // reflections stay off at every level. Any other value leaves those fields as the previous
        // call, or the defaults, set them.
        switch (Config.GlobalConfig.GraphicsConfig.Quality)
        {
            case 0:
                settings.Reflections = false;
                settings.MotionBlur = MotionBlurQuality.Disabled;
                settings.Bloom = BloomQuality.Disabled;
                settings.LightReflections = false;
                settings.HDR = false;
                break;
            case 1:
                settings.HDR = false;
                settings.Reflections = false;
                settings.MotionBlur = MotionBlurQuality.Disabled;
                settings.Bloom = BloomQuality.Low;
                break;
            case 2:
                settings.Reflections = false;
                settings.MotionBlur = MotionBlurQuality.Disabled;
                settings.Bloom = BloomQuality.Medium;
                settings.HDR = true;
                break;
            case 3:
                settings.HDR = true;
                settings.Reflections = false;
                settings.MotionBlur = MotionBlurQuality.Low;
                settings.Bloom = BloomQuality.Medium;
                break;
            case 4:
                settings.HDR = true;
                settings.Reflections = false;
                settings.MotionBlur = MotionBlurQuality.High;
                settings.Bloom = BloomQuality.High;
                break;
        }

        // These four come straight from the global config, whatever the quality level.
        settings.AmbientOcclusion = Config.GlobalConfig.Instance.AmbientOcclusion;
        settings.AntiAlias = Config.GlobalConfig.Instance.Antialiasing;
        settings.DepthOfField = Config.GlobalConfig.Instance.DepthOfField;
        settings.FilmGrain = Config.GlobalConfig.Instance.FilmGrain;

        ApplySettings(settings);
    }

    /// <summary>
    /// Re-reads the config and reapplies every effect.
    /// </summary>
    public void OnSettingsChanged()
    {
        ApplySettings();
    }

    /// <summary>
    /// Applies the preset stored at the HighlightTypes index and switches the highlight on. Objects
    /// with no HighlighterHelper in their hierarchy are ignored. The presets are built in Awake, so
    /// this needs Awake to have run.
    /// </summary>
    protected void EnableHighlight(GameObject go, HighlightTypes ht)
    {
        HighlighterHelper helper = go.GetComponentInChildren<HighlighterHelper>();
        if (helper != null)
        {
            helper.ApplyPreset(highlightPresets[(int)ht]);
            helper.On();
        }
    }

    /// <summary>
    /// Turns the object's highlight off by calling Off with 0; objects with no HighlighterHelper
    /// are ignored.
    /// </summary>
    protected void StopHighlight(GameObject go)
    {
        HighlighterHelper helper = go.GetComponentInChildren<HighlighterHelper>();
        if (helper != null)
        {
            helper.Off(0f);
        }
    }

    protected void StopAllHighlights()
    {
        HighlighterHelper.StopAllHighlights();
    }

    /// <summary>
    /// Highlighting renderer found under this camera in Start. It gets its own downsample component
    /// when downsampling is first switched on, and it is disabled when the stage ends.
    /// </summary>
    private HighlightingSystem.HighlightingRenderer highlighter;
    protected List<HighlighterHelper.HighlightPreset> highlightPresets;
    /// <summary>
    /// Builds 16 presets so that list index i holds the preset for HighlightTypes value i, which
    /// EnableHighlight relies on. A value with no case is added as a default-constructed preset.
    /// Flashing presets blink twice a second and last 2.5 or 5 seconds. Steady ones mostly expire
    /// after 0.5 seconds, except TotemGoal at 2.5 and TapeTransmitter and MonsterIncense at 30.
    /// </summary>
    protected virtual void Awake()
    {
        highlightPresets = new List<HighlighterHelper.HighlightPreset>();

        for (int i = 0; i < 16; ++i)
        {
            var preset = new HighlighterHelper.HighlightPreset();

            switch ((HighlightTypes)i)
            {
                case HighlightTypes.Interactable:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(0.5f, 1f, 1f);
                    preset.TurnOffAfterSecs = 0.5f;
                    break;
                case HighlightTypes.Survivor:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(0.5f, 1f, 1f);
                    preset.TurnOffAfterSecs = 0.5f;
                    break;
                case HighlightTypes.SurvivorMarked:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(1f, 0f, 1f);
                    preset.TurnOffAfterSecs = 0.5f;
                    break;
                case HighlightTypes.SurvivorNoise:
                    preset.EnableFlashing = true;
                    preset.Color = new Color(0.25f, 0.5f, 1f);
                    preset.FlashesPerSecond = 2;
                    preset.TurnOffAfterSecs = 5f;
                    break;
                case HighlightTypes.GhostNoise:
                    preset.EnableFlashing = true;
                    preset.Color = new Color(1f, 0f, 1f);
                    preset.FlashesPerSecond = 2;
                    preset.TurnOffAfterSecs = 5f;
                    break;
                case HighlightTypes.SurvivorDanger:
                    preset.EnableFlashing = true;
                    preset.Color = new Color(1f, 0f, 0f);
                    preset.FlashesPerSecond = 2;
                    preset.TurnOffAfterSecs = 2.5f;
                    break;

                case HighlightTypes.TotemRadar:
                    preset.EnableFlashing = true;
                    preset.Color = new Color(0.25f, 0.5f, 1f);
                    preset.FlashesPerSecond = 2;
                    preset.TurnOffAfterSecs = 2.5f;
                    break;

                case HighlightTypes.TotemGoal:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(1f, 1f, 1f);
                    preset.TurnOffAfterSecs = 2.5f;
                    break;

                case HighlightTypes.MonsterGoal:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(1f, 1f, 1f);
                    preset.TurnOffAfterSecs = 0.5f;
                    break;

                case HighlightTypes.MonsterTrap:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(1f, 0f, 1f);
                    preset.TurnOffAfterSecs = 0.5f;
                    break;

                case HighlightTypes.TotemPreview:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(0f, 1f, 0.25f);
                    preset.TurnOffAfterSecs = 0.5f;
                    break;

                case HighlightTypes.GhostSurvivorAlive:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(1f, 0.25f, 0f);
                    preset.TurnOffAfterSecs = 0.5f;
                    break;

                case HighlightTypes.GhostSurvivorDead:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(1f, 0.2f, 1f);
                    preset.TurnOffAfterSecs = 0.5f;
                    break;

                case HighlightTypes.GhostTotem:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(0f, 1f, 0.25f);
                    preset.TurnOffAfterSecs = 0.5f;
                    break;

                case HighlightTypes.TapeTransmitter:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(0.5f, 1f, 1f);
                    preset.TurnOffAfterSecs = 30f;
                    break;

                case HighlightTypes.MonsterIncense:
                    preset.EnableFlashing = false;
                    preset.Color = new Color(0f, 1f, 0.25f);
                    preset.TurnOffAfterSecs = 30f;
                    break;
            }

            highlightPresets.Add(preset);
        }
    }
    /// <summary>
    /// Tunes the highlighter's blur and hooks the local character's interactable changes and the
    /// stage-ended event when a stage with a local character exists. It then applies settings and
    /// starts a fade-in from full.
    /// </summary>
    public virtual void Start()
    {
        highlighter = GetComponentInChildren<HighlightingSystem.HighlightingRenderer>();
        if(highlighter != null)
        {
            highlighter.downsampleFactor = 1;
            highlighter.iterations = 2;
            highlighter.blurMinSpread = 0.7f;
            highlighter.blurSpread = 0f;
            highlighter.blurIntensity = 0.5f;
        }

        if (StageScript.HasInstance && StageScript.Instance.HasLocalCharacter)
        {
            var body = StageScript.Instance.LocalCharacter.GetComponentInChildren<CharacterBody>();
            body.OnInteractableChange += Body_OnInteractionChange;

            StageScript.Instance.OnStageEnded += Instance_OnStageEnded;
        }

        // Transparent objects are rendered with the unjittered projection matrix, so anti-aliasing
        // jitter does not shake them.
        GetComponent<Camera>().useJitteredProjectionMatrixForTransparentRendering = false;

        var ssao = GetComponent<SSAOPro>();
        if(ssao != null)
        {
            // Read before ApplySettings scales it for the lower AO level.
            defaultAORadius = ssao.Radius;
        }

        ApplySettings();

        // Starts at 1 and fades to 0; FadeIn's length works out to 1 × 1 = 1 second.
        fadeValue.x = 1f;
        FadeIn(1.0f);
    }

    /// <summary>
    /// Only the stage-ended handler is removed here.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (StageScript.HasInstance)
        {
            StageScript.Instance.OnStageEnded -= Instance_OnStageEnded;
        }
    }

    /// <summary>
    /// For survivor wins and disconnects, the blur waits until 5.5 seconds before the ending time
    /// and then grows over those last 5.5 seconds; with an ending time of 10 it waits 4.5 seconds.
    /// Other reasons blur across the whole ending time. Highlights are switched off either way.
    /// </summary>
    private void Instance_OnStageEnded(StageScript.EndStageReasons reason)
    {
        if (reason == StageScript.EndStageReasons.SurvivorsWon || reason == StageScript.EndStageReasons.Disconnected)
        {
            StartCoroutine(Coroutines.DelayTask(StageScript.EndingTime(StageScript.Instance.GameMode, reason) - 5.5f, DoBlur(5.5f)));
        }
        else
        {
            StartCoroutine(DoBlur(StageScript.EndingTime(StageScript.Instance.GameMode, reason)));
        }

        if(highlighter != null)
        {
            highlighter.enabled = false;
        }
    }

    /// <summary>
    /// Adds a new blur component at size 0, then ramps its blur size linearly from 0 to 5 over
    /// duration through Coroutines.LerpValue.
    /// </summary>
    private IEnumerator DoBlur(float duration)
    {
        var bo = this.gameObject.AddComponent<BlurOptimized>();
        bo.blurIterations = 2;
        bo.downsample = 0;
        bo.blurSize = 0f;
        bo.blurShader = Shader.Find("Hidden/FastBlur");

        yield return Coroutines.LerpValue(0, 5, (a) =>
        {
            bo.blurSize = a;
        }, Coroutines.LerpType.Linear, duration);
    }

    /// <summary>
    /// A null object means there is nothing to highlight. Otherwise the object gets the
    /// Interactable preset, which turns off after 0.5 seconds.
    /// </summary>
    private void Body_OnInteractionChange(GameObject obj)
    {
        if (obj != null)
        {
            EnableHighlight(obj, HighlightTypes.Interactable);
        }
    }

    /// <summary>
    /// Setting the value jumps the fade without animation and toggles the fade pass. It does not
    /// write the shader value; only UpdateFade does that.
    /// </summary>
    public float FadeValue
    {
        get
        {
            return fadeValue.x;
        }
        set
        {
            fadeValue.x = value;
            fade.enabled = fadeValue.x > 0.001f;
        }
    }

    /// <summary>
    /// Fades toward 0 from the current value, shortening the time in proportion to the distance
    /// left, with a 0.1-second floor: from 0.4 with length 2 it takes 0.8 seconds. A call during a
    /// running fade only retargets it, because the running loop reads the same fields.
    /// </summary>
    public void FadeIn(float length = 1.0f)
    {
        fadeLength = Math.Max(0.1f, length * fadeValue.x);
        startFadeTime = Time.time;
        fadeValue = new Vector3(fadeValue.x, fadeValue.x, 0f);

        if (fadeCoroutine == null)
        {
            fadeCoroutine = UpdateFade();
            StartCoroutine(fadeCoroutine);
        }
    }

    /// <summary>
    /// Stops the fade loop where it is, leaving the current value and the pass state unchanged.
    /// </summary>
    public void StopFade()
    {
        if(fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }

        fadeCoroutine = null;
    }

    /// <summary>
    /// Fades toward 1, with the time scaled by the distance left: from 0.25 with length 2 it takes
    /// 1.5 seconds, and from 1 the floor gives 0.1.
    /// </summary>
    public void FadeOut(float length)
    {
        fadeLength = Math.Max(0.1f, length * (1f - fadeValue.x));
        startFadeTime = Time.time;
        fadeValue = new Vector3(fadeValue.x, fadeValue.x, 1f);

        if(fadeCoroutine == null)
        {
            fadeCoroutine = UpdateFade();
            StartCoroutine(fadeCoroutine);
        }
    }

    /// <summary>
    /// Each frame squares the normalized elapsed time for an ease-in, lerps from y to z, writes the
    /// result to the global shader value and toggles the fade pass. Halfway through, 0.5 becomes
    /// 0.25, so a fade from 1 to 0 is at 0.75. Once x equals the target it writes the final value
    /// and clears the handle, so a later FadeIn or FadeOut can start a new loop.
    /// </summary>
    private IEnumerator UpdateFade()
    {
        while (fadeValue.x != fadeValue.z)
        {
            var fadeDelta = Mathf.Clamp01((Time.time - startFadeTime) / fadeLength);
            fadeDelta *= fadeDelta;
            fadeValue.x = Mathf.Lerp(fadeValue.y, fadeValue.z, fadeDelta);

            CameraFade.SetFade(FadeValue);
            fade.enabled = fadeValue.x > 0.001f;

            yield return null;
        }

        CameraFade.SetFade(FadeValue);
        fade.enabled = fadeValue.x > 0.001f;

        fadeCoroutine = null;
    }

    /// <summary>
    /// Does nothing in this class.
    /// </summary>
    public virtual void ResetEffects()
    {
    }
}
