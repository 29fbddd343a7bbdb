/*
 * Holds one stage's play state and keeps the audio mixer snapshot and Time.timeScale in step with
 * it. The first instance to wake becomes the static Instance and looks up the "Game" and "Pause"
 * snapshots, and destroying that instance clears the slot. Pause and GuidePause both leave Playing
 * by cutting to the pause snapshot and, when PauseWithTimeScale is set, freezing time. Only Pause
 * raises OnPause. Resume fades back to the game snapshot and returns to Playing. Disable
 * deactivates the stage, player and UI root, while Dispose destroys the stage and player
 * immediately.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Lorrevia.Input;
using UnityEngine.Audio;
using Lorrevia.GameUtils.Mode;

[AddComponentMenu("Stage/Stage Script")]
public class BaseStageScript : MonoBehaviour, IStage, IDisposable
{
    public AudioMixer Mixer;
    protected AudioMixerSnapshot MixerGame;
    protected AudioMixerSnapshot MixerMenu;
    public const float AudioTransitionTime = 1f;

    public enum BaseStageState
    {
        Loading,
        Paused,
        Playing,
        GuidePaused,
        Disabled
    }

    /// <summary>
    /// Starts as Loading, the enum's first value, so Pause and GuidePause refuse until something
    /// sets Playing; Resume does so from any state.
    /// </summary>
    BaseStageState baseState;
    static BaseStageScript baseInstance;
    GameObject player;
    protected GameObject uiRoot;
    /// <summary>
    /// When false, pausing only switches the snapshot and state, but Resume still sets timeScale
    /// back to 1.
    /// </summary>
    protected bool PauseWithTimeScale = true;

    /// <summary>
    /// Snapshot that Resume fades to; subclasses can override it to return a different game mix.
    /// </summary>
    protected virtual AudioMixerSnapshot GameSnapshot { get { return MixerGame; } }

    public BaseStageState BaseState { get { return baseState; } protected set { baseState = value; } }
	public bool IsPaused { get { return baseState == BaseStageState.Paused || baseState == BaseStageState.GuidePaused; } }
	public bool IsPlaying { get { return baseState == BaseStageState.Playing; } }
    public bool IsDisabled { get { return baseState == BaseStageState.Disabled; } }
	public static BaseStageScript Instance { get { return baseInstance; } }
	public static bool HasInstance { get { return baseInstance != null; } }

    public event Action<GameObject> OnPlayerSet;
    public event Action OnPause;
    public event Action OnResume;

    public GameObject Player 
    { 
        get { return player; } 
        // Raises OnPlayerSet on every assignment, including null or the same object again.
        protected set 
        { 
            player = value;
            if (OnPlayerSet != null)
                OnPlayerSet(player);
        } 
    }

    protected virtual void Awake()
    {
        //Instancing the stage object
        if (baseInstance == null)
        {
            baseInstance = this;
            MixerGame = Mixer.FindSnapshot("Game");
            MixerMenu = Mixer.FindSnapshot("Pause");
        }

        // Runs for every instance, clearing any time freeze still in effect.
        Time.timeScale = 1f;
    }

    protected virtual void OnDestroy()
    {
        if (baseInstance == this)
        {
            baseInstance = null;
        }
    }

    protected virtual void LoadUI()
    {
        // Creates a UI root only when none exists; if the Resources prefab is missing, uiRoot
        // stays null and Disable skips it.
        if(UIRoot.list.Count == 0)
        {
            var uiPrefab = Resources.Load<GameObject>("UI/UI Root");
            if(uiPrefab == null) return;
            
            //Instancing the UI
            uiRoot = (GameObject)Instantiate(uiPrefab);
            uiRoot.name = "UI Root";
        }
    }

    protected virtual void Start()
    {
    }

	public virtual void Dispose()
	{
        if(gameObject != null)
            DestroyImmediate(gameObject);
        if (player != null)
            DestroyImmediate(player);
	}

    public virtual void Disable()
    {
        baseState = BaseStageState.Disabled;
        if (gameObject != null)
            gameObject.SetActive(false);
        if (player != null)
            player.SetActive(false);
        if (uiRoot != null)
            uiRoot.SetActive(false);
    }
	
    public virtual bool Pause()
    {
        if (baseState != BaseStageState.Playing)
        {
            return false;       //not playing
        }

        MixerMenu.TransitionTo(0f);
        if (PauseWithTimeScale)
            Time.timeScale = 0.0f;
        baseState = BaseStageState.Paused;

        if (OnPause != null)
            OnPause();

        return true;
    }

    public virtual void GuidePause()
    {
        //do only if there is no menu paused
        if (baseState != BaseStageState.Playing)
        {
            return;
        }
        MixerMenu.TransitionTo(0f);
        if (PauseWithTimeScale)
            Time.timeScale = 0.0f;
        baseState = BaseStageState.GuidePaused;
    }

    public virtual bool Resume()
    {
        // The fade starts before the state check, so calling Resume while already playing still
        // transitions audio over AudioTransitionTime seconds and then returns false.
        GameSnapshot.TransitionTo(AudioTransitionTime);
        //do only if there is a menu paused
        if (baseState == BaseStageState.Playing)
        {
            return false;
        }

        // Both pauses restore time scale; only a menu pause raises OnResume.
        if (baseState == BaseStageState.Paused || baseState == BaseStageState.GuidePaused)
            Time.timeScale = 1.0f;
        if (baseState == BaseStageState.Paused)
        {
            if (OnResume != null)
                OnResume();
        }
        
	    // Also reached from Loading and Disabled: those become Playing and return true without
	    // touching timeScale or raising OnResume.
	    baseState = BaseStageState.Playing;
        return true;
    }
}
