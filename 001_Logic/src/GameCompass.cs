/*
 * Configures a UICompass for the local player's role and points it at the nearest compass item for
 * that role's team whenever the player uses the compass. Each frame it also sets the compass's
 * target alpha from the player's state before running the base update. Without a stage instance,
 * only the base compass behavior runs.
 */
using Lorrevia.Utils;
using UnityEngine;

public class GameCompass : UICompass
{
  public AudioClip PingSound;

  protected override void Start()
  {
    base.Start();
    if (!BaseStageScript.HasInstance)
      return;
    if (StageScript.Instance.LocalCharacter.IsMonster)
    {
      MinDistanceAngle = 25f;
      MaxDistance = 50f;
      Slices = 3;
      // The spread is 1.2 times one slice's share. For example, the monster's 3 slices give 1/3 ×
      // 1.2 = 0.4.
      Spread = 1f / Slices * 1.2f;
      PingInterval = 0.0f;
      PingLifetime = 5f;
      (StageScript.Instance.LocalCharacter as MonsterController).OnUseCompass += new System.Action(OnUseRadar);
    }
    else
    {
      MinDistanceAngle = 13f;
      MaxDistance = 60f;
      // The survivor slice count comes from the survivor's own data rather than a constant.
      Slices = (StageScript.Instance.LocalCharacter as SurvivorController).Data.CompassSlices;
      Spread = 1f / Slices * 1.2f;
      PingInterval = 0.0f;
      PingLifetime = 5f;
      (StageScript.Instance.LocalCharacter as SurvivorController).OnUseCompass += new System.Action(OnUseRadar);
    }
  }

  /// <summary>
  /// Runs on each compass use. It plays the optional ping sound, retargets to the nearest compass
  /// item for the local player's team from the current position, then pings.
  /// </summary>
  private void OnUseRadar()
  {
    if ((Object) this.PingSound != (Object) null)
      SceneUtils.PlaySound(this.PingSound, true);
    if (StageScript.Instance.LocalCharacter.IsMonster)
    {
      GameObject compassItem = StageScript.Instance.GetNearestCompassItem(StageScript.Instance.LocalCharacter.transform.position, Teams.Monster);
      this.Target = compassItem;
    }
    else
    {
      GameObject compassItem = StageScript.Instance.GetNearestCompassItem(StageScript.Instance.LocalCharacter.transform.position, Teams.Survivors);
      this.Target = compassItem;
    }
    this.Ping();
  }

  protected override void doUpdate()
  {
    if (BaseStageScript.HasInstance)
    {
      if (StageScript.Instance.LocalCharacter.IsMonster)
      {
        MonsterData data = StageScript.Instance.Monster.Data;
        // The monster's compass is visible only in the Standard state, and a survivor's only while
        // it can use skills. A survivor whose data is not SurvivorData leaves the alpha unchanged.
        this.targetAlpha = data.State == MonsterData.MonsterStates.Standard ? 1 : 0;
      }
      else if (StageScript.Instance.LocalCharacter.Data is SurvivorData data)
        this.targetAlpha = (data.CanUseSkills ? 1 : 0);
    }
    base.doUpdate();
  }
}
