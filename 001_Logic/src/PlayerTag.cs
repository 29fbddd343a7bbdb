/*
 * Shows a player's gamerpic, gamertag and one line of info chosen by Info. That line is either the
 * local player's level with a progress bar, or a figure from the last round's score at Index, read
 * from survivor or monster fields by score type. OnEnable shows the current Info at once. When
 * Info changes later, Update starts Switch, which waits FadeTime times Index, fades the Level
 * label and bar out, swaps the content through doSwitchInfo and fades them back in. lastInfo
 * records what is shown, and switchCoroutine keeps two switches from running at once.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using Lorrevia.GameUtils.Mode;
using Logic.Mode;

[RequireComponent(typeof(UIWidget))]
public class PlayerTag : MonoBehaviour
{
	public const float FadeTime = 0.2f;

	public enum PlayerTagInfo
	{
		LocalLevel,
		Score,
		TapesKills,
		SurvivorsSavedCaught,
		LightsticksTotems,
		/// <summary>
		/// Count is not shown as info; it is the starting value of lastInfo, meaning nothing is
		/// shown yet.
		/// </summary>
		Count
	}

	public int Index;
	public PlayerTagInfo Info;
	public UITexture Gamerpic;
	public UILabel Gamertag;
	public UILabel Level;
	public UIProgressBar LevelProgress;
	public bool CheckScoring = true;

	private UIWidget widget;

	private PlayerTagInfo lastInfo = PlayerTagInfo.Count;

	private WhiteNoiseGameData gameData;

	private Coroutine switchCoroutine;

	void Awake()
	{
		this.widget = this.GetComponent<UIWidget>();

		// Every score path checks gameData for null before using it.
		GameManager.TryGetCurrentGame(out this.gameData);
	}

	void OnEnable()
	{	
		// Shows the current info at once with no fade, so Update does not start a Switch on
		// enable.
		// A fade cut short by disabling leaves its coroutine reference and faded alphas behind.
		this.switchCoroutine = null;
		if (this.Level != null)
		{
			this.Level.alpha = 1f;
		}
		if (this.LevelProgress != null)
		{
			this.LevelProgress.alpha = 1f;
		}

		lastInfo = this.Info;
		this.doSwitchInfo();

		switch (this.Info)
		{
		case PlayerTagInfo.LocalLevel:
			{
				if (!PlayerProgressManager.Initialized)
				{
					this.widget.alpha = 0;
					return;
				}

				// Only slot 0 shows the local gamer; any other slot, or no main player, hides the
				// tag.
				if (GameManager.MainPlayerIndex != null && this.Index == 0)
				{
					Lorrevia.Game.ISignedInGamer localGamer = Lorrevia.Game.PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
					if (localGamer != null)
					{
                        Scoring.SurvivorScore survivorScore = null;
						if (this.CheckScoring && this.gameData != null && this.gameData.LastRoundScore != null)
						{
							var score = this.gameData.LastRoundScore.GetFullScoreByIndex(this.Index);
							survivorScore = score as Scoring.SurvivorScore;
						}

						// A survivor who did not survive the last round gets a red, struck-through
						// gamertag.
						if (survivorScore != null && !survivorScore.Survived)
						{
							this.Gamertag.text = "[FF0000][s]" + localGamer.Gamertag + "[/s][-]";
						}
						else
						{
							this.Gamertag.text = localGamer.Gamertag;
						}

						this.Gamerpic.mainTexture = localGamer.GetTexture(Lorrevia.Game.GamerTextureSize.Small);
					}
					else
					{
						this.widget.alpha = 0;
						return;
					}

				}
				else
				{
					this.widget.alpha = 0;
					return;
				}
			}
			break;

		default:
			{
				// Without a scored round, the gamerpic and gamertag are left unchanged.
				if (this.gameData != null && this.gameData.LastRoundScore != null)
				{
					var score = this.gameData.LastRoundScore.GetFullScoreByIndex(this.Index);
					if (score == null)
					{
						this.widget.alpha = 0;
						return;
					}

					this.Gamerpic.mainTexture = score.Gamer.GetTexture(Lorrevia.Game.GamerTextureSize.Small);
					this.Gamertag.text = score.Gamer.Gamertag;
				}
			}
			break;
		}
	}

	private void updateLocalLevel()
	{
		if (!PlayerProgressManager.Initialized)
		{
			return;
		}

		var progress = PlayerProgressManager.Instance.LevelProgress;

        if (PlayerProgressManager.Instance.PlayerLevel == 100)
        {
            progress = 0;
        }

		this.Level.text = Localization.Get("PlayerLevel") + " " + PlayerProgressManager.Instance.PlayerLevel;

        // Progress is experience into the level over experience needed: 150 of 300 gives 0.5, 0 is
        // clamped up to 0.02, and a full 300 is clamped down to 0.97.
        float targetValue = (float)PlayerProgressManager.Instance.LevelProgress / (float)GameGlobals.GetExperienceToNextLevel(PlayerProgressManager.Instance.PlayerLevel);

		targetValue = Mathf.Clamp(targetValue, 0.02f, 0.97f);

		this.LevelProgress.value = targetValue;
		
		// At level 100 the bar is hidden instead.
		this.LevelProgress.gameObject.SetActive(!(PlayerProgressManager.Instance.PlayerLevel == 100));

		this.widget.alpha = 1f;
	}

	private void updateScore()
	{
		if (this.gameData == null || this.gameData.LastRoundScore == null)
		{
			return;
		}

		// LastRoundScore stays null until a round has been scored.
		var score = this.gameData.LastRoundScore.GetFullScoreByIndex(this.Index);
		if (score == null)
		{
			return;
		}

		this.Level.text = Localization.Get("Score") + ": " + score.TotalScore;  // Displays score

		this.widget.alpha = 1f;
	}

	private void updateTapesKills()
	{
		if (this.gameData == null || this.gameData.LastRoundScore == null)
		{
			return;
		}

		var score = this.gameData.LastRoundScore.GetFullScoreByIndex(this.Index);
		if (score == null)
		{
			return;
		}

		// Any score that is not a SurvivorScore is read as a MonsterScore. Survivors show tapes
		// plus special goals, so 3 tapes and 1 goal show 4.
		var survivorScore = score as Scoring.SurvivorScore;
		if (survivorScore != null)
		{
			this.Level.text = Localization.Get("ScoreClues") + ": " + (survivorScore.PickedUpTapes + survivorScore.SpecialGoals); // Clues and special goals scored

		}
		else
		{
			var monsterScore = score as Scoring.MonsterScore;
			this.Level.text = Localization.Get("ScoreSurvivorsKilled") + ": " + monsterScore.SurvivorsKilled; // Displays how many survivors were killed (monster only)
		}

		this.widget.alpha = 1f;
	}

	private void updateSurvivorsSavedCaught()
	{
		if (this.gameData == null || this.gameData.LastRoundScore == null)
		{
			return;
		}

		var score = this.gameData.LastRoundScore.GetFullScoreByIndex(this.Index);
		if (score == null)
		{
			return;
		}

		var survivorScore = score as Scoring.SurvivorScore;
		if (survivorScore != null)
		{
			this.Level.text = Localization.Get("ScoreSurvivorsSaved") + ": " + survivorScore.PartnersSaved; // Displays how many survivors you saved (survivors only)
		}
		else
		{
			var monsterScore = score as Scoring.MonsterScore;
			this.Level.text = Localization.Get("ScoreSurvivorsCaught") + ": " + monsterScore.SurvivorsCaught; // Displays how many survivors were caught (monsters only)
		}

		this.widget.alpha = 1f;
	}

	private void updateLightsticksTotems()
	{
		if (this.gameData == null || this.gameData.LastRoundScore == null)
		{
			return;
		}

		var score = this.gameData.LastRoundScore.GetFullScoreByIndex(this.Index);
		if (score == null)
		{
			return;
		}

		var survivorScore = score as Scoring.SurvivorScore;
		if (survivorScore != null)
		{
			this.Level.text = Localization.Get("ScoreLightsticks") + ": " + survivorScore.LightsticksThrown;
		}
		else
		{
			var monsterScore = score as Scoring.MonsterScore;
			this.Level.text = Localization.Get("ScoreTotems") + ": " + monsterScore.TotemsPlaced;
		}

		this.widget.alpha = 1f;
	}

	private IEnumerator Switch()
	{
		// Staggers tags by slot: with FadeTime 0.2, Index 2 waits 0.4 seconds. This wait uses
		// scaled time, while the fades below use unscaled time.
		yield return new WaitForSeconds(FadeTime * this.Index);

		float startTime = Time.unscaledTime;
		float progress;

		do
		{
			// Progress runs from 0 to 1 over FadeTime seconds of unscaled time, so the fade still
			// advances when timeScale is 0.
			progress = Mathf.Clamp01((Time.unscaledTime - startTime) / FadeTime);

			// A hidden tag does not fade out; it only waits out the fade time.
			if (this.widget.alpha > 0)
			{
				if (this.Level != null)
				{
					this.Level.alpha = 1f-progress;
				}
				if (this.LevelProgress != null)
				{
				    this.LevelProgress.alpha = 1f-progress;
				}
			}

			yield return new WaitForEndOfFrame();
		}
		while (progress < 1f);

		// Content is swapped while the label and bar are fully faded; doSwitchInfo reads Info as
		// it is now, so a change made during the fade-out is picked up here.
		this.doSwitchInfo();

		startTime = Time.unscaledTime;

		do
		{
			progress = Mathf.Clamp01((Time.unscaledTime - startTime) / FadeTime);

			if (this.Level != null)
			{
				this.Level.alpha = progress;
			}
			if (this.LevelProgress != null)
			{
				this.LevelProgress.alpha = progress;
			}

			yield return new WaitForEndOfFrame();
		}
		while (progress < 1f);

		if (this.Level != null)
		{
			this.Level.alpha = 1f;
		}
		if (this.LevelProgress != null)
		{
			this.LevelProgress.alpha = 1f;
		}

		// Clearing the reference lets Update start the next switch.
		switchCoroutine = null;
	}

	private void doSwitchInfo()
	{
		// Each update method sets alpha back to 1 only when it finds data to show, so a failed
		// lookup leaves the tag hidden.
		this.widget.alpha = 0f;

		// Setting lastInfo here stops Update from starting another switch for the same Info.
		this.lastInfo = this.Info;

		switch (this.Info)
		{
		case PlayerTagInfo.LocalLevel:
			this.updateLocalLevel();
			break;
		case PlayerTagInfo.Score:
			this.updateScore();
			break;
		case PlayerTagInfo.LightsticksTotems:
			this.updateLightsticksTotems();
			break;
		case PlayerTagInfo.SurvivorsSavedCaught:
			this.updateSurvivorsSavedCaught();
			break;
		case PlayerTagInfo.TapesKills:
			this.updateTapesKills();
			break;

		}
		// Only LocalLevel uses the progress bar; for that case, updateLocalLevel sets its
		// visibility when progress data is ready.
		if (this.Info != PlayerTagInfo.LocalLevel)
		{
			this.LevelProgress.gameObject.SetActive(false);
		}
	}

	void Update()
	{
		// If Info changes after the content swap of a running switch, lastInfo still differs once
		// that switch ends, so a new switch starts on a later frame.
		if (this.lastInfo != this.Info && this.switchCoroutine == null)
		{
			this.switchCoroutine = this.StartCoroutine(this.Switch());
		}
	}
}
