/*
 * Sets up the end-of-game HUD in Awake. It starts the mixer's "Fade" transition, plays a random
 * win sound for the winning side, and shows the localized, upper-cased result text.
 */
using UnityEngine;
using UnityEngine.Audio;

public class GameFinishedHud : MonoBehaviour
{
  public AudioClip[] MonsterWinSound;
  public AudioClip[] SurvivorWinSound;

  private void Awake()
  {
    AudioMixerSnapshot snapshot = StageScript.Instance.Mixer.FindSnapshot("Fade");
    // The fade runs for the stage's ending time for this mode and end reason, minus one second.
    snapshot.TransitionTo(StageScript.EndingTime(StageScript.Instance.GameMode, StageScript.Instance.EndReason) - 1f);
    UILabel componentInChildren = this.GetComponentInChildren<UILabel>();
    // Any end reason other than the four win cases shows the no-winner text and plays no sound.
    string key = "NobodyWins";
    switch (StageScript.Instance.EndReason)
    {
      case StageScript.EndStageReasons.SurvivorsWon:
      case StageScript.EndStageReasons.Disconnected_SurvivorWon:
        if (this.SurvivorWinSound != null && this.SurvivorWinSound.Length != 0)
          Lorrevia.Utils.SceneUtils.PlaySound(Lorrevia.Utils.GameMath.PickOne<AudioClip>(this.SurvivorWinSound), true);
        key = "SurvivorWins";
        break;
      case StageScript.EndStageReasons.MonsterWon:
      case StageScript.EndStageReasons.Disconnected_MonsterWon:
        if (this.MonsterWinSound != null && this.MonsterWinSound.Length != 0)
          Lorrevia.Utils.SceneUtils.PlaySound(Lorrevia.Utils.GameMath.PickOne<AudioClip>(this.MonsterWinSound), true);
        key = "MonsterWins";
        break;
    }
    componentInChildren.text = Localization.Get(key).ToUpper();
    // When the local player is the monster, every child sprite is tinted black.
    if (!StageScript.Instance.LocalCharacter.IsMonster)
      return;
    foreach (UISprite componentsInChild in this.GetComponentsInChildren<UISprite>())
      componentsInChild.color = Color.black;
  }
}
