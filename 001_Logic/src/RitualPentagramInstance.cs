/*
 * Drives a ritual goal in which a set of floating pieces (six are expected) is revealed one per
 * ItemPicked call, and the goal unlocks once the required count is reached. Init supplies the
 * pickup items and must run before Start. Start binds each item to this pentagram by index, hides
 * the first required-count pieces and lights the shared material. ItemPicked counts pickups and
 * reveals pieces until the goal unlocks. Interact or RitualFinished then clear the goal.
 * RitualFinished also silences the loop, resets the pieces, darkens the material and disables
 * Update.
 */
using Lorrevia;
using Lorrevia.Utils;
using UnityEngine;
using System.Collections.Generic;

public class RitualPentagramInstance : GoalInstance
{
    public GameObject[] RitualItems;
    public GameObject ActiveFX;
    public GameObject InteractionFX;
    public GameObject ReadyFX;
    public GameObject  ProgressSound;
    private AudioSource audioLoop;
    private AudioGroup progressAudioGroup;
    /// <summary>
    /// Unscaled audio range read once in Start. Every rescale starts from this value, so the
    /// hearing factor is never applied twice.
    /// </summary>
    private float maxDistance;
    private SurvivorController survivor;

    /// <summary>
    /// Pickup items passed in by Init. Start gives each its index through SetPentagram, and all of
    /// them are disabled once the goal unlocks.
    /// </summary>
    private List<RitualItemInstance> items;
    private int itemsPicked;
    private bool unlocked;
    private Material mainMat;
    private float allowedInteractionTime;

    public override bool IsInteractable
    {
        get { return unlocked; }
    }

    public override bool IsValidBotGoal
    {
        get { return unlocked; }
    }

    public override LandmarkGoalSpawns GoalType
    {
        get { return LandmarkGoalSpawns.Ritual_Portal; }
    }

    public int ItemsPicked
    {
        get { return itemsPicked; }
    }

    public bool Unlocked
    {
        get { return unlocked; }
    }
 
    void Start()
    {
        if (RitualItems == null || RitualItems.Length != 6) {
            Debug.LogWarning("Ritual pieces link are different than 6!");
        }

        survivor = StageScript.Instance.LocalCharacter as SurvivorController;
        AudioLoopHelper audioHelper = GetComponentInChildren<AudioLoopHelper>();
        this.audioLoop = audioHelper.GetComponent<AudioSource>();
        this.maxDistance = audioLoop.maxDistance;

        if (survivor != null) {
            // The range is the base range times the hearing factor times the survivor's Hearing.
            // For example, base 20, factor 1.5 and Hearing 2 give 60. Update repeats this while
            // the loop plays, so stat changes are picked up.
            audioLoop.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * (float)survivor.Data.Hearing;        
        }

        for (int i = 0; i < items.Count; i++)
        {
            items[i].SetPentagram(this, i);
        }

        // Hides as many pieces as the required count for the starting survivor count. ItemPicked
        // reveals them again one per pickup, so the pieces show progress.
        for (int i = 0; i < GameGlobals.Goals_RitualItemsRequired(StageScript.Instance.InitialSurvivorCount); ++i)
        {
            RitualItems[i].SetActive(false);
        }

        if (RitualItems != null && RitualItems.Length > 0)
        {
            // The material is shared, so changing its emission affects every renderer using it,
            // not just this piece. The piece is hidden above, so inactive children are searched too.
            Renderer rend = RitualItems[0].GetComponentInChildren<Renderer>(true);
            mainMat = rend.sharedMaterial;
            mainMat.SetColor(CombinationLockInstance.EmissionID, new Color(2f, 2f, 2f));
        }

        if (ActiveFX != null) {
            ActiveFX.SetActive(true);
        }

        if (ReadyFX != null) {
            ReadyFX.SetActive(false);
        }

        if (ProgressSound != null) {
            progressAudioGroup = ProgressSound.GetComponent<AudioGroup>();
        }
    }

    public float AllowedInteractionTime
    {
        get { return allowedInteractionTime; }
    }

