/*
 * Runs a placed totem's side-dependent model, detection feedback and periodic scanning. Awake
 * keeps only the model for the local player's side, and Start fetches detect audio and highlight
 * only when that player is the monster, so Detect has effects just for the monster. While enabled,
 * a coroutine rescans every 1.5 seconds for live survivors and uncleared goals in range and
 * reports each non-empty set to the stage's monster. GetVisibility separately scores how visible
 * the totem is from a camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Totem : MonoBehaviour {
	public int Index;
	public GameObject SurvivorModel, MonsterModel;
	public GameObject DestroyFX;
	AudioLoopHelper totemActiveLoop;
	AudioGroup audioDetect;
	HighlighterHelper highlight;

	void Awake() {
		// Outside a stage both models are only hidden; inside one, the model for the other side is
		// destroyed, not just hidden.
		if(!BaseStageScript.HasInstance) {
			MonsterModel.SetActive(false);
			SurvivorModel.SetActive(false);
		} else {
			if(StageScript.Instance.HasLocalCharacter && StageScript.Instance.LocalCharacter.IsMonster) {
				Destroy(SurvivorModel.gameObject);
				MonsterModel.SetActive(true);
			} else {
				Destroy(MonsterModel.gameObject);
				SurvivorModel.SetActive(true);
			}

			if(StageScript.Instance.HasLocalCharacter && StageScript.Instance.LocalCharacter.IsMonster) {
				totemActiveLoop = GetComponentInChildren<AudioLoopHelper>();
			}
		}
	}
	
	/// <summary>
	/// One copy of the skin is shared by every renderer in the hierarchy, inactive ones included;
	/// particle renderers and objects carrying MonsterGlow keep their own materials.
	/// </summary>
	public void SetSkin(Material skin) {
		Material skinInstance = new Material(skin);
		var renderers = GetComponentsInChildren<Renderer>(true);
		foreach(var r in renderers) {
			if(r is ParticleSystemRenderer) continue;
			if(r.gameObject.GetComponent<MonsterGlow>() != null) continue;
			r.material = skinInstance;
		}
	}
	
	void Start() {
		if(BaseStageScript.HasInstance && StageScript.Instance.HasLocalCharacter && StageScript.Instance.LocalCharacter.IsMonster) {
			audioDetect = GetComponentInChildren<AudioGroup>();
			highlight = GetComponentInChildren<HighlighterHelper>();
		}
	}
	
	float lastDetectionTime;
	
	public void Detect(HighlighterHelper.HighlightPreset preset, bool showHighlight) {
		if(showHighlight && highlight != null) {
			highlight.ApplyPreset(preset);
			highlight.On();
		}
		if(audioDetect != null) {
			// The detect sound restarts only if the time since the previous Detect call exceeds
			// the clip length, and a missing clip always passes. Because that time is updated on
			// every call, detections spaced closer than the clip keep it from replaying.
			if(audioDetect.Audio.clip == null || Time.time - lastDetectionTime > audioDetect.Audio.clip.length) {
				audioDetect.Play();
			}
		}
		lastDetectionTime = Time.time;
	}
	
	float enabledTime;
	
	void OnEnable() {
		enabledTime = Time.time;
		var simpleAnimations = GetComponentsInChildren<SimpleAnimation>();
		foreach(var i in simpleAnimations) {
			if(!BaseStageScript.HasInstance) {
				// Outside a stage, animations jump to their end state instead of playing.
				i.Progress = 1;
			} else if(i.gameObject.activeInHierarchy) {
				i.Play (false, false);
			}
		}
		if(BaseStageScript.HasInstance && totemActiveLoop != null) totemActiveLoop.enabled = true;
		// Stopping first keeps a re-enable from running two detection loops at once.
		StopAllCoroutines();
		StartCoroutine(CheckDetection());
	}

	bool isShuttingDown;
	void OnApplicationQuit()
	{
		// Set so that OnDestroy skips spawning the destroy effect while the application is
		// quitting.
		isShuttingDown = true;
	}

	void OnDestroy() {
		if(!isShuttingDown && DestroyFX!=null) {
			// The effect spawns only while the stage is Playing, so totems removed in any other
			// stage state vanish without it.
			if(BaseStageScript.HasInstance && StageScript.Instance.State == StageScript.StageState.Playing) {
				var FX = Instantiate(DestroyFX) as GameObject;
				FX.transform.position = this.transform.position;
			}
		}
	}
	
	void OnDisable() {
		StopAllCoroutines();
		var simpleAnimations = GetComponentsInChildren<SimpleAnimation>();
		foreach(var i in simpleAnimations) {
			if(i.gameObject.activeInHierarchy) {
				i.Play (true, false);
			}
		}
		if(totemActiveLoop != null) totemActiveLoop.enabled = false;
	}

	/// <summary>
	/// Scores visibility from 0 to 1 as the best of three samples at 0, 1 and 2 units above the
	/// base. A sample counts only if it lies within 60 degrees of the camera's horizontal forward,
	/// is on screen, and is not blocked on the occluder layer by something outside a totem. Worked
	/// example: horizontal distance 10 gives 1-10/20 = 0.5, and a dot of 0.9 remaps to 0.8, so the
	/// score is 0.4.
	/// </summary>
	public float GetVisibility(Camera cam) {
		if(!BaseStageScript.HasInstance) return 0;

		Vector3 top = transform.position + new Vector3(0,1,0);
		Vector3 camPos = top - cam.transform.position;
		camPos.y = 0;
		float distance = camPos.magnitude;
		// Distance is horizontal only, measured to the point 1 unit above the base; past the far
		// clip plane the totem scores 0.
		if(distance > cam.farClipPlane) return 0;
		float maxDistance = 20.0f;
		float visibilityFactorByDistance = 1-Mathf.Clamp01(distance/maxDistance);
		float maxVisibility = 0;
		for(int i=0; i<3; ++i) {
			Vector3 pos = transform.position + new Vector3(0, i*1, 0);
			Vector3 totemDir = pos-cam.transform.position; 
			totemDir.y = 0;
			totemDir.Normalize();
			Vector3 camForward = Vector3.Scale(cam.transform.forward, new Vector3(1,0,1)).normalized;
			
			float visibilityDot = Mathf.Clamp01(Vector3.Dot(camForward, totemDir));
			// A dot of 0.5 is 60 degrees off forward, and the remaining 0.5 to 1 is stretched to 0
			// to 1.
			if(visibilityDot < 0.5f) continue;
			float dotSubRange = (visibilityDot-0.5f)*2.0f;
			Vector3 screenPos;
			RaycastHit hit = new RaycastHit();
			bool isVisibleFromCamera = true;
			screenPos = cam.WorldToScreenPoint(pos);
			if(screenPos.z > 0 && screenPos.x > 0 && screenPos.y > 0 && screenPos.x < cam.pixelWidth && screenPos.y < cam.pixelHeight) {
				if(Physics.Raycast(cam.transform.position, pos-cam.transform.position, out hit, Vector3.Distance(cam.transform.position, pos), 1<<GameGlobals.LayerOccluder)) {
					// A hit on any totem's colliders does not count as blocking.
					if(hit.collider.GetComponentInParent<Totem>() == null) {
						continue;
					}
				}
			} else continue;

			float visibility = isVisibleFromCamera?Mathf.Clamp01(visibilityFactorByDistance*dotSubRange):0;
			maxVisibility = Mathf.Max(maxVisibility, visibility);
		}
		return maxVisibility;
	}
	
	float nearestSurvivorDistance;
	public float NearestDetectedSurvivorDistance { get { return nearestSurvivorDistance; } }
	
	List<SurvivorController> detectedSurvivors = new List<SurvivorController>();
	public List<SurvivorController> DetectedSurvivors {
		get { return detectedSurvivors; }
	}
	
	List<GoalInstance> detectedGoals = new List<GoalInstance>();

	/// <summary>
	/// A survivor is detected when the distance from 1 unit above the base is under probe radius
	/// times the monster's Totems divided by the survivor's Stealth. With the flashlight off the
	/// radius is halved, or the survivor is skipped entirely without
	/// TotemDetectionWithFlashlightOff. For example, radius 10, Totems 2 and Stealth 4 give 5
	/// units, or 2.5 with the flashlight off.
	/// </summary>
	IEnumerator CheckDetection() {
		if(BaseStageScript.HasInstance) {
			while(true) {
				// The same list instances are cleared and refilled on each pass, and these are
				// what the monster receives, so anything holding them past a pass sees the new
				// contents.
				detectedSurvivors.Clear();
				nearestSurvivorDistance = float.MaxValue;
				Vector3 pos = transform.position + new Vector3(0,1,0);
				foreach(var surv in StageScript.Instance.Survivors) {
					if(!surv.Data.IsAlive) continue;
					Vector3 toSurv = surv.transform.position - pos;
					float stealth = surv.Data.Stealth; 
					float totems = StageScript.Instance.Monster.Data.Totems;
					float detectRadius = GameGlobals.TotemProbeRadius(StageScript.Instance.GameMode);
					if(!surv.Data.FlashlightOn) {
						if(!surv.Data.TotemDetectionWithFlashlightOff) continue;
						detectRadius *= 0.5f;
					}
					float toSurvMag = Vector3.Magnitude(toSurv);
					if(toSurvMag < detectRadius * totems / stealth) { 
						detectedSurvivors.Add(surv);
						nearestSurvivorDistance = Math.Min(nearestSurvivorDistance, toSurvMag);
					}
				}
				if(detectedSurvivors.Count > 0) StageScript.Instance.Monster.TotemDetectedSurvivors(this, detectedSurvivors);
				detectedGoals.Clear();
				foreach(var goal in StageScript.Instance.Goals) {
					if(goal.IsCleared) continue;
					Vector3 toGoal = goal.transform.position - pos;
					float totems = StageScript.Instance.Monster.Data.Totems;
					float radiusPerTotem = 35;
					// Goals use a fixed 35 units per totem with no stealth factor, for example 70
					// with Totems 2.
					if(Vector3.Magnitude(toGoal) < radiusPerTotem * totems) {
						detectedGoals.Add(goal);
					}
				}
				if(detectedGoals.Count > 0) StageScript.Instance.Monster.TotemDetectedGoals(this, detectedGoals);
				yield return new WaitForSeconds(1.5f);
			}
		}
	}
}
