/*
 * Shows short, localized help tips on a HUD label for the local player, who is either the monster
 * or a survivor. Tips come from two sources. Start subscribes handlers to game events for the
 * player's role, and a coroutine started in OnEnable polls the game state once per second. Every
 * request goes through TryShowTip, which asks CanShowTip to apply the user's help level and the
 * per-tip and global cooldowns. It then records the show time and replaces any tip on screen with
 * a new fade-in, hold and fade-out sequence. The two timestamps, tipTimes and lastTip, are the
 * shared state that rate-limits the event handlers and the polling together.
 */
using System.Collections;
using System.Collections.Generic;
using Config;
using Lorrevia.Utils;
using UnityEngine;

public class ContextualHelpHud : MonoBehaviour
{
  private const float SameTipInterval = 90f;
  private const float ImportantTipInterval = 7.5f;
  private const float TipInterval = 12.5f;
  private const float TipDuration = 7.5f;
  private const float SpecialGoalTipDistance = 10f;
  private UILabel label;
  private UIWidget widget;
  private EntityController localCharacter;
  private MonsterController monster;
  private SurvivorController survivor;
  private ContextualHelpHud.TipsLevel tipsLevel;
  /// <summary>
  /// Last Time.time each tip key was shown. CanShowTip seeds a missing key with -SameTipInterval,
  /// so a tip is never absent once it has been checked.
  /// </summary>
  private Dictionary<string, float> tipTimes = new Dictionary<string, float>() ;
  /// <summary>
  /// Time of the most recent tip of any kind. Starting at -12.5 lets the global-gap check in
  /// CanShowTip pass as soon as Time.time is above zero.
  /// </summary>
  private float lastTip = -12.5f;
  /// <summary>
  /// Reference to the polling loop. It is kept so OnSettingsChanged can tell whether the loop is
  /// running and stop it.
  /// </summary>
  private IEnumerator updateCoroutine;
  /// <summary>
  /// Reference to the tip currently fading in, holding or fading out. TryShowTip stops it before
  /// starting a new one.
  /// </summary>
  private IEnumerator tipCoroutine;

  private void Awake()
  {
    this.widget = this.GetComponent<UIWidget>();
    // Starts invisible; only ShowTip raises the alpha.
    this.widget.alpha = 0.0f;
    this.label = this.GetComponentInChildren<UILabel>();
  }