    public void ItemPicked(int buttonIndex)
    {
        // Pickups after unlocking are ignored, so itemsPicked stops at the required count.
        if (unlocked) {
            return;
        }
       
        itemsPicked ++;
        // Only the first hidden piece in array order is revealed, matching the order in which
        // Start hid them.
        foreach (GameObject item in RitualItems)
        {
            if (!item.activeSelf) {
                item.SetActive(true);
                
                if (progressAudioGroup != null) {
                    progressAudioGroup.Play();
                }

                break;
            }
        }

        // An equality test unlocks exactly once, on the pickup that reaches the count. With 4
        // required, the fourth call unlocks and later calls return at the unlocked check.
        if (itemsPicked == GameGlobals.Goals_RitualItemsRequired(StageScript.Instance.InitialSurvivorCount))
        {
            unlocked = true;
            if (ReadyFX != null) {
                ReadyFX.SetActive(true);
            }
            if (ActiveFX != null) {
                Light light = ActiveFX.GetComponentInChildren<Light>();
                if (light != null) {
                    light.range *= 3f;
                }
            }

            foreach (RitualItemInstance item in items)
            {
                if (item == null) continue;
                item.Disable();
            }
        }
    }

    public void StartedRitual(SurvivorData survivor)
    {

    }

    public void RitualFinished()
    {
        SetCleared();
        AudioLoopHelper audioHelper = audioLoop.GetComponent<AudioLoopHelper>();
        audioHelper.enabled = false;
        audioLoop.Stop();
    
        // Update stops animating once the goal is cleared and this component is disabled, so each
        // piece's transform goes through SceneUtils.Reset here.
        foreach (GameObject item in RitualItems)
        {
            Lorrevia.Utils.SceneUtils.Reset(item.transform);
        }

        if (ActiveFX != null) {
            ActiveFX.SetActive(false);
        }

        if (ReadyFX != null) {
            ReadyFX.SetActive(false);
        }

        // Disabling stops Update, so neither the audio range nor the pieces change after this.
        this.enabled = false;

        // Reverses the emission set in Start on the shared material, darkening every renderer that
        // uses it.
        mainMat.SetColor(CombinationLockInstance.EmissionID, Color.black);
        if (InteractionFX != null)
        {
            InteractionFX.SetActive(true);
            ParticleGroup pGroup = InteractionFX.GetComponent<ParticleGroup>();
            pGroup.Play();
        }
    }

    void Update()
    {
        if (survivor != null && audioLoop.isPlaying) {
            audioLoop.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * (float)survivor.Data.Hearing;
        }

        for (int i = 0; i < RitualItems.Length && !IsCleared; ++i)
        {
            GameObject item = RitualItems[i];
            if (item.activeSelf)
            {
                // Each piece bobs between heights 0.106 and 0.134 and tilts up to 5 degrees about
                // X and Z. The per-index phase offsets keep neighbouring pieces out of step.
                item.transform.localPosition = new Vector3(0f, 0.12f + 0.014f*Mathf.Sin(Time.time*2f + i*2.317f), 0f);
                item.transform.localRotation = Quaternion.AngleAxis(5f*Mathf.Sin(Time.time*3.92f + i*4.273f), Vector3.right) *
                                               Quaternion.AngleAxis(5f*Mathf.Sin(Time.time*4.153f - i*2.273f), Vector3.forward);
            }
        }
    }

    public bool CanBeInteracted
    {
        // Unlike IsInteractable, this also turns false once the goal is cleared.
        get { return !IsCleared && unlocked; }
    }

    public void Interact()
    {
        if (audioLoop != null) {
            // Deactivating the loop's GameObject silences it, and Update then stops rescaling
            // because the source is no longer playing.
            audioLoop.gameObject.SetActive(false);
        }

        SetCleared();
    }

    public void Init(byte goalIndex, byte goalGroup, GoalVoiceList voiceList, byte subIndex, List<RitualItemInstance> items)
    {
        // Start iterates items, so this must run before this component's Start.
        this.Init(goalIndex, goalGroup, voiceList, subIndex);
        this.items = items;
    }

    
}
