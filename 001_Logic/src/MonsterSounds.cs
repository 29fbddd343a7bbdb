/*
 * Drives the monster's sounds. Start finds the MonsterData of the parent MonsterController and
 * subscribes handlers to its events. Start also builds a separate positional source when the
 * viewer is a survivor, and a 2D terror source when this monster is locally controlled. Update
 * fades a stun loop in while the monster is dizzy or flashed, and plays random clips on a timer.
 * It also fades the terror loop in while any survivor is losing extra sanity. Three timing fields,
 * lastSeenTime, lastRandomAudio and nextRandomInterval, are shared by Update and the event
 * handlers, so handlers can reschedule, force or suppress the next random clip.
 */
using System.Collections;
using Lorrevia.Utils;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class MonsterSounds : MonoBehaviour
{
    public AudioSource StunLoop;
    float baseStunLoopVolume;
    public AudioClip[] RoamingSounds;
    public AudioClip[] DizzySounds;
    public AudioClip[] InvisibleSounds;
    public AudioMixerGroup RoamingGroup;

    /// <summary>
    /// Holds one clip per MonsterPowerIndices value 0..3 and is filled in Start. A null slot means
    /// no sound plays for that power on this client.
    /// </summary>
    AudioClip[] PowerSounds = new AudioClip[4];

    AudioSource audio;
    GameObject roamingGO;
    AudioSource roamingAudio;

    private MonsterData data;

    /// <summary>
    /// Random clips are allowed only while fewer than this many seconds have passed since
    /// lastSeenTime.
    /// </summary>
    private const float NoisyTime = 30.0f;
    private float lastSeenTime;
    private float lastRandomAudio;
    /// <summary>
    /// This is the wait in seconds after lastRandomAudio before Update may play the next random
    /// clip. It is rerolled each time a clip plays.
    /// </summary>
    private float nextRandomInterval;

    private void OnDestroy()
    {
        if (this.data == null) return;
        this.data.OnFlashed -= this.OnFlashed;
        this.data.OnSetInvisible -= this.OnSetInvisible;
    }

    private bool localIsSurvivor;

    private void Start()
    {
        this.controller = StageScript.Instance.Monster;
        // At Time.time 0 the gap is 0 - (-30) = 30, which is not under NoisyTime. So random clips
        // stay off until the stun loop first targets an audible volume.
        this.lastSeenTime = -NoisyTime;
        if (this.StunLoop != null)
        {
            this.baseStunLoopVolume = this.StunLoop.volume;
            // The loop starts silent and stopped; Update lerps it up when needed.
            this.StunLoop.volume = 0;
        }
        this.audio = this.GetComponent<AudioSource>();
        nextRandomInterval = 20.0f;
        // The positional roaming source is created only when there is no stage, or when the local
        // player is a survivor. Update moves it before each play. It copies the main source's
        // distance and rolloff so the falloff matches.
        if (!BaseStageScript.HasInstance || (StageScript.Instance.HasLocalCharacter && StageScript.Instance.LocalCharacter.IsSurvivor))
        {
            roamingGO = new GameObject("Monster Roaming SFX");
            roamingAudio = roamingGO.AddComponent<AudioSource>();
            roamingAudio.spatialBlend = 1.0f;
            roamingAudio.outputAudioMixerGroup = RoamingGroup;
            roamingAudio.minDistance = this.audio.minDistance;
            roamingAudio.maxDistance = this.audio.maxDistance;
            roamingAudio.rolloffMode = this.audio.rolloffMode;
        }

        // This walks up from the parent, so this object must have a parent under a
        // MonsterController.
        this.data = NGUITools.FindInParents<MonsterController>(this.transform.parent.gameObject).Data;
        this.data.OnFlashed += this.OnFlashed;
        this.data.OnSetInvisible += this.OnSetInvisible;
        this.data.OnTeleport += this.OnTeleport;
        this.data.OnUsePower += this.OnUsePower;
        this.data.OnCatchSurvivor += this.Data_OnCatchSurvivor;

        localIsSurvivor = StageScript.Instance.HasLocalCharacter && StageScript.Instance.LocalCharacter.IsSurvivor;

        // Survivors hear the stun loop only within 30% of its range, so a maxDistance of 50
        // becomes 15.
        if (StunLoop != null && localIsSurvivor)
        {
            StunLoop.maxDistance *= 0.3f;
        }
        else if (StunLoop != null)
        {
            StunLoop.volume *= 0.7f;
        }

        MonsterPowerSounds sounds = Resources.Load<MonsterPowerSounds>(MonsterPowerSounds.ResourcePath);
        // A power's clip is kept only when this monster is controlled here, or when the sound
        // asset marks that power as audible to survivors.
        for (int i = 0; i < PowerSounds.Length; i++)
        {
            PowerSounds[i] = null;
            var power = data.GetPower((MonsterPowerIndices)i);
            if (data.Controller.IsLocal || sounds.IsAudioPlayedForSurvivors(power))
            {
                this.PowerSounds[i] = sounds.GetAudio(power);
            }
        }

        MonsterPowerIndices index;
        // The terror loop is added only for the local monster whose character definition has the
        // Terror power. It is a silent, looping, 2D source, and Update fades it.
        if (StageScript.Instance.Monster != null &&
            TerrorLoop != null &&
            controller.IsLocal &&
            StageScript.Instance.Monster.Data.CharacterDefinition.GetPower(MonsterPowers.Terror, out index))
        {
            terrorSource = gameObject.AddComponent<AudioSource>();
            terrorSource.clip = TerrorLoop;
            terrorSource.spatialBlend = 0;  // 2D audio
            terrorSource.dopplerLevel = 0;
            terrorSource.volume = 0;
            terrorSource.loop = true;
            terrorSource.minDistance = 1;
            terrorSource.maxDistance = 10;
            terrorSource.rolloffMode = AudioRolloffMode.Linear;
            terrorSource.outputAudioMixerGroup = RoamingGroup;
        }
    }

    /// <summary>
    /// While the monster stays in Catch, this plays a roaming clip every 3, 4 or 5 seconds (the int
    /// overload of Range excludes 6). It stamps lastRandomAudio so Update's timer does not also
    /// fire. The state is checked before each wait, not after it.
    /// </summary>
    private IEnumerator doCatch()
    {
        while (data.State == MonsterData.MonsterStates.Catch)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(3, 6));
            this.lastRandomAudio = Time.time;
            AudioGroup.Play(this.audio, this.RoamingSounds);
        }
    }

    private void Data_OnCatchSurvivor(SurvivorData obj, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState)
    {
        AudioGroup.Play(this.audio, this.DizzySounds);
        StartCoroutine(doCatch());
    }

    private void OnUsePower(MonsterPowerIndices index, MonsterPowers obj)
    {
        // The enum index selects the slot directly; a null slot is skipped.
        var clip = this.PowerSounds[(int)index];
        if (clip != null) SceneUtils.PlaySound(clip, true);
    }

    private void OnTeleport(MonsterData.TeleportReason reason)
    {
        // A teleport closes the noisy window until the stun loop is next audible.
        lastSeenTime = -NoisyTime;
        if (reason == MonsterData.TeleportReason.Assault || reason == MonsterData.TeleportReason.SwitchPlaces)
            AudioGroup.Play(this.audio, this.InvisibleSounds);
    }

    private void OnSetInvisible(bool invisibleEnabled)
    {
        if (!BaseStageScript.HasInstance) return;
        if (!StageScript.Instance.HasLocalCharacter) return;
        // Non-monster viewers hear this only when invisibility turns off. The monster's own player
        // hears it both ways. The next random clip is then pushed 6 to 29 seconds out.
        if (!StageScript.Instance.LocalCharacter.IsMonster && invisibleEnabled) return;
        AudioGroup.Play(this.audio, this.InvisibleSounds);
        this.nextRandomInterval = UnityEngine.Random.Range(6, 30);
    }

    private void OnFlashed(SurvivorData mainSource)
    {
        // A zero interval lets Update play a clip on the first frame the noisy window is open.
        this.nextRandomInterval = 0;
    }

    void Update()
    {
        if (this.StunLoop != null)
        {
            // The volume moves toward 0 or 1 by deltaTime*6 of the gap each frame. At 60 fps that
            // is 10% per frame.
            float targetVolume = (this.data.IsDizzy || this.data.IsFlashed) ? 1.0f : 0.0f;
            // Ghost survivors never hear the stun loop. The cast relies on localIsSurvivor
            // implying SurvivorData.
            if (localIsSurvivor && ((SurvivorData) StageScript.Instance.LocalCharacter.Data).IsGhost)
            {
                targetVolume = 0.0f;
            }
            this.StunLoop.volume = Mathf.Lerp(this.StunLoop.volume, targetVolume, Time.deltaTime * 6.0f);

            // Any frame with an audible target refreshes the noisy window.
            if (targetVolume > 0) this.lastSeenTime = Time.time;

            // The source is stopped once the fade drops under 0.01 and restarted when the volume
            // rises to 0.01 or more.
            if (this.StunLoop.isPlaying)
            {
                if (this.StunLoop.volume < .01f)
                    this.StunLoop.Stop();
            }
            else
            {
                if (this.StunLoop.volume >= .01f)
                    this.StunLoop.Play();
            }
        }

        // Both timers must agree. With lastSeenTime 100, lastRandomAudio 100 and an interval of
        // 20, a clip fires after 120 only while Time.time stays below 130.
        if (Time.time - this.lastSeenTime < NoisyTime &&
            Time.time - this.lastRandomAudio > this.nextRandomInterval)
        {
            this.lastRandomAudio = Time.time;
            if (this.data.IsFlashed)
            {
                AudioGroup.Play(this.audio, this.DizzySounds);
                // While flashed, dizzy clips repeat every 5 or 6 seconds.
                this.nextRandomInterval = UnityEngine.Random.Range(5, 7);
            }
            else if (this.canRoam())
            {
                // With no roaming object, the clip plays from the monster itself.
                if (this.roamingGO == null)
                {
                    AudioGroup.Play(this.audio, this.RoamingSounds);
                }
                else
                {
                    SurvivorController local = StageScript.Instance.LocalCharacter as SurvivorController;
                    // The spread is 120° at a hearing product of 0 and 50° at 1, and Lerp clamps
                    // the product to that range. A random angle in [-spread, spread] is then
                    // picked, so poorer hearing gives a wider misdirection.
                    float maxAngle = Mathf.Lerp(120.0f, 50.0f, GameGlobals.GetSurvivorHearingFactor(local.Data.Exploration) * local.Data.Hearing.Value);
                    maxAngle = Mathf.Lerp(-maxAngle, maxAngle, UnityEngine.Random.value);

                    Vector3 direction = StageScript.Instance.Monster.transform.position - StageScript.Instance.LocalCharacterMovement.transform.position;
                    float distance = direction.magnitude;
                    direction.y = 0;
                    // The rotation grows with distance. With minDistance 1, maxDistance 21 and a
                    // monster 11 away, t = 10/21 ≈ 0.48, so about half the random angle is
                    // applied; at 1 or closer none is applied. y is zeroed before rotating, so the
                    // fake source sits at the listener's height.
                    direction = Quaternion.AngleAxis(Mathf.Lerp(0, maxAngle, Mathf.Clamp01((distance - this.roamingAudio.minDistance) / this.roamingAudio.maxDistance)), Vector3.up) * direction;
                    this.roamingGO.transform.position = StageScript.Instance.LocalCharacterMovement.transform.position + direction;
                    AudioGroup.Play(this.roamingAudio, this.RoamingSounds);
                }

                // With one survivor alive, clips come every 8 to 13 seconds; otherwise every 12 to
                // 29.
                switch (StageScript.Instance.AliveSurvivorsCount)
                {
                    case 1:
                        this.nextRandomInterval = UnityEngine.Random.Range(8, 14);
                        break;
                    default:
                        this.nextRandomInterval = UnityEngine.Random.Range(12, 30);
                        break;
                }
            }
        }

        if (terrorSource != null)
        {
            // The terror loop is muted outright during Catch.
            if (controller.Data.State == MonsterData.MonsterStates.Catch)
            {
                terrorSource.volume = 0;
            }
            else
            {
                bool found = false;
                if (controller.Data.IsInPlayableState)
                {
                    foreach (var survivor in StageScript.Instance.Survivors)
                    {
                        if (survivor == null || !survivor.Data.IsAlive) continue;
                        if (survivor.Data.IsLosingAdditionalSanity)
                        {
                            found = true;
                            break;
                        }
                    }
                }
                // SmoothDamp eases toward 1 over about 1.5 s while any living survivor is losing
                // additional sanity. The velocity is kept in terrorSourceVel between frames.
                terrorSource.volume = Mathf.SmoothDamp(terrorSource.volume, found ? 1 : 0, ref terrorSourceVel, 1.5f);
            }
            if (terrorSource.volume > 0.01f)
            {
                if (!terrorSource.isPlaying)
                    terrorSource.Play();
            }
            else
            {
                if (terrorSource.isPlaying)
                    terrorSource.Stop();
            }
        }
    }

    /// <summary>
    /// Roaming clips play only in Standard or UsingPower, and only while the monster emits roaming
    /// sounds and is visible.
    /// </summary>
    private bool canRoam()
    {
        switch (data.State)
        {
            case MonsterData.MonsterStates.Standard:
            case MonsterData.MonsterStates.UsingPower:
                return data.EmitRoamingSounds && !data.IsInvisible;
        }

        return false;
    }

    public AudioClip TerrorLoop;
    private AudioSource terrorSource;
    private float terrorSourceVel;
    private MonsterController controller;
}
