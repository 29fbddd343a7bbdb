/*
 * Runs a combination lock goal: Init supplies the buttons, Start gives each a rune chosen from
 * goal indices, and ButtonPushed checks that buttons are pressed in index order 0, 1, 2 and so on.
 * A wrong press clears progress and blocks input for one second; the last correct press unlocks
 * the lock, disables all buttons and makes the lock interactable. Open then toggles the final
 * glyph, darkens the main mesh and clears the goal. Glyph and mesh colours fade through the static
 * RuneColorTask, which the buttons share.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;

public class CombinationLockInstance : GoalInstance
{
	/// <summary>
	/// The rune texture is an atlas of 4 columns by 2 rows, giving 8 runes.
	/// </summary>
	private const int RuneIconsH = 4;
	private const int RuneIconsV = 2;


	public List<MeshRenderer> Glyphs;

	public GameObject FinalGlyph;

	public Renderer MainLockMesh;

	public AudioClip SfxUnlocked;

	public GameObject VfxUnlocked;
	public GameObject VfxActivatePrefab;

	private AudioSource audioLoop;
	private AudioSource audioFx;
	private float maxDistance;

	private SurvivorController survivor;

	private List<CombinationLockButtonInstance> buttons;

	private bool unlocked;

	private int nextButtonIndex;

	/// <summary>
	/// Components above 1 act as HDR emission intensity; the alpha drives glyph transparency in
	/// RuneColorTask.
	/// </summary>
	public static readonly Color GlyphDefaultColor = new Color(1, 2, 2); // Emission
	public static readonly Color GlyphActiveColor = new Color(3, 5, 4); // Emission
	public static readonly Color GlyphWrongColor = new Color(2.0f, 0.5f, 0.5f); // Emission
	public static readonly Color GlyphTransparentColor = new Color(1, 2, 2, 0f); // Emission

	private float allowedInteractionTime;

	private Coroutine baseColorCoroutine;

	private Coroutine[] runeColorCoroutines;

	/// <summary>
	/// Filled lazily on first use; -1 means not yet looked up.
	/// </summary>
	private static int emissionID = -1;
	public static int EmissionID
	{
		get
		{
			if (emissionID < 0)
			{
				emissionID = Shader.PropertyToID("_EmissionColor");
			}

			return emissionID;
		}
	}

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
		get { return LandmarkGoalSpawns.CombinationLock_Lock; }
	}

	public List<CombinationLockButtonInstance> Buttons
	{
		get { return buttons; }
	}

	public bool Unlocked
	{
		get { return unlocked; }
	}

	private void Start()
	{
		survivor = StageScript.Instance.LocalCharacter as SurvivorController;

		var loop = GetComponentInChildren<AudioLoopHelper>();
		audioFx = GetComponent<AudioSource>();
		audioLoop = loop.GetComponent<AudioSource>();
		maxDistance = audioLoop.maxDistance;

		if (survivor != null)
		{
			audioLoop.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * survivor.Data.Hearing;
		}

		// The seed depends only on the goal indices, e.g. group 1, index 2, sub 3 gives 1203, so
		// the same indices give the same rune layout.
		var rand = new FastRandom(GoalGroup * 1000 + GoalIndex * 100 + SubIndex);
		rand.Randomize(20);

		List<int> runeNumbers = new List<int>();
		var numRunes = RuneIconsH * RuneIconsV;

		for (int i = 0; i < numRunes; ++i)
		{
			runeNumbers.Add(i);
		}

		// The loop below reads only the first buttons.Count entries of runeNumbers after Pick.
		rand.Pick(runeNumbers, buttons.Count);

		for (int i = 0; i < buttons.Count; ++i)
		{
			// Glyph i and button i get the same rune, so the glyph row shows the order in which
			// buttons must be pressed.
			Glyphs[i].material.mainTextureOffset = GetTextureOffset(runeNumbers[i]);
			buttons[i].SetLock(this, i, runeNumbers[i]);
		}

		MainLockMesh.material.SetColor(EmissionID, GlyphDefaultColor);

		UpdateIcons();
	}

	public static Vector2 GetTextureOffset(int rune)
	{
		// Out-of-range runes are clamped to 0..7. Example: rune 6 gives y = 1, x = 2, offset (0.5,
		// 0.5).
		rune = Mathf.Clamp(rune, 0, RuneIconsH * RuneIconsV - 1);

		int y = rune / RuneIconsH;
		int x = rune % RuneIconsH;

		return new Vector2((float)x / (float)RuneIconsH, (float)y / (float)RuneIconsV);
	}

	public int CombinationProgress
	{
		get { return nextButtonIndex; }
	}

	public float AllowedInteractionTime
	{
		get { return allowedInteractionTime; }
	}

	public bool IsNextValidButton(int buttonIndex)
	{
		return buttonIndex == nextButtonIndex;
	}

	public bool ButtonPushed(int buttonIndex)
	{
		bool success = true;

		if (buttonIndex == nextButtonIndex)
		{
			// Push Button
			nextButtonIndex++;

			// Reaching the button count means every step was entered in order.
			if (nextButtonIndex == buttons.Count)
			{
				if (MainLockMesh != null)
				{
					baseColorCoroutine = StartCoroutine(RuneColorTask(GlyphActiveColor, MainLockMesh));
				}

				unlocked = true;
				audioFx.clip = SfxUnlocked;
				audioFx.Play();

				if (VfxUnlocked != null)
				{
					var particle = VfxUnlocked.GetComponentInChildren<ParticleSystem>();
					particle.Play();

					var anim = VfxUnlocked.GetComponentInChildren<SimpleAnimation>();

					if (anim.gameObject.activeInHierarchy)
					{
						anim.Play(false, true);
					}
				}

				foreach (var button in buttons)
				{
					button.Disable();
				}
			}
		}
		else
		{
			success = false;

			// Reset Combination
			for (int i = 0; i < nextButtonIndex; ++i)
			{
				if (i != buttonIndex)
					buttons[i].Reset();
			}

			nextButtonIndex = 0;

			// Buttons read this through AllowedInteractionTime and ignore presses until it passes.
			allowedInteractionTime = Time.time + 1;
		}

		UpdateIcons();

		return success;
	}

	public static IEnumerator RuneColorTask(Color targetColor, Renderer rune)
	{
		// The fade waits one frame, then runs linearly from the current emission to the target
		// over 1.5 s, e.g. halfway at 0.75 s; it does nothing when already at the target.
		yield return null;

		var startTime = Time.time;
		var startColor = rune.material.GetColor(EmissionID);

		if (startColor != targetColor)
		{
			while (Time.time - startTime < 1.5f)
			{
				var lerp = Mathf.Clamp01((Time.time - startTime) / 1.5f);
				var colorLerp = Color.LerpUnclamped(startColor, targetColor, lerp);
					
				rune.material.SetColor(EmissionID, colorLerp);
				
				// The main colour takes the emission's alpha, so fading to GlyphTransparentColor
				// fades the glyph out.
				rune.material.color = new Color(0, 0, 0, colorLerp.a);
				
				yield return null;
			}
		}
	}

	private void UpdateIcons()
	{
		for (int i = 0; i < buttons.Count; ++i)
		{
			if (unlocked)
			{
				Coroutines.StartCoroutine(this, ref runeColorCoroutines[i], RuneColorTask(GlyphTransparentColor, Glyphs[i]));
			}
			else
			{
				// Glyphs of steps already entered go transparent; the rest return to the default
				// glow.
				Coroutines.StartCoroutine(this, ref runeColorCoroutines[i], RuneColorTask(i < nextButtonIndex ? GlyphTransparentColor : GlyphDefaultColor, Glyphs[i]));
			}
		}
	}

	private void Update()
	{
		if (survivor != null)
		{
			audioLoop.maxDistance = maxDistance * GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration) * survivor.Data.Hearing;
		}
	}

	/// <summary>
	/// True from unlocking until Open clears the goal.
	/// </summary>
	public bool CanBeOpen
	{
		get { return !IsCleared && unlocked; }
	}

	public void Open()
	{
		if (FinalGlyph != null)
		{
			if (VfxActivatePrefab != null)
			{
				var vfx = Instantiate(VfxActivatePrefab);
				vfx.transform.position = transform.position;
				vfx.transform.rotation = transform.rotation;
			}

			// Toggles the final glyph rather than always showing it.
			FinalGlyph.SetActive(!FinalGlyph.activeSelf);
		}

		if (MainLockMesh != null)
		{
			Coroutines.StartCoroutine(this, ref baseColorCoroutine, RuneColorTask(Color.black, MainLockMesh));
		}

		if (VfxUnlocked != null)
		{
			var vfxParticle = VfxUnlocked.GetComponentInChildren<ParticleSystem>();
			vfxParticle.Stop();
		}

		if (audioLoop != null)
		{
			audioLoop.gameObject.SetActive(false);
		}

		SetCleared();
	}

	public void Init(byte goalIndex, byte goalGroup, GoalVoiceList voiceList, byte subIndex, List<CombinationLockButtonInstance> buttons)
	{
		// Buttons and the coroutine slots must be set here before Start, which reads buttons.Count
		// and runeColorCoroutines.
		Init(goalIndex, goalGroup, voiceList, subIndex);
		this.buttons = buttons;
		runeColorCoroutines = new Coroutine[buttons.Count];
	}
}
