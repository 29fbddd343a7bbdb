/*
 * Makes a glow material fade in for a local survivor as that survivor loses sanity and comes
 * closer, with a half-second burst at the starting intensity on each scare. Start deactivates the
 * object unless the stage is active and not ending and has a local character that is not the
 * monster; otherwise it subscribes to that survivor's scare event. doUpdate, overridden from the
 * DistanceBasedUpdate base, writes the _Intensity property scaled from its authored value.
 */
using UnityEngine;
using System.Collections;
using System;

[RequireComponent(typeof(Renderer))]
public class MonsterGlow : DistanceBasedUpdate
{
    /// <summary>
    /// Shader property ID, resolved once and shared by every instance.
    /// </summary>
    static int IntensityHash = 0;

    Material mat;

    float startIntensity;
    
    bool maxIntensity;

    SurvivorController survivor;

    static void CheckIntensity()
    {
        if (IntensityHash == 0)
        {
            IntensityHash = Shader.PropertyToID("_Intensity");
        }
    }

    void Awake()
    {
        CheckIntensity();
        var rend = GetComponent<Renderer>();
        // Renderer.material gives this renderer its own material instance, so intensity changes
        // stay local. The authored intensity is kept as the ceiling.
        mat = rend.material;
        startIntensity = mat.GetFloat(IntensityHash);
    }


    public void SetMaxIntensity()
    {
        mat.SetFloat(IntensityHash, startIntensity);
    }

    protected override float MaxDistance
    {
        get
        {
            return 30;
        }
    }

    void Start()
    {
        //In case we are not a survivor, disable this object.
        if (!BaseStageScript.HasInstance || StageScript.Instance.IsDisabled || !StageScript.Instance.HasLocalCharacter ||
            StageScript.Instance.LocalCharacter.IsMonster || StageScript.Instance.State == StageScript.StageState.Ending)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.AddComponent<HighlightingSystem.HighlighterBlocker>();
        FastUpdateRate = 1f / 30f;
        SlowUpdateRate = 0.2f;

        survivor = StageScript.Instance.LocalCharacter as SurvivorController;

        survivor.Data.OnScare += Data_OnScare;
    }

    void OnDestroy()
    {
        if (survivor != null)
        {
            survivor.Data.OnScare -= Data_OnScare;
        }
    }

    void Data_OnScare(bool shout)
    {
        if (!gameObject.activeInHierarchy)
            return;
        StartCoroutine(ScareCoroutine());       
    }

    /// <summary>
    /// For half a second doUpdate holds the starting intensity instead of using the sanity and
    /// distance formula.
    /// </summary>
    IEnumerator ScareCoroutine()
    {
        maxIntensity = true;
        mat.SetFloat(IntensityHash, startIntensity);
        yield return new WaitForSeconds(.5f);
        maxIntensity = false;
    }

    protected override void OnEnable()
    {
        EnableDistanceBasedUpdate = BaseStageScript.HasInstance && StageScript.Instance.HasLocalCharacter && 
            StageScript.Instance.LocalCharacter.IsSurvivor;

        base.OnEnable();
    }

    protected override float CalcDistanceProgress()
    {
        var dis = Mathf.Floor(base.CalcDistanceProgress());
        return dis;
    }

    protected override void doUpdate()
    {
        if (!BaseStageScript.HasInstance)
            return;

        if (maxIntensity)
        {
            mat.SetFloat(IntensityHash, startIntensity);
            return;
        }

        SurvivorController sc = StageScript.Instance.LocalCharacter as SurvivorController;

        // The distance factor is 1 up to 12 units and grows beyond that. Intensity is (1 - sanity
        // progress) * 1.1 divided by this factor, clamped to 0..1. Sanity progress 0.2 at 30 units
        // gives 0.88 / 2.5 = 0.352 of the start intensity.
        float dis = Mathf.Max(1, 1.25f * Vector3.Distance(sc.transform.position, transform.position) / 15f);
        float sanity = 1 - sc.Data.Sanity.Progress;
        float intensity = Mathf.Clamp01(sanity * 1.1f / dis);

        mat.SetFloat(IntensityHash, intensity * startIntensity);
    }
}