  private void Start()
  {
    this.localCharacter = StageScript.Instance.LocalCharacter;
    // The local character is either the monster or a survivor, so only one set of handlers is
    // subscribed. The casts that follow rely on this split.
    if (this.localCharacter.IsMonster)
    {
      this.monster = this.localCharacter as MonsterController;
      this.monster.Data.OnStartTeleport += new System.Action<MonsterData.TeleportReason>(this.Data_OnStartTeleport);
      this.monster.Data.OnUsePower += new System.Action<MonsterPowerIndices, MonsterPowers>(this.Data_OnUsePower);
      this.monster.Data.OnPlaceTotem += new System.Action<TotemSpawn>(this.Data_OnPlaceTotem);
      this.monster.Data.OnFlashed += new System.Action<SurvivorData>(this.Data_OnFlashed);
      StageScript.Instance.OnBeginFinale += new System.Action<SurvivorController>(this.Instance_OnBeginFinale);
    }
    else
    {
      this.survivor = this.localCharacter as SurvivorController;
      this.survivor.Data.OnCaught += new System.Action(this.Data_OnCaught);
      this.survivor.Data.OnConsumiblePicked += new System.Action<SurvivorData, PickableConsumible, ConsumibleItems?>(this.Data_OnConsumiblePicked);
      this.survivor.Data.OnBatteryCharged += new System.Action<SurvivorData, PickableBattery>(this.Data_OnBatteryCharged);
      this.survivor.Data.OnShout += new System.Action<bool, bool>(this.Data_OnShout);
      this.survivor.Data.OnCrazy += new System.Action(this.Data_OnCrazy);
      this.survivor.Data.OnRespawnAsGhost += new System.Action(this.Data_OnRespawnAsGhost);
      this.survivor.Data.OnFlashlightBreak += new System.Action<float>(this.Data_OnFlashlightBreak);
      this.survivor.Data.OnReleased += new System.Action(this.Data_OnReleased);
      this.survivor.Data.OnRunningDisabled += new System.Action<float>(this.Data_OnRunningDisabled);
      this.survivor.OnTeleport += new System.Action<SurvivorController, SurvivorData.TeleportReason, Vector3, Vector3>(this.survivor_OnTeleport);
      // Other survivors' catches and ghost respawns are watched too, so the local survivor gets
      // partner tips. The local survivor is skipped because its own handlers are already attached
      // above.
      foreach (SurvivorController survivor in StageScript.Instance.Survivors)
      {
        if ((UnityEngine.Object) survivor != (UnityEngine.Object) this.survivor)
        {
          survivor.Data.OnCaught += new System.Action(this.OtherSurvivor_OnCaught);
          survivor.Data.OnRespawnAsGhost += new System.Action(this.OtherSurvivor_OnRespawnAsGhost);
        }
      }
      // A survivor also reacts to the monster's power use and to the monster being flashed,
      // through separate handlers from the monster-side ones.
      StageScript.Instance.Monster.Data.OnUsePower += new System.Action<MonsterPowerIndices, MonsterPowers>(this.Data_Survivor_OnUsePower);
      StageScript.Instance.Monster.Data.OnFlashed += new System.Action<SurvivorData>(this.Data_Survivor_OnMonsterFlashed);
      StageScript.Instance.OnBeginFinale += new System.Action<SurvivorController>(this.Instance_OnBeginFinale);
    }
    // OnEnable runs before Start, so tipsLevel is already read from config when this first tip is
    // tried. Since lastTip starts at -12.5 and no key has been shown, the tip passes both
    // cooldowns.
    if (this.localCharacter.IsMonster)
      this.TryShowTip("GameTipMonsterStart", ContextualHelpHud.TipsLevel.All);
    else
      this.TryShowTip("GameTipSurvivorStart", ContextualHelpHud.TipsLevel.All);
  }

  private void OtherSurvivor_OnRespawnAsGhost()
  {
    this.TryShowTip("GameTipOtherSurvivorGhost", ContextualHelpHud.TipsLevel.All);
  }

  private void Data_OnShout(bool isGhost, bool shoutPenalty)
  {
    // Shouting as a ghost gives no tip.
    if (isGhost)
      return;
    this.TryShowTip("GameTipSurvivorShout", ContextualHelpHud.TipsLevel.All, true);
  }

  private void Data_OnBatteryCharged(SurvivorData arg1, PickableBattery arg2)
  {
    // Fires only when a battery object is present and sabotaged. It reuses the same sabotage tip
    // key as sabotaged consumables, so both events share one cooldown.
    if (!((UnityEngine.Object) arg2 != (UnityEngine.Object) null) || !arg2.IsSabotaged)
      return;
    this.TryShowTip("GameTipSurvivorBatterySabotaged", ContextualHelpHud.TipsLevel.Important, true);
  }

  private void Data_OnRunningDisabled(float obj)
  {
    this.TryShowTip("GameTipSurvivorPowerScream", ContextualHelpHud.TipsLevel.All);
  }

  private void survivor_OnTeleport(
    SurvivorController sc,
    SurvivorData.TeleportReason reason,
    Vector3 arg1,
    Vector3 arg2)
  {
    switch (reason)
    {
      case SurvivorData.TeleportReason.Cairn:
        this.TryShowTip("GameTipSurvivorCairnTeleport", ContextualHelpHud.TipsLevel.All);
        break;
      case SurvivorData.TeleportReason.SwitchPlaces:
        this.TryShowTip("GameTipSurvivorSwitchPlacesTeleport", ContextualHelpHud.TipsLevel.All);
        break;
    }
  }

