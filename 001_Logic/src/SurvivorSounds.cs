/*
 * Plays a survivor's voice and loop sounds in response to events from the survivor's controller,
 * from its data and from stage chat. Start finds the controller and subscribes only when a stage
 * exists. It also adds extra AudioSources: a 3D breath loop, a heartbeat loop for the local
 * survivor only, and a non-spatial terror loop only for the local survivor when the monster has
 * the Terror power. Each one-shot sound first sets the main source's hearing distance through
 * SetAudioDistance, which scales it by the Hearing of the local survivor when the local character
 * is one. Update fades the loops each frame from stamina, tiredness, sanity loss and the marked
 * flag, and starts or stops them around a volume of 0.01.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SurvivorSounds : MonoBehaviour
{
    public AudioClip[] Cough;
    public AudioClip[] Strangled;
    public AudioClip[] Scream;
    public AudioClip[] Shout;
    public AudioClip[] GhostShout;
    public AudioClip[] Pickup;
    public AudioClip[] Emote;
    public AudioClip[] GhostEmote;
    public AudioClip[] Contextual;

    public AudioClip BreathLoop;
    AudioSource breathSource;
    private const float StaminaBreathVolume = 0.7F;
    private const float TirednessBreathVolume = 0.5F;

    public AudioClip HeartbeatLoop;
    AudioSource heartSource;

    public AudioClip TerrorLoop;
    AudioSource terrorSource;
    float terrorSourceVel;

    AudioSource audio;
    SurvivorController controller;

    private float lastCoughTime;

    private const float PitchVariation = 0.05F;

    void Start()
    {
        audio = GetComponent<AudioSource>();

        // Without a stage there is no controller and no subscription, and Update then returns
        // early, so the breath source created below is never driven.
        if (BaseStageScript.HasInstance)
        {
            controller = NGUITools.FindInParents<SurvivorController>(transform.parent.gameObject);
            controller.Data.Stamina.OnEmpty += Stamina_OnEmpty;
            controller.Data.OnScare += Data_OnScare;
            controller.Data.OnCaught += Data_OnCaught;
            controller.Data.OnShout += Data_OnShout;
            controller.Data.OnForcedToRunForward += Data_OnForcedToRunForward;
            controller.Data.OnDie += Data_OnDie;
            controller.OnInteract += OnInteract;
            controller.Data.OnDropConsumibleItem += Data_OnDropConsumibleItem;
            controller.Data.OnCrazy += Data_OnCrazy;
            StageScript.Instance.OnQuickChatReceived += Instance_OnQuickChatReceived;
            StageScript.Instance.OnContextualChatReceived += Instance_OnContextualChatReceived;

            MonsterPowerIndices pow;
            // The terror loop exists only for the local survivor, and only when the monster's
            // definition has the Terror power.
            if (StageScript.Instance.Monster != null && TerrorLoop != null && controller.IsLocal && StageScript.Instance.Monster.Data.CharacterDefinition.GetPower(MonsterPowers.Terror, out pow))
            {
                terrorSource = gameObject.AddComponent<AudioSource>();
                terrorSource.clip = TerrorLoop;
                // A spatial blend of zero makes the loop play as 2D. It starts silent and Update
                // fades it in.
                terrorSource.spatialBlend = 0F;
                terrorSource.dopplerLevel = 0F;
                terrorSource.volume = 0F;
                terrorSource.loop = true;

                terrorSource.minDistance = 1F;
                terrorSource.maxDistance = 10F;
                terrorSource.rolloffMode = AudioRolloffMode.Linear;

                // Every added source shares the main source's mixer group.
                terrorSource.outputAudioMixerGroup = audio.outputAudioMixerGroup;
            }
        }

        if (BreathLoop != null)
        {
            breathSource = gameObject.AddComponent<AudioSource>();

            breathSource.volume = StaminaBreathVolume;
            breathSource.clip = BreathLoop;
            breathSource.spatialBlend = 1F;
            breathSource.dopplerLevel = 0F;
            breathSource.loop = true;

            breathSource.minDistance = 1F;
            breathSource.maxDistance = 10F;
            breathSource.rolloffMode = AudioRolloffMode.Linear;

            breathSource.outputAudioMixerGroup = audio.outputAudioMixerGroup;
        }

        // The controller is null when no stage exists, so this check also keeps the heartbeat out
        // of play outside a stage.
        if (HeartbeatLoop != null && controller != null && controller.IsLocal)
        {
            heartSource = gameObject.AddComponent<AudioSource>();

            heartSource.clip = HeartbeatLoop;
            heartSource.spatialBlend = 1F;
            heartSource.dopplerLevel = 0F;
            heartSource.loop = true;

            heartSource.minDistance = 1F;
            heartSource.maxDistance = 10F;
            heartSource.rolloffMode = AudioRolloffMode.Linear;

            heartSource.outputAudioMixerGroup = audio.outputAudioMixerGroup;
        }

        // Starting the timer here makes the breath loop fade in over the first second, because
        // Update scales it by the time since lastCoughTime.
        lastCoughTime = Time.time;
    }

    void Instance_OnContextualChatReceived(EntityController controller, ContextualTypes type, MonoBehaviour script)
    {
        // Stage chat events arrive for every character, so each instance reacts only to its own
        // controller.
        if (this.controller != controller)
            return;

        // The switch below indexes Contextual[0] to Contextual[2], so with fewer than three clips
        // no sound plays.
        if (Contextual == null || Contextual.Length < 3)
            return;

        if (MilkNetworkManager.singleton != null)
        {
            MilkNetworkPlayerBehaviour playerBehaviour = MilkNetworkManager.singleton.GetPlayerFromSlot(controller.PlayerSlot);
            if (playerBehaviour != null)
            {
                // Chat from a player muted at the Voice level or beyond is not played.
                if (playerBehaviour.Muted >= MilkNetworkPlayerBehaviour.MuteLevels.Voice)
                    return;
            }
        }

        SetAudioDistance(15F);

        if (!this.controller.Data.IsAlive)
        {
            // A dead survivor plays a ghost emote whatever the message type.
            AudioGroup.Play(audio, GhostEmote, RandomPitch);
            return;
        }

        switch (type)
        {
            case ContextualTypes.Goal:
            case ContextualTypes.Consumible:
            case ContextualTypes.Battery:
            case ContextualTypes.FinaleKey:
            case ContextualTypes.TapeNear:
                AudioGroup.Play(audio, Contextual[0], RandomPitch);
                break;
            case ContextualTypes.CoverMe:
                AudioGroup.Play(audio, Contextual[1], RandomPitch);
                break;
            case ContextualTypes.Special:
            case ContextualTypes.Totem:
                AudioGroup.Play(audio, Contextual[2], RandomPitch);
                break;
        }
    }

    void Instance_OnQuickChatReceived(EntityController controller, int msg)
    {
        if (this.controller != controller)
            return;

        // msg indexes Emote directly, so out-of-range values are dropped, and this check happens
        // before the ghost emote for dead survivors as well.
        if (msg < 0 || msg >= Emote.Length)
            return;

        SetAudioDistance(15F);

        if (!this.controller.Data.IsAlive)
        {
            AudioGroup.Play(audio, GhostEmote, RandomPitch);
            return;
        }

        AudioGroup.Play(audio, Emote[msg], RandomPitch);
    }

    void Data_OnForcedToRunForward(float duration)
    {
        SetAudioDistance(50F);
        AudioGroup.Play(audio, Scream, RandomPitch, true);
    }

    void Data_OnDropConsumibleItem(ConsumibleItems arg1, bool manuallyDropped)
    {
        if (manuallyDropped)
        {
            SetAudioDistance(10F);
            AudioGroup.Play(audio, Pickup);
        }
    }

    IEnumerator doCaught()
    {
        while (controller.Data.State == SurvivorData.SurvivorStates.Caught)
        {
            // The int overload of Random.Range excludes its maximum, so each wait is 3, 4, 5 or 6
            // seconds.
            yield return new WaitForSeconds(UnityEngine.Random.Range(3, 7));

            SetAudioDistance(10);
            // Strangled clips are preferred, and Cough is the fallback when none are set.
            if(Strangled != null && Strangled.Length > 0)
                AudioGroup.Play(audio, Strangled, RandomPitch);
            else
                AudioGroup.Play(audio, Cough, RandomPitch);
        }
    }

    void SetAudioDistance(float distance)
    {
        if (BaseStageScript.HasInstance)
        {
            if (StageScript.Instance.LocalCharacter is SurvivorController)
            {
                // A distance of 50 with the local survivor's Hearing at 1.2 gives a maxDistance of
                // 60 and a minDistance of 7.2; when the local character is not a survivor, the
                // distance is used unscaled.
                distance *= ((SurvivorController)StageScript.Instance.LocalCharacter).Data.Hearing;
            }
        }

        audio.maxDistance = distance;
        audio.minDistance = distance * 0.12F;
    }

    void Data_OnCrazy()
    {
        SetAudioDistance(50F);
        AudioGroup.Play(audio, Scream, RandomPitch, true);
    }

    void Data_OnShout(bool isGhost, bool penalty)
    {
        SetAudioDistance(50F);

        if (isGhost)
        {
            // Ghost shouts are not played when the local character is the monster.
            if (StageScript.Instance.LocalCharacter.IsMonster)
                return;

            AudioGroup.Play(audio, GhostShout);
        }
        else
        {
            AudioGroup.Play(audio, Shout, RandomPitch, true);
        }
    }

    void OnInteract()
    {
        SetAudioDistance(10F);
        AudioGroup.Play(audio, Pickup);
    }

    void Data_OnScare(bool shout)
    {
        if (shout)
        {
            SetAudioDistance(50F);
            AudioGroup.Play(audio, Scream, RandomPitch, true);
        }
    }

    void Data_OnCaught()
    {
        SetAudioDistance(50F);
        AudioGroup.Play(audio, Scream, RandomPitch, true);

        StartCoroutine(doCaught());
    }

    void Data_OnDie()
    {
        SetAudioDistance(50F);
        AudioGroup.Play(audio, Scream, RandomPitch, true);
    }

    void Stamina_OnEmpty(float val)
    {
        SetAudioDistance(10F);
        AudioGroup.Play(audio, Cough, RandomPitch, true);
        // Puts lastCoughTime two seconds in the future, so Update holds the breath loop silent for
        // two seconds after the cough and then fades it back in over one second.
        lastCoughTime = Time.time + 2F;
    }

    float RandomPitch
    {
        get
        {
            // Gives a pitch between 0.95 and 1.05.
            return 1F + UnityEngine.Random.Range(-0.05F, PitchVariation);
        }
    }

    void Update()
    {
        if (!BaseStageScript.HasInstance)
            return;

        if (breathSource != null)
        {
            if (controller.Data.State == SurvivorData.SurvivorStates.Caught)
            {
                breathSource.volume = 0;
            }
            else
            {
                // Breathing grows louder as stamina drops and as tiredness rises. With a stamina
                // Progress of 0.5 and a Tiredness of 0, SmoothStep(0.7, 0, 0.5) gives 0.35, and
                // the sum is clamped to the range 0 to 1.
                breathSource.volume = Mathf.Clamp01(Mathf.SmoothStep(StaminaBreathVolume, 0, controller.Data.Stamina.Progress) + Mathf.SmoothStep(0, TirednessBreathVolume, controller.Data.Tiredness));
                breathSource.volume *= Mathf.Clamp01(Time.time - lastCoughTime);
            }

            // Death silences breathing last, overriding the rules above.
            if (!controller.Data.IsAlive)
                breathSource.volume = 0;

            // Above 0.01 a stopped loop restarts with a fresh random pitch, and at or below 0.01 a
            // playing loop stops.
            if (breathSource.volume > 0.01 && !breathSource.isPlaying)
            {
                breathSource.pitch = RandomPitch;
                breathSource.Play();
            }
            else if (breathSource.volume <= 0.01f && breathSource.isPlaying)
            {
                breathSource.Stop();
            }
        }

        if (terrorSource != null)
        {
            if (controller.Data.State == SurvivorData.SurvivorStates.Caught || !controller.Data.IsAlive)
            {
                terrorSource.volume = 0;
            }
            else
            {
                // SmoothDamp moves toward full volume while extra sanity is being lost and back to
                // zero otherwise, with a smooth time of 1.5 seconds, and terrorSourceVel carries
                // the velocity between frames.
                terrorSource.volume = Mathf.SmoothDamp(terrorSource.volume, controller.Data.IsLosingAdditionalSanity ? 1 : 0,
                    ref terrorSourceVel, 1.5F);
            }

            if (terrorSource.volume > 0.01f)
            {
                if (!terrorSource.isPlaying)
                {
                    terrorSource.Play();
                }
            }
            else
            {
                if (terrorSource.isPlaying)
                {
                    terrorSource.Stop();
                }
            }
        }

        if (heartSource != null)
        {
            // Each frame closes a fraction deltaTime*5 of the gap toward 1 while marked and toward
            // 0 otherwise, which is about 8% per frame at 60 frames per second.
            heartSource.volume = Mathf.Lerp(heartSource.volume, controller.Data.IsMarked ? 1 : 0, Time.deltaTime * 5F);

            if (heartSource.volume > 0.01 && !heartSource.isPlaying)
            {
                // Uses the same pitch range as RandomPitch.
                heartSource.pitch = 1F + UnityEngine.Random.Range(-0.05F, PitchVariation);
                heartSource.Play();
            }
            else if (heartSource.volume <= 0.01f && heartSource.isPlaying)
            {
                heartSource.Stop();
            }
        }
    }
}
