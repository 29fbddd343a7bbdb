/*
 * Drives a readable book goal. Start ties the book's sound range to the local survivor's hearing,
 * and Update keeps that range current every frame. Read clears the goal and silences the book,
 * then either shows ActiveFX for the target book or fades any other book out. The five-argument
 * Init must be used, because it is the only path that sets isTarget. StartedReading plays the
 * opening animation only the first time it is called.
 */
using Lorrevia.Utils;
using System;
using System.Collections;
using UnityEngine;

public class BookInstance : GoalInstance
{

    public ParticleSystem AliveParticles;
    public GameObject ActiveFX;
    public GameObject InteractFxPrefab;

    private AudioSource audio;
    /// <summary>
    /// Holds the AudioSource's own range, read once in Start. Start and Update both scale from this
    /// value, so the factor is never applied on top of itself.
    /// </summary>
    private float maxDistance;

    private SurvivorController survivor;
    private bool isTarget;
    /// <summary>
    /// Makes StartedReading play the animation only once.
    /// </summary>
    private bool previouslyRead;

    public override bool IsInteractable
    {
        get
        {
            return true;
        }
    }

    public override bool IsValidBotGoal
    {
        get
        {
            return true;
        }
    }

    public bool IsTarget
    {
        get
        {
            return this.isTarget;
        }
    }

    private void Start()
    {
        // If the local character is not a survivor, the component disables itself, so Update does
        // no work for that player.
        this.survivor = StageScript.Instance.LocalCharacter as SurvivorController;
        this.audio = base.GetComponentInChildren<AudioSource>();
        this.maxDistance = this.audio.maxDistance;

        if (this.survivor != null)
        {
            // Example: a base range of 20, a hearing factor of 1.5 and Hearing 2 give a range of
            // 60.
            this.audio.maxDistance = this.maxDistance * GameGlobals.GetSurvivorHearingFactor((float)this.survivor.Data.Exploration) * (float)this.survivor.Data.Hearing;
        }
        else
        {
            base.enabled = false;
        }
        if (this.ActiveFX != null)
        {
            this.ActiveFX.SetActive(false);
        }
    }

    public void StartedReading(SurvivorData survivor)
    {
        if (!this.previouslyRead)
        {
            this.previouslyRead = true;
            if (base.gameObject != null)
            {
                SimpleAnimation componentInChildren = base.gameObject.GetComponentInChildren<SimpleAnimation>();
                if (componentInChildren != null)
                {
                    componentInChildren.Play(false, true);
                }
            }
        }
    }

    private void Update()
    {
        if (this.survivor == null)
        {
            base.enabled = false;
        }
        else
        {
            // Recomputed every frame, so changes to the survivor's Exploration or Hearing take
            // effect at once.
            this.audio.maxDistance = this.maxDistance * GameGlobals.GetSurvivorHearingFactor((float)this.survivor.Data.Exploration) * (float)this.survivor.Data.Hearing;
        }
    }

    public bool Read()
    {
        SetCleared();
        AudioLoopHelper s = audio.GetComponent<AudioLoopHelper>();
        s.enabled = false;
        this.audio.Stop();
        if (this.AliveParticles != null)
        {
            this.AliveParticles.Stop();
            Light componentInChildren = this.AliveParticles.GetComponentInChildren<Light>();
            if (componentInChildren != null)
            {
                componentInChildren.enabled = false;
            }
        }
        if (this.InteractFxPrefab != null)
        {
            // The interaction effect is spawned at the book's position without a parent, so it
            // stays in the scene after FailCutscene deactivates the book.
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.InteractFxPrefab);
            gameObject.transform.position = base.transform.position;
        }
        if (this.isTarget)
        {
            if (this.ActiveFX != null)
            {
                this.ActiveFX.SetActive(true);
            }
        }
        else
        {
            base.StartCoroutine(this.FailCutscene());
        }
        // Tells the caller whether this was the target book; a non-target book has already started
        // fading out.
        return this.isTarget;
    }

    public override LandmarkGoalSpawns GoalType
    {
        get
        {
            return LandmarkGoalSpawns.Books;
        }
    }

    private IEnumerator FailCutscene()
    {
        // Waits one frame before the fade begins.
        yield return null;
        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        float startTime = Time.time;
        Color col = Color.white;
        while (Time.time - startTime < 1.5f)
        {
            // Alpha falls linearly from 1 to 0 over 1.5 seconds; at 0.75 s it is 0.5. Writing
            // through renderer.material gives each renderer its own material instance, so objects
            // sharing the material do not fade.
            col.a = 1-Mathf.Clamp01((Time.time - startTime) / 1.5f);
            foreach (MeshRenderer r in renderers)
            {
                r.material.color = col;
            }
            yield return null;
        }
        // Once fully transparent, the book is deactivated rather than destroyed.
        gameObject.SetActive(false);
        yield break;
    }

    public void Init(byte goalIndex, byte goalGroup, GoalInstance.GoalVoiceList voiceList, byte subIndex, bool isTarget)
    {
        // The base Init runs first, then the target flag is stored.
        this.Init(goalIndex, goalGroup, voiceList, subIndex);
        this.isTarget = isTarget;
    }

}