  private void Data_OnConsumiblePicked(
    SurvivorData survivor,
    PickableConsumible arg1,
    ConsumibleItems? arg2)
  {
    // A sabotaged pickup takes priority over the per-type tip, whatever the item type.
    if (arg1.IsSabotaged)
    {
      this.TryShowTip("GameTipSurvivorBatterySabotaged", ContextualHelpHud.TipsLevel.Important, true);
    }
    else
    {
      switch (arg1.ConsumibleType)
      {
        case ConsumibleItems.Bait:
          this.TryShowTip("GameTipSurvivorBait", ContextualHelpHud.TipsLevel.All);
          break;
        case ConsumibleItems.Medkit:
          this.TryShowTip("GameTipSurvivorMedkit", ContextualHelpHud.TipsLevel.All);
          break;
        case ConsumibleItems.Painkillers:
          this.TryShowTip("GameTipSurvivorPainkillers", ContextualHelpHud.TipsLevel.All);
          break;
        case ConsumibleItems.Incense:
          this.TryShowTip("GameTipSurvivorIncense", ContextualHelpHud.TipsLevel.All);
          break;
        case ConsumibleItems.EnergyBar:
          this.TryShowTip("GameTipSurvivorEnergyBar", ContextualHelpHud.TipsLevel.All);
          break;
        case ConsumibleItems.Flashbang:
          this.TryShowTip("GameTipSurvivorFlashbang", ContextualHelpHud.TipsLevel.All);
          break;
        case ConsumibleItems.Transmitter:
          this.TryShowTip("GameTipSurvivorTransmitter", ContextualHelpHud.TipsLevel.All);
          break;
      }
    }
  }

  private void Instance_OnBeginFinale(SurvivorController obj)
  {
    if (this.localCharacter.IsMonster)
      this.TryShowTip("GameTipMonsterFinale", ContextualHelpHud.TipsLevel.All, true);
    else
      this.TryShowTip("GameTipSurvivorFinale", ContextualHelpHud.TipsLevel.All, true);
  }

  private void Data_OnFlashed(SurvivorData obj)
  {
    this.TryShowTip("GameTipMonsterFlashed", ContextualHelpHud.TipsLevel.All, true);
  }

  private void Data_Survivor_OnMonsterFlashed(SurvivorData obj)
  {
    this.TryShowTip("GameTipSurvivorMonsterFlashed", ContextualHelpHud.TipsLevel.All, true);
  }

  private void Data_OnReleased()
  {
    // The near-death tip appears only when one life or fewer remains after release.
    if (this.survivor.Data.LivesLeft > 1)
      return;
    this.TryShowTip("GameTipSurvivorNearDeath", ContextualHelpHud.TipsLevel.All, true);
  }

  private void Data_OnRespawnAsGhost()
  {
    this.TryShowTip("GameTipSurvivorGhost");
  }

  private void Data_OnPlaceTotem(TotemSpawn obj)
  {
    this.TryShowTip("GameTipMonsterTotem");
  }

