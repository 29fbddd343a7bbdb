/*
 * Ritual item goal that belongs to a pentagram. Start scales its looping sound's audible range by
 * the local survivor's hearing, and Update keeps reapplying that scale while the sound plays. Pick
 * works only once: it reports the item's index to the pentagram, clears the goal, stops the sound
 * and hides the object. SetPentagram must run before Pick.
 */
using UnityEngine;

public class RitualItemInstance : GoalInstance
{
    private AudioSource audioLoop;
    private float maxDistance;
    private SurvivorController survivor;
    private int itemIndex;
    private RitualPentagramInstance pentagram;
    private bool picked;

    public override bool IsInteractable
    {
        get { return true; }
    }

    public override bool IsValidBotGoal { get { return true; } }

    // Use this for initialization
    void Start()
    {
        // When the local character is not a survivor the cast yields null, and the sound keeps its
        // authored range.
        survivor = StageScript.Instance.LocalCharacter as SurvivorController;

        AudioLoopHelper _loopHelper = GetComponentInChildren<AudioLoopHelper>();
        audioLoop = _loopHelper.GetComponent<AudioSource>();
        // The authored range is kept, so every rescale starts from it rather than compounding.
        maxDistance = audioLoop.maxDistance;

        if (survivor != null)
        {
            audioLoop.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * survivor.Data.Hearing;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (survivor != null && audioLoop.isPlaying)
        {
            audioLoop.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * survivor.Data.Hearing;
        }
    }

    public bool Pick()
    {
        if (picked)
            return false;

        pentagram.ItemPicked(itemIndex);
        picked = true;

        SetCleared();
        AudioLoopHelper _loopHelper = audioLoop.GetComponent<AudioLoopHelper>();
        _loopHelper.enabled = false;
        audioLoop.Stop();
        gameObject.SetActive(false);
        return true;
    }

    public override LandmarkGoalSpawns GoalType
    {
        get { return LandmarkGoalSpawns.Ritual_Item; }
    }

    public void Init(byte goalIndex, byte goalGroup, GoalVoiceList voiceList, byte subIndex)
    {
        base.Init(goalIndex, goalGroup, voiceList, subIndex);

    }

    public void SetPentagram(RitualPentagramInstance pentagram, int itemIndex)
    {
        this.pentagram = pentagram;
        this.itemIndex = itemIndex;
    }

    public RitualPentagramInstance Pentagram
    {
        get { return pentagram; }
    }

    /// <summary>
    /// Works like Pick but does not notify the pentagram, and it also disables this component.
    /// </summary>
    public override void Disable()
    {
        SetCleared();

        enabled = false;
        this.picked = true;
        AudioLoopHelper _loopHelper = audioLoop.GetComponent<AudioLoopHelper>();
        _loopHelper.enabled = false;
        audioLoop.Stop();
        gameObject.SetActive(false);
    }
}
