/*
 * Drives the background music for a stage. It starts on the first progression clip. When the
 * finale begins or a goal is cleared, it plays a random one-shot change sound and moves to a later
 * progression clip chosen by how many goals are cleared. The jukebox stops when the stage ends.
 * The stage events are subscribed only when StageScript.Instance exists at Start.
 */
using Lorrevia;
using UnityEngine;
using Lorrevia.Utils;
public class GameAmbienceClassic : MonoBehaviour
{
	public AudioClip[] AmbienceChange;

	public AudioClip[] AmbienceProgression;

	private void Start()
	{
		JukeboxScript.Instance.Play(AmbienceProgression[0]);
		if ((bool)StageScript.Instance)
		{
			StageScript.Instance.OnStageEnded += OnStageEnded;
			StageScript.Instance.OnBeginFinale += OnBeginFinale;
			StageScript.Instance.OnClearGoal += OnClearGoal;
		}
	}

	private void OnBeginFinale(SurvivorController obj)
	{
		SceneUtils.PlaySound(GameMath.PickOne(AmbienceChange), true);
		updateAmbience();
	}

	private void OnClearGoal(SurvivorController sc, GoalInstance goal, bool monsterTeleported)
	{
		SceneUtils.PlaySound(GameMath.PickOne(AmbienceChange), true);
		updateAmbience();
	}

	private void updateAmbience()
	{
		// Cleared goals are scaled by 8 and mapped from index 1 up to the last clip, so index 0 is
		// heard only at Start; with 5 clips and 4 goals, Lerp(1, 4, 0.5) = 2.5 floors to 2, and 8
		// or more goals clamp to index 4.
		int clipIndex = Mathf.FloorToInt(Mathf.Lerp(1f, AmbienceProgression.Length - 1, StageScript.Instance.ClearedGoals / 8f));
		JukeboxScript.Instance.Play(AmbienceProgression[clipIndex]);
	}

	private void Instance_OnOpenFinaleKey(SurvivorController arg1, FinaleKeyInstance arg2)
	{
		SceneUtils.PlaySound(GameMath.PickOne(AmbienceChange), true);
		if (StageScript.Instance.OpenedFinaleKeys >= StageScript.Instance.FinaleKeys.Count)
		{
			JukeboxScript.Instance.Stop();
		}
		else
		{
			JukeboxScript.Instance.Play(AmbienceProgression[AmbienceProgression.Length - 1]);
		}
	}

	private void OnStageEnded(StageScript.EndStageReasons obj)
	{
		JukeboxScript.Instance.Stop();
	}
}