  /// <summary>
  /// Monster-side handler that maps each power to its own tip key. Powers not listed produce no
  /// tip.
  /// </summary>
  private void Data_OnUsePower(MonsterPowerIndices index, MonsterPowers obj)
  {
    switch (obj)
    {
      case MonsterPowers.Decoy:
        this.TryShowTip("GameTipMonsterPowerDecoy");
        return;
      case MonsterPowers.Mandrake:
        this.TryShowTip("GameTipMonsterPowerMandrake");
        return;
      case MonsterPowers.Invisible:
        this.TryShowTip("GameTipMonsterPowerInvisible");
        return;
      case MonsterPowers.LightsOut:
        this.TryShowTip("GameTipMonsterPowerLightsOut");
        return;
      case MonsterPowers.EMP:
        this.TryShowTip("GameTipMonsterPowerEMP");
        return;
      case MonsterPowers.SpeedBoost:
        this.TryShowTip("GameTipMonsterPowerSpeedBoost");
        return;
      case MonsterPowers.Wisp:
        this.TryShowTip("GameTipMonsterPowerWisp");
        return;
      case MonsterPowers.Assault:
        this.TryShowTip("GameTipMonsterPowerAssault");
        return;
      case MonsterPowers.TapeJump:
        this.TryShowTip("GameTipMonsterPowerTapeJump");
        return;
      case MonsterPowers.TotemJump:
        this.TryShowTip("GameTipMonsterPowerTotemJump");
        return;
      case MonsterPowers.Invulnerable:
        this.TryShowTip("GameTipMonsterPowerInvulnerable");
        return;
      case MonsterPowers.Scarecrow:
        this.TryShowTip("GameTipMonsterPowerScarecrow");
        return;
      case MonsterPowers.Beacon:
        // The beacon tip waits until a beacon has actually been placed.
        if (!((UnityEngine.Object) this.monster.Data.BeaconPlaced != (UnityEngine.Object) null))
          return;
        this.TryShowTip("GameTipMonsterPowerBeacon");
        return;
      case MonsterPowers.Scream:
        this.TryShowTip("GameTipMonsterPowerScream");
        return;
      case MonsterPowers.Spikes:
        this.TryShowTip("GameTipMonsterPowerSpikes");
        return;
      case MonsterPowers.SabotageBattery:
        this.TryShowTip("GameTipMonsterPowerSabotageBattery");
        return;
      case MonsterPowers.Terror:
        this.TryShowTip("GameTipMonsterPowerTerror");
        return;
      case MonsterPowers.Explode:
        this.TryShowTip("GameTipMonsterPowerExplode");
        return;
      case MonsterPowers.Innocence:
        this.TryShowTip("GameTipMonsterPowerInnocence", ContextualHelpHud.TipsLevel.All);
        return;
      case MonsterPowers.SwitchPlaces:
        this.TryShowTip("GameTipMonsterPowerSwitchPlaces", ContextualHelpHud.TipsLevel.All);
        return;
      case MonsterPowers.Cairn:
        this.TryShowTip("GameTipMonsterPowerCairn", ContextualHelpHud.TipsLevel.All);
        return;
      case MonsterPowers.Panic:
        this.TryShowTip("GameTipMonsterPowerPanic", ContextualHelpHud.TipsLevel.All);
        return;
      case MonsterPowers.Surge:
        this.TryShowTip("GameTipMonsterPowerSurge", ContextualHelpHud.TipsLevel.All);
        return;
      case MonsterPowers.Mourn:
        this.TryShowTip("GameTipMonsterPowerMourn", ContextualHelpHud.TipsLevel.All);
        return;
      default:
        return;
    }
  }

  /// <summary>
  /// Survivor-side reaction to the monster's powers. Only five powers give a tip, and four of them
  /// are Important and urgent, so they bypass the global gap and the 90-second same-tip rule.
  /// </summary>
  private void Data_Survivor_OnUsePower(MonsterPowerIndices index, MonsterPowers obj)
  {
    switch (obj)
    {
      case MonsterPowers.Wisp:
        this.TryShowTip("GameTipSurvivorWisp");
        break;
      case MonsterPowers.Invulnerable:
        this.TryShowTip("GameTipSurvivorInvulnerable", ContextualHelpHud.TipsLevel.Important, true);
        break;
      case MonsterPowers.Innocence:
        this.TryShowTip("GameTipSurvivorInnocence", ContextualHelpHud.TipsLevel.Important, true);
        break;
      case MonsterPowers.Explode:
        this.TryShowTip("GameTipSurvivorExplode", ContextualHelpHud.TipsLevel.Important, true);
        break;
      case MonsterPowers.Terror:
        this.TryShowTip("GameTipSurvivorTerror", ContextualHelpHud.TipsLevel.Important, true);
        break;
    }
  }

  private void Data_OnFlashlightBreak(float obj)
  {
    this.TryShowTip("GameTipSurvivorFlashlightBroken", ContextualHelpHud.TipsLevel.Important, true);
  }

  private void Data_OnCrazy()
  {
    this.TryShowTip("GameTipSurvivorCrazy");
  }

  private void Data_OnCaught()
  {
    // No caught tip once the survivor has no lives left.
    if (((SurvivorData) this.localCharacter.Data).LivesLeft <= 0)
      return;
    this.TryShowTip("GameTipSurvivorCaught");
  }

  private void OtherSurvivor_OnCaught()
  {
    this.TryShowTip("GameTipSurvivorPartnerCaught", ContextualHelpHud.TipsLevel.Important);
  }

  private void Data_OnStartTeleport(MonsterData.TeleportReason obj)
  {
    // Light and VictimRescued teleports share one tip key and therefore one cooldown.
    if (obj == MonsterData.TeleportReason.Light || obj == MonsterData.TeleportReason.VictimRescued)
      this.TryShowTip("GameTipMonsterLightTeleport");
    else if (obj == MonsterData.TeleportReason.Goal)
      this.TryShowTip("GameTipMonsterClueTeleport");
    else if (obj == MonsterData.TeleportReason.Flashbang)
      this.TryShowTip("GameTipMonsterFlashbangTeleport");
  }

