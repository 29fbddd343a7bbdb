/*
 * Plays a sped-up, top-down replay of the round on a render texture. Awake finds the time span
 * covered by the position logs. Start places a camera over the level using its replay center and
 * size. The Replay coroutine spawns one CharacterReplay per survivor and one for the monster, sets
 * the result label, then counts the replay clock on the time label. SetTexture must be called
 * before Start, since Replay hands the texture to every character. OnDestroy removes what the
 * characters added under the texture and blanks the labels.
 */
using System.Collections;
using System.Collections.Generic;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;
using SceneUtils = Lorrevia.Utils.SceneUtils;

public class EndGameReplay : MonoBehaviour
{
	private float maxTime = 0f;
	private float minTime;
	private UITexture texture;
	private UILabel timeLabel;
	private UILabel resultLabel;

	private const float MaxReplayDuration = 45f;
	private const float ReplaySpeed = 3f;

	private void Awake()
	{
		// Widens the span with the first and last entry of each survivor log that isn't empty.
		foreach (var survivor in StageScript.Instance.Survivors)
		{
			var count = survivor.PositionLog.Count;
			if (count > 0)
			{
				this.maxTime = Mathf.Max(this.maxTime, survivor.PositionLog[count - 1].Time);
				this.minTime = Mathf.Min(this.minTime, survivor.PositionLog[0].Time);
			}
		}

		var monsterCount = StageScript.Instance.Monster.PositionLog.Count;
		if (monsterCount > 0)
		{
			this.maxTime = Mathf.Max(this.maxTime, StageScript.Instance.Monster.PositionLog[monsterCount - 1].Time);
			this.minTime = Mathf.Max(this.minTime, StageScript.Instance.Monster.PositionLog[0].Time);
		}
	}

	private void Start()
	{
		var replayCamera = GetComponentInChildren<Camera>();
		var levelDef = StageScript.Instance.CurrentLevelDefinition;
		// The camera sits 100 above the replay center, looking straight down with forward as
		// screen up. Clip planes at 10 and 200 reach from 90 above the center to 100 below it.
		replayCamera.transform.position = levelDef.ReplayCenter + new Vector3(0f, 100f, 0f);
		replayCamera.transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
		replayCamera.nearClipPlane = 10.0f;
		replayCamera.farClipPlane = 200.0f;
		// Half the level height fits the height, and the aspect set to the level's ratio fits the width.
		replayCamera.orthographicSize = levelDef.ReplaySize.y * 0.5f;
		replayCamera.aspect = levelDef.ReplaySize.x / levelDef.ReplaySize.y;

		StartCoroutine(Replay(replayCamera));        
	}

	public void SetTexture(UITexture tex)
	{
		this.texture = tex;
		this.timeLabel = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(tex.gameObject, "TimeLabel");
		this.resultLabel = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(tex.gameObject, "ResultLabel");
	}

	private void OnDestroy()
	{
		if (this.texture != null)
		{
			// Removes the gamerpics and event markers that the CharacterReplay instances added
			// under the texture, then discards the render texture so the next replay starts empty.
			var count = this.texture.transform.childCount;
			for (int i = 0; i < count; i++)
			{
				Destroy(this.texture.transform.GetChild(i).gameObject);
			}

            var tex = this.texture.mainTexture as RenderTexture;
            if (tex != null)
            {
                tex.DiscardContents();
            }
		}

		if (this.timeLabel != null)
			this.timeLabel.text = string.Empty;

		if (this.resultLabel != null)
			this.resultLabel.text = string.Empty;
	}

	/// <summary>
	/// The span divided by three, capped at 45 seconds: a 90-second span plays in 30 seconds and a
	/// 300-second span in 45.
	/// </summary>
	public float ReplayDuration { get { return Mathf.Min(MaxReplayDuration, (this.maxTime - this.minTime) / ReplaySpeed ); } }

    private IEnumerator Replay(Camera c)
    {
        var prefab = Resources.Load<GameObject>("Replay/Character");
        // Game seconds per real second: 3 for a 90-second span and about 6.7 for a 300-second one.
        var timescale = (maxTime - minTime) / ReplayDuration;

        int index = 0;

        for (int i = 0; i < StageScript.Instance.Survivors.Count; i++)
        {
			var survivor = StageScript.Instance.Survivors[i];
            var survivorInstance = Object.Instantiate(prefab);
            survivorInstance.transform.parent = transform;
            // Survivors get indices counting up from 0 for tint and icon depth. The monster gets
            // -1, which CharacterReplay draws in red.
            survivorInstance.GetComponent<CharacterReplay>().Init(survivor, minTime, timescale, index++, this.texture, c);
        }

        if (StageScript.Instance.Monster != null)
        {
            var monsterInstance = Object.Instantiate(prefab);
            monsterInstance.transform.parent = transform;
            monsterInstance.GetComponent<CharacterReplay>().Init(StageScript.Instance.Monster, minTime, timescale, -1, this.texture, c);
        }

		if (resultLabel != null)
		{
			WhiteNoiseGameData gameData = null;
			GameManager.TryGetCurrentGame(out gameData);
			if (gameData != null)
			{
				switch (gameData.LastRoundScore.EndReason)
				{

					case StageScript.EndStageReasons.SurvivorsWon:
					case StageScript.EndStageReasons.Disconnected_SurvivorWon:
						resultLabel.text = "{Survivor}" + Localization.Get("SurvivorWinsShort");
						break;
					case StageScript.EndStageReasons.MonsterWon:
					case StageScript.EndStageReasons.Disconnected_MonsterWon:
						resultLabel.text = "{Monster}" + Localization.Get("MonsterWinsShort");
						break;
					default:
						resultLabel.text = string.Empty;
						break;
				}

			}
			else
			{
				resultLabel.text = string.Empty;
			}
		}

        yield return null;

        // After one frame, so the characters are placed, the texture is cleared to transparent and
        // rendered once.
        c.clearFlags = CameraClearFlags.SolidColor;
        c.backgroundColor = Color.clear;
        c.Render();

        yield return null;

        // From here on only depth is cleared, so earlier frames stay in the color buffer and
        // moving characters leave trails.
        c.clearFlags = CameraClearFlags.Depth;
		var startTime = Time.time;
        while(Time.time-startTime < ReplayDuration)
        {
			// Shows elapsed replay time in game seconds: 10 real seconds at timescale 3 gives 30,
			// shown as 00:30.
			var time = Mathf.FloorToInt((Time.time - startTime) * timescale);
			var minutes = time / 60;
			var seconds = time % 60;
			this.timeLabel.text = "[b]" + minutes.IntToString("00") + ':' + seconds.IntToString("00") + "[/b]";
            yield return null;
        }
    }
}
