/*
 * Picks background music by intensity level (Calm, Tension, Chase, Finale) and plays a random clip
 * for that level through JukeboxScript. Stage and monster events raise the level, as do some of
 * the local survivor's events when the monster is near. A polling coroutine started in OnEnable
 * lowers it over time. SetIntensity's onlyHigher default makes event-driven changes upward only,
 * so just the poller, passing false, steps the level down. Every accepted call restarts the decay
 * timer, even when the level stays the same.
 */
using Lorrevia.Utils;
using System.Collections;
using UnityEngine;

public class GameAmbience : MonoBehaviour
{
    public AudioClip[] AmbienceChange;
    public AudioClip[] Calm;
    public AudioClip[] Tension;
    public AudioClip[] Chase;
    public AudioClip[] Finale;
    public AudioClip[] FinaleStart;

    float lastIntensityChange;
    AmbienceIntensity currentIntensity;

    /// <summary>
    /// Enum order gives Calm &lt; Tension &lt; Chase &lt; Finale. With onlyHigher, a Tension
    /// request during Chase is dropped without touching the timer, while a repeated Chase restarts
    /// the timer without picking new music.
    /// </summary>
    void SetIntensity(AmbienceIntensity intensity, bool onlyHigher = true)
    {
        if (!onlyHigher || intensity >= currentIntensity)
        {
            lastIntensityChange = Time.time;

            if (currentIntensity != intensity)
            {
                currentIntensity = intensity;
                updateMusic();
            }
        }
    }

    void updateMusic()
    {
        // The default label shares the Calm branch, so any unlisted value plays a Calm clip.
        switch (currentIntensity)
        {
            case AmbienceIntensity.Calm:
            default:
                JukeboxScript.Instance.Play(GameMath.PickOne(Calm));
                break;

            case AmbienceIntensity.Tension:
                JukeboxScript.Instance.Play(GameMath.PickOne(Tension));
                break;

            case AmbienceIntensity.Chase:
                JukeboxScript.Instance.Play(GameMath.PickOne(Chase));
                break;

            case AmbienceIntensity.Finale:
                JukeboxScript.Instance.Play(GameMath.PickOne(Finale));
                break;
        }
    }

    void Start()
    {
        // Plays a Calm clip directly; currentIntensity already holds Calm, its enum default.
        if (Calm != null && Calm.Length > 0)
        {
            JukeboxScript.Instance.Play(GameMath.PickOne(Calm));
        }

        if (StageScript.Instance != null)
        {
            StageScript.Instance.OnStageEnded += OnStageEnded;
            StageScript.Instance.OnBeginFinale += OnBeginFinale;
            StageScript.Instance.OnClearGoal += OnClearGoal;
            StageScript.Instance.OnOpenFinaleKey += Instance_OnOpenFinaleKey;
            StageScript.Instance.Monster.Data.Power_OnLightsOut += OnLightsOut;
            StageScript.Instance.Monster.Data.Power_OnPanic += OnPanic;
            StageScript.Instance.Monster.Data.OnTeleport += OnTeleport;
            StageScript.Instance.Monster.Data.OnCatchSurvivor += OnCatchSurvivor;
            StageScript.Instance.Monster.Data.OnKillSurvivor += OnKillSurvivor;
            StageScript.Instance.Monster.Data.OnFlashed += OnMonsterFlashed;
            StageScript.Instance.Monster.Data.Power_OnScream += OnMonsterScream;

            // Scare and crazy events are hooked only when the local player is a survivor.
            if (StageScript.Instance.HasLocalCharacter && StageScript.Instance.LocalCharacter.IsSurvivor)
            {
                var sc = StageScript.Instance.LocalCharacter as SurvivorController;
                sc.Data.OnCrazy += OnSurvivorCrazy;
                sc.Data.OnScare += OnSurvivorScare;
            }
        }
    }

    void OnStageEnded(StageScript.EndStageReasons obj)
    {
        JukeboxScript.Instance.Stop();
    }

    [ContextMenu("Play Chase")]
    public void PlayChase()
    {
        SetIntensity(AmbienceIntensity.Chase);
    }

    [ContextMenu("Play Tension")]
    public void PlayTension()
    {
        SetIntensity(AmbienceIntensity.Tension);
    }

    [ContextMenu("Play Ambient")]
    public void PlayAmbient()
    {
        SetIntensity(AmbienceIntensity.Calm);
    }

    void OnLightsOut()
    {
        SetIntensity(AmbienceIntensity.Chase);
    }

    void OnTeleport(MonsterData.TeleportReason reason)
    {
        switch (reason)
        {
            case MonsterData.TeleportReason.Assault:
            case MonsterData.TeleportReason.TotemJump:
                SetIntensity(AmbienceIntensity.Chase);
                break;
        }
    }