  private void OnEnable()
  {
    // The help level is re-read from config each time the component is enabled. With Disabled, no
    // polling loop starts, but event tips are still filtered by CanShowTip.
    this.tipsLevel = GameConfig.GameConfigSection.InGameHelp;
    if (this.tipsLevel == ContextualHelpHud.TipsLevel.Disabled)
      return;
    this.updateCoroutine = this.UpdateCoroutine();
    this.StartCoroutine(this.updateCoroutine);
  }

  private void OnDisable()
  {
    // Clearing the reference lets OnSettingsChanged start a fresh loop later.
    this.updateCoroutine = (IEnumerator) null;
  }

  /// <summary>
  /// Re-applies the configured help level. It starts the loop only if none is referenced, and stops
  /// and clears it when help is set to Disabled.
  /// </summary>
  private void OnSettingsChanged()
  {
    this.tipsLevel = GameConfig.GameConfigSection.InGameHelp;
    if (this.tipsLevel != ContextualHelpHud.TipsLevel.Disabled)
    {
      if (this.updateCoroutine != null)
        return;
      this.updateCoroutine = this.UpdateCoroutine();
      this.StartCoroutine(this.updateCoroutine);
    }
    else
    {
      if (this.updateCoroutine == null)
        return;
      this.StopCoroutine(this.updateCoroutine);
      this.updateCoroutine = (IEnumerator) null;
    }
  }

  /// <summary>
  /// Polls once per second and picks the checker for the current role and state. A survivor who is
  /// not alive gets the ghost checks.
  /// </summary>
  private IEnumerator UpdateCoroutine()
  {
    while (true)
    {
      if ((UnityEngine.Object) this.localCharacter != (UnityEngine.Object) null)
      {
        if (this.localCharacter.IsMonster)
          this.UpdateMonster();
        else if (this.survivor.Data.IsAlive)
          this.UpdateSurvivor();
        else
          this.UpdateGhost();
      }
      yield return new WaitForSeconds(1f);
    }
  }

  /// <summary>
  /// Returns true only when the tip was actually started. The Update* checkers use this result to
  /// stop after the first tip shown, so at most one polled tip appears per tick.
  /// </summary>
  private bool TryShowTip(
    string text,
    ContextualHelpHud.TipsLevel level = ContextualHelpHud.TipsLevel.All,
    bool urgent = false)
  {
    // Besides the cooldown checks, the component must be enabled and its object active, because
    // Unity cannot start a coroutine on an inactive object.
    bool shown = this.CanShowTip(text, level, urgent) && this.enabled && this.gameObject.activeInHierarchy;
    if (shown)
    {
      // Stamps both the per-tip time and the global lastTip in one assignment, so this tip blocks
      // itself and all non-urgent tips.
      this.tipTimes[text] = this.lastTip = Time.time;
      // A newer tip interrupts the current one. The new ShowTip restarts the fade from alpha and
      // scale 0.
      if (this.tipCoroutine != null)
        this.StopCoroutine(this.tipCoroutine);
      this.tipCoroutine = this.ShowTip(ControllerBindsText.GetLocalized(text));
      this.StartCoroutine(this.tipCoroutine);
    }
    return shown;
  }

  /// <summary>
  /// Sets the label text, then lerps the widget's alpha and uniform scale together from 0 to 1,
  /// holds for 6.5 seconds, and lerps both back to 0.
  /// </summary>
  private IEnumerator ShowTip(string text)
  {
    this.label.text = text;
    yield return Coroutines.LerpValue(0.0f, 1f, f =>
    {
      this.widget.alpha = f;
      this.widget.transform.localScale = new Vector3(f, f, f);
    }, Coroutines.LerpType.SmoothStep, 0.6f);
    yield return new WaitForSeconds(6.5f);
    yield return Coroutines.LerpValue(1f, 0.0f, f =>
    {
      this.widget.alpha = f;
      this.widget.transform.localScale = new Vector3(f, f, f);
    }, Coroutines.LerpType.SmoothStep, 0.6f);
    // Clearing the reference marks that no tip is running once the fade-out ends.
    this.tipCoroutine = (IEnumerator) null;
  }

