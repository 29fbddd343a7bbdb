/*
 * Drives a collectible tape goal's presentation for the local survivor. Its audio range follows
 * the survivor's hearing and exploration stats, its emission glow fades in with proximity, and
 * Picked shuts down its sound, LOD, highlight and mesh. If the local character is not a survivor,
 * the component disables itself in Start and none of the per-frame work runs.
 */
using UnityEngine;

public class TapeInstance : GoalInstance {
	public override bool IsInteractable { get { return true; } }
	public override bool IsValidBotGoal { get { return true; } }
	
	public override LandmarkGoalSpawns GoalType { get { return LandmarkGoalSpawns.Tape; } }
	
	private AudioSource audio;
	private float maxDistance;
	
	/// <summary>
	/// Uses the same formula that Start and Update assign to the audio source's maxDistance, so
	/// callers get the distance the sound actually reaches for that survivor.
	/// </summary>
	public float HearRadius(SurvivorController survivor) {
		return maxDistance*GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration)*survivor.Data.Hearing;
	}
	
	static int EmissionColorHash = -1;
	SurvivorController survivor;
	
	void Start() {
		// The property ID is looked up once and shared by all tapes through the static field; -1
		// marks it as not yet set.
		if(EmissionColorHash < 0) EmissionColorHash = Shader.PropertyToID("_EmissionColor");
		survivor = StageScript.Instance.LocalCharacter as SurvivorController;
		audio = GetComponentInChildren<AudioSource>();
		maxDistance = GameGlobals.Tape_HearRadius(StageScript.Instance.GameMode);
		if(survivor != null) audio.maxDistance = maxDistance*GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration)*survivor.Data.Hearing;
		else enabled = false;
		
		var renderer = GetComponentInChildren<Renderer>();
		if(renderer) {
			// Reading renderer.material gives this tape its own material copy, so the emission
			// changes below do not alter other objects that share the material.
			mat = renderer.material;
			emissionColor = mat.GetColor(EmissionColorHash);
			// The authored colour is kept in emissionColor, and the tape starts dark until the
			// player comes near.
			mat.SetColor(EmissionColorHash, Color.black);
		}
	}
	
	void Update() {
		if(survivor==null) {
			enabled = false;
			return;
		}
		// Recomputed every frame so changes to the survivor's hearing or exploration stats take
		// effect at once.
		audio.maxDistance = maxDistance*GameGlobals.GetSurvivorHearingFactor(survivor.Data.Exploration)*survivor.Data.Hearing;
		
		if(BaseStageScript.HasInstance) {
			float dist = Vector3.Distance(transform.position, StageScript.Instance.LocalCharacter.transform.position);
			float range = maxDistance;
			if(survivor!=null) range *= survivor.Data.Exploration;
			// The glow range is 40% of maxDistance scaled by Exploration. With maxDistance 20 and
			// Exploration 1 it is 8, so at distance 8.25 the emission is halfway to black, and
			// from 8.5 on it is fully black.
			range *= 0.4f;
			if(dist < range) {
				mat.SetColor(EmissionColorHash, emissionColor);
			} else {
				mat.SetColor(EmissionColorHash, Color.Lerp(emissionColor, Color.black, (dist-range)*2.0f));
			}
		}
	}
	
	
	Material mat;
	Color emissionColor;
	
	/// <summary>
	/// Marks the goal cleared first, then silences and hides the tape. The MeshRenderer search
	/// includes inactive children, and disabling this component ends the glow updates.
	/// </summary>
	public void Picked() {
		SetCleared();
		var al = GetComponentInChildren<AudioLoopHelper>();
		al.enabled = false;
		audio.Stop();
		MilkLOD lod = GetComponent<MilkLOD>();
		if(lod) lod.enabled = false;

		HighlighterHelper highlighter = GetComponent<HighlighterHelper>();
		if(highlighter != null) {
			highlighter.Off(0.25f);
		}

		var mesh = GetComponentInChildren<MeshRenderer>(true);
		if(mesh) {
			mesh.gameObject.SetActive(false);
		}
		
		enabled = false;
	}

	public void Init(byte goalIndex, byte goalGroup, GoalVoiceList voiceList)
	{
		// Forwards to the base overload with 0 as the fourth argument.
		Init(goalIndex, goalGroup, voiceList, 0);
	}

	public override void Disable()
	{
		// Unlike Picked, this clears the goal and deactivates the whole object without touching
		// audio or effects one by one.
		SetCleared();
		gameObject.SetActive(false);
	}
}