    void OnPanic()
    {
        SetIntensity(AmbienceIntensity.Chase);
    }

    void OnExplodeTotem()
    {
        SetIntensity(AmbienceIntensity.Chase);
    }

    void OnTerror()
    {
        SetIntensity(AmbienceIntensity.Chase);
    }

    void OnCatchSurvivor(SurvivorData obj, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState)
    {
        SetIntensity(AmbienceIntensity.Chase);
    }

    void OnSurvivorScare(bool shout)
    {
        if (IsMonsterClose())
        {
            SetIntensity(AmbienceIntensity.Chase);
        }
    }

    void OnSurvivorCrazy()
    {
        if (IsMonsterClose())
        {
            SetIntensity(AmbienceIntensity.Tension);
        }
    }

    void OnMonsterFlashed(SurvivorData obj)
    {
        if (IsMonsterClose())
        {
            SetIntensity(AmbienceIntensity.Chase);
        }
    }

    void OnMonsterScream()
    {
        if (IsMonsterClose())
        {
            SetIntensity(AmbienceIntensity.Chase);
        }
    }

    bool IsMonsterClose()
    {
        if (!StageScript.Instance.HasLocalCharacter) return false;

        // Compares on the XZ plane only, so height is ignored; a squared distance under 400 means
        // within 20 units.
        var distance = GameMath._XZ(StageScript.Instance.Monster.transform.position)
            - GameMath._XZ(StageScript.Instance.LocalCharacter.transform.position);

        return distance.sqrMagnitude < 400f;
    }

    void OnKillSurvivor(SurvivorData obj)
    {
        SetIntensity(AmbienceIntensity.Tension);
    }

    void OnClearGoal(SurvivorController sc, GoalInstance goal, bool monsterTeleported)
    {
        SceneUtils.PlaySound(GameMath.PickOne(AmbienceChange));
        SetIntensity(AmbienceIntensity.Tension);
    }

    void Instance_OnOpenFinaleKey(SurvivorController arg1, FinaleKeyInstance arg2)
    {
        SceneUtils.PlaySound(GameMath.PickOne(AmbienceChange));
        // Opening the last finale key silences the music instead of raising tension.
        if (StageScript.Instance.OpenedFinaleKeys >= StageScript.Instance.FinaleKeys.Count)
        {
            JukeboxScript.Instance.Stop();
        }
        else
        {
            SetIntensity(AmbienceIntensity.Tension);
        }
    }

    void OnBeginFinale(SurvivorController obj)
    {
        SceneUtils.PlaySound(GameMath.PickOne(AmbienceChange));
        // The FinaleStart sound follows 5 real seconds later, unaffected by timeScale.
        StartCoroutine(FinaleDelay());
        SetIntensity(AmbienceIntensity.Finale);
    }

    IEnumerator FinaleDelay()
    {
        yield return new WaitForSecondsRealtime(5f);
        SceneUtils.PlaySound(GameMath.PickOne(FinaleStart));

    }

    void OnEnable()
    {
        StartCoroutine(updateIntensity());
    }

    void OnDisable()
    {
        // Also cancels a pending FinaleDelay.
        StopAllCoroutines();
    }

    IEnumerator updateIntensity()
    {
        var elapsed = 0f;
        while (true)
        {
            // Decay is paused while nothing is playing.
            if (JukeboxScript.Instance != null && JukeboxScript.Instance.IsPlaying)
            {
                elapsed = Time.time - lastIntensityChange;

                switch (currentIntensity)
                {
                    case AmbienceIntensity.Chase:
                        // Chase is held longer as goals are cleared: Lerp clamps its fraction,
                        // giving 15 s at 0 goals, 20 s at 4 and 25 s at 8 or more.
                        if (elapsed > Mathf.Lerp(15f, 25f, StageScript.Instance.ClearedGoals / 8f))
                        {
                            SetIntensity(AmbienceIntensity.Tension, false);
                        }
                        break;
                    case AmbienceIntensity.Tension:
                        // Tension drops to Calm after 25–35 s on the same scale, but never during
                        // the finale; Finale has no case here and never decays.
                        if (!StageScript.Instance.IsFinale && elapsed > Mathf.Lerp(25f, 35f, StageScript.Instance.ClearedGoals / 8f))
                        {
                            SetIntensity(AmbienceIntensity.Calm, false);
                        }
                        break;
                    case AmbienceIntensity.Calm:
                        // After 80 calm seconds the level rises to Tension.
                        if (elapsed > 80f)
                        {
                            SetIntensity(AmbienceIntensity.Tension);
                        }
                        break;
                }
            }

            // Polls five times a second.
            yield return new WaitForSeconds(0.2f);
        }
    }

    public enum AmbienceIntensity
    {
        Calm,
        Tension,
        Chase,
        Finale
    }
}