  private bool CanShowTip(
    string text,
    ContextualHelpHud.TipsLevel level,
    bool urgent)
  {
    // Relies on the enum order Disabled < Important < All. With the setting at Important, an
    // All-level tip (2 > 1) is rejected, while Important tips (1) pass.
    if (this.tipsLevel < level)
      return false;
    float time = Time.time;
    float lastShown = -SameTipInterval;
    // On a miss, the out value is overwritten with the default, so the -SameTipInterval fallback
    // is written back explicitly. A first-time tip then counts as shown 90 seconds before time
    // zero.
    if (!this.tipTimes.TryGetValue(text, out lastShown))
      this.tipTimes[text] = lastShown = -SameTipInterval;
    // Important tips ignore both the global gap and the urgent flag. They only need 7.5 seconds
    // since this same tip was last shown.
    if (level == ContextualHelpHud.TipsLevel.Important)
      return time - lastShown > ImportantTipInterval;
    // Other tips need the global 12.5-second gap since any tip, unless urgent, and in every case
    // more than 90 seconds since this tip. For example, at Time.time 100 with lastTip 95 and this
    // tip never shown, the check fails unless urgent (5 < 12.5); if urgent, it passes because 100
    // - (-90) = 190 > 90.
    return (urgent || time - this.lastTip > TipInterval) && time - lastShown > SameTipInterval;
  }

  private void UpdateMonster()
  {
    MonsterData data = this.monster.Data;
    if (!GameModesHelper.IsClassic(StageScript.Instance.GameMode))
    {
      // Outside classic mode, the compass hint is considered only when the compass has gone unused
      // for more than its interval plus 10 seconds. It is shown only if the nearest catchable
      // survivor is farther than 25 units.
      if (data.CanUseCompass && (double) Time.time - (double) data.LastCompassUse > (double) data.CompassUseInterval + 10.0)
      {
        float dist;
        if ((UnityEngine.Object) this.monster.GetNearestCatchableSurvivor(false, out dist) != (UnityEngine.Object) null && (double) dist > 25.0 && this.TryShowTip("GameTipMonsterCompass"))
          return;
      }
      // Checks the four power slots, indices 0 to 3. Any usable slot triggers the generic powers
      // tip.
      for (int index = 0; index < 4; ++index)
      {
        if (data.CanUsePower((MonsterPowerIndices) index) && this.TryShowTip("GameTipMonsterPowers"))
          return;
      }
    }
    // TryShowTip is called here for its effect; the return is the last statement either way.
    if (!data.IsDizzy || !this.TryShowTip("GameTipMonsterDizzy"))
      return;
  }

