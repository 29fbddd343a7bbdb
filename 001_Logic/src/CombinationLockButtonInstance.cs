/*
 * One button of a combination lock: a press is passed to the owning CombinationLockInstance, which
 * judges it against the expected order, and the button then plays the right or wrong sound, spawns
 * its press effect and fades its rune glyph. SetLock must run before Pushed or IsValidBotGoal,
 * because combinationLock is null until then; the lock calls it from its own Start. Each frame the
 * hum's audible range is rescaled by the local survivor's hearing, and the light fades to black
 * while pressed. Reset runs both on this button's own wrong press and when the lock clears earlier
 * correct buttons.
 */
using UnityEngine;
using Lorrevia.Utils;

public class CombinationLockButtonInstance : GoalInstance
{
	public GameObject Glyph;
	public GameObject PressFxPrefab;

	public AudioClip SfxRight;
	public AudioClip SfxWrong;

	private Light light;
	private Color lightBaseColor;

	private AudioSource audioLoop;
	private AudioSource audioFx;
	private float maxDistance;

	private SurvivorController survivor;

	private MeshRenderer rune;

	private int buttonIndex;

	private CombinationLockInstance combinationLock;

	private bool pressed;
	/// <summary>
	/// Set by Reset so the next updateState flashes the wrong colour once; updateState clears it
	/// again.
	/// </summary>
	private bool reset;

	private Coroutine runeColorCoroutine;

	public override bool IsInteractable
	{
		get { return !pressed; }
	}

	public override bool IsValidBotGoal
	{
		get { return combinationLock.IsNextValidButton(buttonIndex); }
	}

	public override LandmarkGoalSpawns GoalType
	{
		get { return LandmarkGoalSpawns.CombinationLock_Button; }
	}

	public CombinationLockInstance CombinationLock
	{
		get { return combinationLock; }
	}

	private void Awake()
	{
		rune = Glyph.GetComponent<MeshRenderer>();

		light = GetComponentInChildren<Light>();
		lightBaseColor = light.color;
	}

	private void Start()
	{
		survivor = StageScript.Instance.LocalCharacter as SurvivorController;

		var loop = GetComponentInChildren<AudioLoopHelper>();
		audioLoop = loop.GetComponent<AudioSource>();
		audioFx = GetComponent<AudioSource>();

		// The prefab range is kept so the hearing scale is always applied to the original value
		// and never compounds frame after frame.
		maxDistance = audioLoop.maxDistance;

		if (survivor != null)
		{
			audioLoop.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * survivor.Data.Hearing;
		}
	}

	private void Update()
	{
		if (survivor != null)
		{
			audioLoop.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * survivor.Data.Hearing;
		}

		// Lerping by deltaTime * 6 eases exponentially: at 60 fps each frame closes about 10% of
		// the remaining gap.
		light.color = Color.Lerp(
			light.color,
			pressed ? Color.black : lightBaseColor,
			Time.deltaTime * 6f
			);
	}

	public bool Pushed(out bool correct)
	{
		correct = false;

		if (pressed)
		{
			return false;
		}

		// The lock sets this to one second after a wrong sequence, so presses during that window
		// are ignored entirely.
		if (Time.time < combinationLock.AllowedInteractionTime)
		{
			return false;
		}

		pressed = combinationLock.ButtonPushed(this.buttonIndex);
		correct = pressed;

		// On a wrong press the lock has already set its progress to 0 and reset the earlier
		// buttons, skipping this one, so this button resets itself here.
		if (!pressed)
		{
			Reset();
		}
		else
		{
			audioFx.clip = SfxRight;
			audioFx.Play();
			updateState();

			if (PressFxPrefab != null)
			{
				var fx = GameObject.Instantiate(PressFxPrefab);
				fx.transform.position = transform.position;
				fx.transform.rotation = transform.rotation;
			}
		}

		// True means the press was evaluated, right or wrong; the out value tells which.
		return true;
	}

	public void Reset()
	{
		pressed = false;
		reset = true;

		audioFx.clip = SfxWrong;
		audioFx.Play();

		updateState();
	}

	private void updateState()
	{
		audioLoop.gameObject.SetActive(!pressed);

		if (combinationLock.Unlocked)
		{
			Coroutines.StartCoroutine(this, ref runeColorCoroutine, CombinationLockInstance.RuneColorTask(CombinationLockInstance.GlyphTransparentColor, rune));
		}
		else
		{
			if (reset)
			{
				reset = false;

				// The wrong colour is written at once, so the fade started below runs from it back
				// to the default colour.
				rune.material.SetColor(CombinationLockInstance.EmissionID, CombinationLockInstance.GlyphWrongColor);
			}

			Coroutines.StartCoroutine(this, ref runeColorCoroutine, CombinationLockInstance.RuneColorTask(
				pressed ? CombinationLockInstance.GlyphTransparentColor : CombinationLockInstance.GlyphDefaultColor,
				rune
				));
		}

		// RuneColorTask rewrites the main colour each frame once it starts fading, so this tint
		// lasts only until a fade that changes the colour begins.
		rune.material.color = pressed ? Color.green : Color.white;
	}

	public void Init(byte goalIndex, byte goalGroup, GoalVoiceList voiceList, byte subIndex)
	{
		base.Init(goalIndex, goalGroup, voiceList, subIndex);
	}

	public void SetLock(CombinationLockInstance combinationLock, int buttonIndex, int rune)
	{
		this.combinationLock = combinationLock;
		// The rune number selects this glyph's cell in the rune texture atlas.
		this.rune.material.mainTextureOffset = CombinationLockInstance.GetTextureOffset(rune);
		this.buttonIndex = buttonIndex;
	}

	/// <summary>
	/// The lock calls this on every button once it unlocks; disabling the component also stops
	/// Update, so the light fade and audio scaling stop with it.
	/// </summary>
	public override void Disable()
	{
		SetCleared();
		enabled = false;
		light.enabled = false;
	}
}