  /// <summary>
  /// Tries survivor tips in a fixed priority order and returns at the first one actually shown. A
  /// tip rejected by its cooldown lets the next lower-priority check run in the same tick.
  /// </summary>
  private void UpdateSurvivor()
  {
    float time = Time.time;
    SurvivorData data = this.survivor.Data;
    bool isClassic = GameModesHelper.IsClassic(StageScript.Instance.GameMode);
    GoalInstance nearestGoal = StageScript.Instance.GetNearestGoal(this.survivor.transform.position);
    if ((UnityEngine.Object) nearestGoal != (UnityEngine.Object) null)
    {
      float distance = Vector3.Distance(nearestGoal.transform.position, this.survivor.transform.position);
      // Compass hint, outside classic mode: the compass must be usable and unused for more than
      // its interval plus 10 seconds, and the nearest goal must be more than 13 units away.
      if (!isClassic && data.CanUseCompass && (double) Time.time - (double) data.LastCompassUse > (double) data.CompassUseInterval + 10.0 && ((double) distance > 13.0 && this.TryShowTip("GameTipSurvivorCompass")))
        return;
      // Within 10 units of the nearest goal, a tip for that goal type is tried. Lock parts share
      // one key, and ritual parts share another.
      if ((double) distance < 10.0)
      {
        switch (nearestGoal.GoalType)
        {
          case LandmarkGoalSpawns.BreakEgg:
            if (this.TryShowTip("GameTipSurvivorPrism"))
              return;
            break;
          case LandmarkGoalSpawns.Books:
            if (this.TryShowTip("GameTipSurvivorBook"))
              return;
            break;
          case LandmarkGoalSpawns.Tape:
            if (this.TryShowTip("GameTipSurvivorTape"))
              return;
            break;
          case LandmarkGoalSpawns.CombinationLock_Lock:
          case LandmarkGoalSpawns.CombinationLock_Button:
            if (this.TryShowTip("GameTipSurvivorLock"))
              return;
            break;
          case LandmarkGoalSpawns.Ritual_Item:
          case LandmarkGoalSpawns.Ritual_Portal:
            if (this.TryShowTip("GameTipSurvivorRitual"))
              return;
            break;
        }
      }
    }
    if ((double) data.CurrentTotemVisibility > 0.0 && this.TryShowTip("GameTipSurvivorTotem"))
      return;
    // Above 0.2 visibility, the monster-seen tip is urgent, so it skips the global gap but still
    // obeys the 90-second same-tip rule. It fires only while the monster is in its Standard state.
    if ((double) data.CurrentMonsterVisibility > 0.200000002980232 && StageScript.Instance.Monster.Data.State == MonsterData.MonsterStates.Standard && this.TryShowTip("GameTipSurvivorSeeMonster", ContextualHelpHud.TipsLevel.All, true))
      return;
    if (data.IsLosingAdditionalSanity && this.TryShowTip("GameTipSurvivorCharm", ContextualHelpHud.TipsLevel.Important, true))
      return;
    if (!isClassic && data.CanUseLightstick && (double) Time.time - (double) data.LastLightstick > (double) data.LightstickInterval + 10.0 && this.TryShowTip("GameTipSurvivorLightstick"))
      return;
    float dist;
    SurvivorController nearestSurvivor = this.survivor.GetNearestSurvivor(true, out dist);
    // Distance bands to the nearest survivor: more than 30 gives Alone, more than 12 up to 30
    // gives StickTogether, and 12 or less gives nothing. For example, 20 units shows
    // StickTogether.
    if ((UnityEngine.Object) nearestSurvivor != (UnityEngine.Object) null)
    {
      if ((double) dist > 30.0)
      {
        if (this.TryShowTip("GameTipSurvivorAlone"))
          return;
      }
      else if ((double) dist > 12.0 && this.TryShowTip("GameTipSurvivorStickTogether"))
        return;
    }
    if ((double) data.BatteryLife.Value < 0.5 && this.TryShowTip("GameTipSurvivorFindBatteries"))
      return;
    if (!isClassic && data.IsFlashlightAvailable && (!data.FlashlightOn && !data.IsFlashlightDisabled) && this.TryShowTip("GameTipSurvivorFlashlightOff2"))
      return;
    // The remaining general tips wait until more than 60 seconds after the stage start time.
    if ((double) time - (double) StageScript.Instance.StartTime <= 60.0)
      return;
    // The short-circuit OR tries the sprint tip only if the flashlight tip was not shown, and the
    // chat tip is the last fallback.
    if (this.TryShowTip("GameTipSurvivorFlashlightOff") || this.TryShowTip("GameTipSurvivorSprintTip"))
      return;
    this.TryShowTip("GameTipSurvivorContextualChat");
  }

  /// <summary>
  /// Ghosts get only the compass hint, under the same mode, cooldown and more-than-13-unit goal
  /// distance rules as living survivors.
  /// </summary>
  private void UpdateGhost()
  {
    SurvivorData data = this.survivor.Data;
    if (GameModesHelper.IsClassic(StageScript.Instance.GameMode) || !data.CanUseCompass || (double) Time.time - (double) data.LastCompassUse <= (double) data.CompassUseInterval + 10.0)
      return;
    GoalInstance nearestGoal = StageScript.Instance.GetNearestGoal(this.survivor.transform.position);
    if (!((UnityEngine.Object) nearestGoal != (UnityEngine.Object) null))
      return;
    float goalDistance = Vector3.Distance(nearestGoal.transform.position, this.survivor.transform.position);
    if ((double) goalDistance <= 13.0 || !this.TryShowTip("GameTipSurvivorCompass"))
      return;
  }

  /// <summary>
  /// Order matters: CanShowTip compares these values numerically, so a higher setting admits every
  /// lower level.
  /// </summary>
  public enum TipsLevel
  {
    Disabled,
    Important,
    All,
  }
}
