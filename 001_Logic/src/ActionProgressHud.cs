/*
 * Shows a HUD progress bar, with an icon and a fading sound, for the timed actions of the local
 * character. Start subscribes either to the monster's data events or to the survivor's. Each
 * "start" handler calls clearAction, optionally sets audio.clip and icon, and then starts a
 * Progress coroutine. Each finish or cancel handler calls clearAction. Progress fills the bar over
 * a fixed duration or follows the survivor's ActionProgress, then hides the widget. The running
 * enumerator is shared through progressCoroutine, so clearAction can stop it and OnEnable can
 * resume it.
 */
using System.Collections;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// The UIWidget's alpha shows and hides the whole HUD, so every path in this class needs it.
/// </summary>
[RequireComponent(typeof(UIWidget))]
public class ActionProgressHud : MonoBehaviour
{
    /// <summary>
    /// Chooses the icon and bar colour in Progress. It is also stored in lastProgressType, so
    /// "ended" events clear only the bar they belong to.
    /// </summary>
    private enum ProgressType
    {
        Teleporting,
        PlacingTotem,
        Invisibility,
        BanishingTotem,
        ChargingBattery,
        ReadingBook,
        PerformingRitual,
        PickConsumible,
        UseConsumible,
        FinaleKey,
        CastingPower,
        CatchingSurvivor,
        BeingCatched,
        SpeedBoost,
        LightsOut,
        PlacingDecoy,
        PlacingEMP,
        PlacingWisps,
        PlacingScarecrow,
        PlacingCairn,
        PlacingSpikes,
        SwitchPlaces,
        Panic,
        TeleportingAssault,
        Invulnerable,
        Terror,
        TeleportingTape,
        Scream,
        Mourn,
        SabotageBattery,
        Innocence,
        Explode,
        TeleportingTotem,
        PlaceTotem,
        Surge,
        PlacingBeacon,
        PlacingMandrake,
    }

    /// <summary>
    /// Handlers copy one of these into audio.clip before starting Progress. Progress plays whatever
    /// clip is set when its first step runs.
    /// </summary>
    public AudioClip MonsterPowerCharge;
    public AudioClip BatteryRecharge;
    public AudioClip BookReading;
    public AudioClip PowerbarEating;
    public AudioClip RitualInteract;

    private UIProgressBar progressBar;
    private UIWidget widget;

    private MonsterData monsterData;
    private SurvivorData survivorData;

    private UISprite icon;
    /// <summary>
    /// Read in Awake to find the child icon sprite, so it has to hold its value before Awake runs.
    /// </summary>
    public string IconSuffix = "Icon";

    private AudioSource audio;

    /// <summary>
    /// Holds the enumerator of the bar being shown, or null when there is none. clearAction and the
    /// end of Progress both reset it to null.
    /// </summary>
    private IEnumerator progressCoroutine;
    /// <summary>
    /// Set at the first step of Progress and never reset by clearAction. It keeps naming the last
    /// started bar even after that bar is hidden.
    /// </summary>
    private ProgressType lastProgressType;

    private void Awake()
    {
        icon = SceneUtils.GetComponentInChildWithSuffix<UISprite>(gameObject, IconSuffix, true);
        widget = GetComponent<UIWidget>();
        progressBar = GetComponentInChildren<UIProgressBar>();
        // Starts hidden; only Progress makes the widget visible.
        widget.alpha = 0f;
        audio = GetComponent<AudioSource>();
    }

    private void Start()
    {
        // Without a stage no handlers are attached, so the HUD never appears.
        if (BaseStageScript.HasInstance)
        {
            // Only one of monsterData and survivorData is assigned. The survivor handlers pass
            // survivorData to Progress and rely on it being set here.
            if (StageScript.Instance.LocalCharacter.IsMonster)
            {
                var monster = StageScript.Instance.LocalCharacter as MonsterController;
                monsterData = monster.Data;
                monsterData.OnStartUsePower += monsterData_OnStartUsePower;
                monsterData.OnUsePower += monsterData_OnUsePower;
                monsterData.OnStartPlaceTotem += Monster_OnStartPlaceTotem;
                monsterData.OnPlaceTotem += Monster_OnPlaceTotem;
                monsterData.OnStartTeleport += Monster_OnStartTeleport;
                monsterData.OnTeleport += Monster_OnTeleport;
                monsterData.OnSetInvisible += monsterData_OnSetInvisible;
                monsterData.OnSetTerror += monsterData_OnSetTerror;
                monsterData.OnFlashed += monsterData_OnFlashed;
                monsterData.OnCatchSurvivor += monsterData_OnCatchSurvivor;
                monsterData.OnReleaseSurvivor += monsterData_OnReleaseSurvivor;
                monsterData.OnStopSpeedBoost += monsterData_OnStopSpeedBoost;
                monsterData.OnCancelAction += monsterData_OnCancelAction;
            }
            else if (StageScript.Instance.LocalCharacter.IsSurvivor)
            {
                var survivor = StageScript.Instance.LocalCharacter as SurvivorController;
                survivorData = survivor.Data;
                survivorData.OnStartDisableTotem += survivorData_OnStartDisableTotem;
                survivorData.OnDisableTotem += survivorData_OnDisableTotem;
                survivorData.OnStartChargingBattery += survivorData_OnStartChargingBattery;
                survivorData.OnStartReadingBook += survivorData_OnStartReadingBook;
                survivorData.OnStartPerformingRitual += survivorData_OnStartPerformingRitual;
                survivorData.OnStartPickingConsumible += survivorData_OnStartPickingConsumible;
                survivorData.OnConsumiblePicked += survivorData_OnConsumiblePicked;
                survivorData.OnStartUsingConsumibleItem += survivorData_OnStartUsingConsumible;
                survivorData.OnUseConsumibleItem += survivorData_OnUseConsumibleItem;
                survivorData.OnBatteryCharged += survivorData_OnBatteryCharged;
                survivorData.OnStartOpeningFinaleKey += survivorData_OnStartOpeningFinaleKey;
                survivorData.OnFinaleKeyOpened += survivorData_OnFinaleKeyOpened;
                survivorData.OnCancelAction += survivorData_OnCancelAction;
                survivorData.OnCaught += survivorData_OnCaught;
                survivorData.OnReleased += survivorData_OnReleased;
            }
        }
    }

    /// <summary>
    /// Any cancelled monster action hides the bar, whatever it was showing.
    /// </summary>
    private void monsterData_OnCancelAction(MonsterData.MonsterStates obj)
    {
        clearAction();
    }

    private void survivorData_OnCancelAction(SurvivorData.SurvivorStates obj)
    {
        clearAction();
    }

    private void survivorData_OnUseConsumibleItem(ConsumibleItems obj)
    {
        clearAction();
    }

    private void survivorData_OnConsumiblePicked(SurvivorData survivor, PickableConsumible arg1, ConsumibleItems? arg2)
    {
        clearAction();
    }

    /// <summary>
    /// Checks lastProgressType so a stop does not hide an unrelated bar. The speed boost cast bar
    /// also uses SpeedBoost, so a stop during the cast clears it too.
    /// </summary>
    void monsterData_OnStopSpeedBoost()
    {
        if (lastProgressType == ProgressType.SpeedBoost)
        {
            clearAction();
        }
    }

    void survivorData_OnReleased()
    {
        clearAction();
    }

    /// <summary>
    /// Being caught leaves the current bar untouched; the survivor's bar is cleared on OnReleased
    /// instead.
    /// </summary>
    private void survivorData_OnCaught()
    {
    }



    private void monsterData_OnReleaseSurvivor(SurvivorData obj)
    {
        clearAction();
    }

    /// <summary>
    /// After clearing, a red bar counts down the caught survivor's CaughtTimeLeft seconds. The
    /// condition means no bar appears when no survivor is left alive and free.
    /// </summary>
    private void monsterData_OnCatchSurvivor(SurvivorData obj, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState)
    {
        clearAction();

        if (StageScript.Instance.AliveAndFreeSurvivorCount > 0)
        {
            progressCoroutine = Progress(obj.CaughtTimeLeft, ProgressType.CatchingSurvivor);
            StartCoroutine(progressCoroutine);
        }
    }

    private void monsterData_OnFlashed(SurvivorData obj)
    {
        clearAction();

    }

    /// <summary>
    /// Turning invisible shows a 20 s bar that drains from full. For example, after 5 s progress is
    /// 0.25 and the bar shows 0.75. Turning visible clears only if the invisibility bar is the last
    /// one started.
    /// </summary>
    private void monsterData_OnSetInvisible(bool invisible)
    {
        if (invisible)
        {
            clearAction();
            progressCoroutine = Progress(20f, ProgressType.Invisibility, true);
            StartCoroutine(progressCoroutine);
        }
        else if (lastProgressType == ProgressType.Invisibility)
        {
            clearAction();
        }

    }

    /// <summary>
    /// Same pattern as invisibility, with a 15 s draining bar.
    /// </summary>
    private void monsterData_OnSetTerror(bool terror)
    {
        if (terror)
        {
            clearAction();
            progressCoroutine = Progress(15f, ProgressType.Terror, true);
            StartCoroutine(progressCoroutine);
        }
        else if (lastProgressType == ProgressType.Terror)
        {
            clearAction();
        }

    }

    private void survivorData_OnDisableTotem(Totem obj)
    {
        clearAction();
    }

    /// <summary>
    /// Survivor actions use the overload that follows survivorData.ActionProgress, not a fixed
    /// time. clearAction must come before audio.clip is set, because clearAction nulls the clip.
    /// </summary>
    private void survivorData_OnStartDisableTotem(Totem obj)
    {
        clearAction();
        audio.clip = MonsterPowerCharge;
        progressCoroutine = Progress(survivorData, ProgressType.BanishingTotem);
        StartCoroutine(progressCoroutine);
    }

    private void survivorData_OnStartChargingBattery(PickableBattery obj)
    {
        clearAction();
        audio.clip = BatteryRecharge;
        progressCoroutine = Progress(survivorData, ProgressType.ChargingBattery);
        StartCoroutine(progressCoroutine);
    }

    private void survivorData_OnStartReadingBook(BookInstance obj)
    {
        clearAction();
        audio.clip = BookReading;
        progressCoroutine = Progress(survivorData, ProgressType.ReadingBook);
        StartCoroutine(progressCoroutine);
    }

    private void survivorData_OnStartPerformingRitual(RitualPentagramInstance obj)
    {
        clearAction();
        audio.clip = RitualInteract;
        progressCoroutine = Progress(survivorData, ProgressType.PerformingRitual);
        StartCoroutine(progressCoroutine);
    }

    /// <summary>
    /// The icon is set here because the PickConsumible case in Progress does not set one.
    /// </summary>
    private void survivorData_OnStartPickingConsumible(PickableConsumible obj)
    {
        clearAction();
        audio.clip = BatteryRecharge;
        icon.spriteName = SkillProgressHud.GetSkillSprite(obj.ConsumibleType);
        progressCoroutine = Progress(survivorData, ProgressType.PickConsumible);
        StartCoroutine(progressCoroutine);
    }

    /// <summary>
    /// The UseConsumible case in Progress leaves the icon alone, so the item's sprite set below is
    /// what shows.
    /// </summary>
    private void survivorData_OnStartUsingConsumible(ConsumibleItems item)
    {
        clearAction();
        // An energy bar gets the eating sound; every other item reuses the battery recharge clip.
        if (item == ConsumibleItems.EnergyBar)
        {
            audio.clip = PowerbarEating;
        }
        else
        {
            audio.clip = BatteryRecharge;
        }


        icon.spriteName = SkillProgressHud.GetSkillSprite(item);
        progressCoroutine = Progress(survivorData, ProgressType.UseConsumible);
        StartCoroutine(progressCoroutine);
    }

    private void survivorData_OnBatteryCharged(SurvivorData s, PickableBattery obj)
    {
        clearAction();
    }

    private void survivorData_OnStartOpeningFinaleKey(FinaleKeyInstance obj)
    {
        clearAction();
        audio.clip = BatteryRecharge;
        progressCoroutine = Progress(survivorData, ProgressType.FinaleKey);
        StartCoroutine(progressCoroutine);
    }

    private void survivorData_OnFinaleKeyOpened(FinaleKeyInstance obj)
    {
        clearAction();
    }

    private void Monster_OnTeleport(MonsterData.TeleportReason reason)
    {
        clearAction();
    }

    /// <summary>
    /// Starts the cast bar for a monster power, mapping each power to the ProgressType that picks
    /// its icon. Any power not listed falls back to the Invisibility icon and colour.
    /// </summary>
    private void monsterData_OnStartUsePower(MonsterPowerIndices index, MonsterPowers power)
    {
        clearAction();
        audio.clip = MonsterPowerCharge;

        ProgressType type;
        switch (power)
        {
            case MonsterPowers.Decoy:
                type = ProgressType.PlacingDecoy;
                break;

            case MonsterPowers.Invisible:
                type = ProgressType.Invisibility;
                break;

            case MonsterPowers.LightsOut:
                type = ProgressType.LightsOut;
                break;

            case MonsterPowers.Scream:
                type = ProgressType.Scream;
                break;

            case MonsterPowers.SpeedBoost:
                type = ProgressType.SpeedBoost;
                break;

            case MonsterPowers.EMP:
                type = ProgressType.PlacingEMP;
                break;

            case MonsterPowers.Wisp:
                type = ProgressType.PlacingWisps;
                break;

            case MonsterPowers.Cairn:
                type = ProgressType.PlacingCairn;
                break;

            case MonsterPowers.Panic:
                type = ProgressType.Panic;
                break;

            case MonsterPowers.SwitchPlaces:
                type = ProgressType.SwitchPlaces;
                break;

            case MonsterPowers.Spikes:
                type = ProgressType.PlacingSpikes;
                break;

            case MonsterPowers.SabotageBattery:
                type = ProgressType.SabotageBattery;
                break;

            case MonsterPowers.Explode:
                type = ProgressType.Explode;
                break;

            case MonsterPowers.Innocence:
                type = ProgressType.Innocence;
                break;

            case MonsterPowers.Assault:
                type = ProgressType.TeleportingAssault;
                break;

            case MonsterPowers.Scarecrow:
                type = ProgressType.PlacingScarecrow;
                break;

            case MonsterPowers.TapeJump:
                type = ProgressType.TeleportingTape;
                break;

            case MonsterPowers.TotemJump:
                type = ProgressType.TeleportingTotem;
                break;

            case MonsterPowers.PlaceTotem:
                type = ProgressType.PlaceTotem;
                break;

            case MonsterPowers.Invulnerable:
                type = ProgressType.Invulnerable;
                break;

            case MonsterPowers.Mourn:
                type = ProgressType.Mourn;
                break;

            case MonsterPowers.Surge:
                type = ProgressType.Surge;
                break;

            case MonsterPowers.Terror:
                type = ProgressType.Terror;
                break;

            case MonsterPowers.Beacon:
                type = ProgressType.PlacingBeacon;
                break;

            case MonsterPowers.Mandrake:
                type = ProgressType.PlacingMandrake;
                break;

            default:
                type = ProgressType.Invisibility;
                break;
        }
        // Cast time is the power's base duration divided by CastSpeed. For example, a base of 3
        // with CastSpeed 2 gives a 1.5 s bar that fills from empty. A CastSpeed of 0 makes the
        // duration infinite, so the bar stays at 0 until an event clears it.
        progressCoroutine = Progress(GameGlobals.MonsterUsePowerDuration(power) / (float)monsterData.CastSpeed, type);
        StartCoroutine(progressCoroutine);
    }

    /// <summary>
    /// Runs when a power takes effect; some powers then show a draining bar for their active time.
    /// Invisible skips clearAction so the bar started by monsterData_OnSetInvisible keeps running.
    /// Invisible has no case below.
    /// </summary>
    private void monsterData_OnUsePower(MonsterPowerIndices index, MonsterPowers obj)
    {
        if (obj != MonsterPowers.Invisible)
        {
            clearAction();
        }
        switch (obj)
        {
            case MonsterPowers.LightsOut:
                progressCoroutine = Progress(10f, ProgressType.LightsOut, true);
                // Unity cannot start a coroutine on an inactive object. The enumerator is still
                // stored, so OnEnable starts it once the object is active, and its timing counts
                // from then.
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(progressCoroutine);
                }
                break;

            case MonsterPowers.Scream:
                progressCoroutine = Progress(10.5f, ProgressType.Scream, true);
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(progressCoroutine);
                }
                break;

            case MonsterPowers.SpeedBoost:
                progressCoroutine = Progress(10f, ProgressType.SpeedBoost, true);
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(progressCoroutine);
                }
                break;

            case MonsterPowers.Invulnerable:
                progressCoroutine = Progress(15f, ProgressType.Invulnerable, true);
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(progressCoroutine);
                }
                break;

            case MonsterPowers.Terror:
                progressCoroutine = Progress(15f, ProgressType.Terror, true);
                if (gameObject.activeInHierarchy)
                {
                    StartCoroutine(progressCoroutine);
                }
                break;
        }
    }

    /// <summary>
    /// When the component is disabled or inactive, it returns before clearAction, so any current
    /// bar is left as it was. The teleport bar lasts a fixed 2 s with no sound, because clearAction
    /// has nulled the clip.
    /// </summary>
    private void Monster_OnStartTeleport(MonsterData.TeleportReason reason)
    {
        if (!enabled)
        {
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        clearAction();
        progressCoroutine = Progress(2f, ProgressType.Teleporting);
        StartCoroutine(progressCoroutine);
    }

    private void Monster_OnPlaceTotem(TotemSpawn obj)
    {
        clearAction();
    }

    /// <summary>
    /// Duration depends on how many totems the monster has, divided by CastSpeed just as for
    /// powers.
    /// </summary>
    private void Monster_OnStartPlaceTotem(TotemSpawn obj)
    {
        clearAction();
        progressCoroutine = Progress(GameGlobals.MonsterPlaceTotemDuration(monsterData.Totems) / (float)monsterData.CastSpeed, ProgressType.PlacingTotem);
        StartCoroutine(progressCoroutine);
    }

    /// <summary>
    /// Resets sound, coroutine and visibility. Handlers call it first because it nulls audio.clip;
    /// a clip set before this call would be lost.
    /// </summary>
    private void clearAction()
    {
        audio.clip = null;
        audio.Stop();

        if (progressCoroutine != null)
        {
            // The same enumerator object that was started is passed, so exactly that coroutine
            // stops.
            StopCoroutine(progressCoroutine);
        }
        // Nulling the field prevents OnEnable from restarting a cleared bar.
        progressCoroutine = null;
        widget.alpha = 0f;
    }

    /// <summary>
    /// Only hides the widget; progressCoroutine is kept so OnEnable can pick it up again.
    /// </summary>
    private void OnDisable()
    {
        widget.alpha = 0f;
    }

    /// <summary>
    /// Resumes the stored enumerator from its last yield. A fixed-duration bar keeps its original
    /// startTime, so inactive time still counts. For example, a 10 s bar paused at 3 s for 4 s
    /// resumes at 0.7.
    /// </summary>
    private void OnEnable()
    {
        if (progressCoroutine != null)
        {
            widget.alpha = 1f;
            StartCoroutine(progressCoroutine);
        }
    }

    /// <summary>
    /// The duration of 0 is never used, because a non-null survivor makes Progress read
    /// ActionProgress instead of elapsed time.
    /// </summary>
    IEnumerator Progress(SurvivorData survivor, ProgressType progressType, bool reverse = false)
    {
        return Progress(0, progressType, reverse, survivor);
    }

    IEnumerator Progress(float duration, ProgressType progressType, bool reverse = false, SurvivorData survivor = null)
    {
        // The lines before the first yield run only when StartCoroutine takes the first step, not
        // when Progress is called. A bar created while the object is inactive updates
        // lastProgressType only once it starts.
        lastProgressType = progressType;
        progressBar.foregroundWidget.color = Color.white;
        // Volume begins at 0 and is raised by the loop below, so the clip fades in.
        audio.volume = 0f;

        if (audio.clip != null)
        {
            // Starts at a random point in the first half of the clip.
            audio.time = UnityEngine.Random.value * 0.5f * audio.clip.length;
            audio.Play();
        }

        // Types without a case here, such as UseConsumible, keep the icon already on the sprite.
        // Only some reversed bars turn cyan; others stay white unless set below.
        switch (progressType)
        {
            case ProgressType.SpeedBoost:
                progressBar.foregroundWidget.color = reverse ? Color.cyan : Color.white;
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.SpeedBoost);
                break;

            case ProgressType.LightsOut:
                progressBar.foregroundWidget.color = reverse ? Color.cyan : Color.white;
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.LightsOut);
                break;
            case ProgressType.Mourn:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Mourn);
                break;

            case ProgressType.Surge:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Surge);
                break;

            case ProgressType.Scream:
                progressBar.foregroundWidget.color = reverse ? Color.cyan : Color.white;
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Scream);
                break;

            case ProgressType.Teleporting:
                icon.spriteName = SkillProgressHud.GetSkillSprite(SkillTypes.Teleport);
                break;

            case ProgressType.PlacingDecoy:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Decoy);
                break;

            case ProgressType.PlacingCairn:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Cairn);
                break;

            case ProgressType.PlacingBeacon:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Beacon);
                break;

            case ProgressType.PlacingMandrake:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Mandrake);
                break;

            case ProgressType.SabotageBattery:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.SabotageBattery);
                break;

            case ProgressType.Explode:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Explode);
                break;

            case ProgressType.PlacingSpikes:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Spikes);
                break;

            case ProgressType.SwitchPlaces:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.SwitchPlaces);
                break;

            case ProgressType.Panic:
                progressBar.foregroundWidget.color = reverse ? Color.cyan : Color.white;
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Panic);
                break;

            case ProgressType.Invisibility:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Invisible);
                progressBar.foregroundWidget.color = reverse ? Color.cyan : Color.white;
                break;

            case ProgressType.ChargingBattery:
                icon.spriteName = SkillProgressHud.GetSkillSprite(SkillTypes.Flashlight);
                progressBar.foregroundWidget.color = Color.yellow;
                break;

            case ProgressType.ReadingBook:
                icon.spriteName = "IconBook";
                break;

            case ProgressType.PerformingRitual:
                icon.spriteName = "IconRitual";
                break;

            case ProgressType.UseConsumible:
                break;

            case ProgressType.PickConsumible:
                progressBar.foregroundWidget.color = Color.yellow;
                break;

            case ProgressType.FinaleKey:
                icon.spriteName = "IconSigil";
                break;

            case ProgressType.CatchingSurvivor:
            case ProgressType.BeingCatched:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Assault);
                progressBar.foregroundWidget.color = Color.red;
                break;

            case ProgressType.PlacingTotem:
            case ProgressType.BanishingTotem:
                icon.spriteName = "IconTotem";
                break;

            case ProgressType.PlacingWisps:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Wisp);
                break;

            case ProgressType.PlacingEMP:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.EMP);
                break;

            case ProgressType.TeleportingAssault:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Assault);
                break;

            case ProgressType.Terror:
                progressBar.foregroundWidget.color = reverse ? Color.cyan : Color.white;
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Terror);
                break;

            case ProgressType.Invulnerable:
                progressBar.foregroundWidget.color = reverse ? Color.cyan : Color.white;
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Invulnerable);
                break;

            case ProgressType.Innocence:
                progressBar.foregroundWidget.color = reverse ? Color.cyan : Color.white;
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Innocence);
                break;

            case ProgressType.PlacingScarecrow:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.Scarecrow);
                break;

            case ProgressType.TeleportingTape:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.TapeJump);
                break;

            case ProgressType.TeleportingTotem:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.TotemJump);
                break;

            case ProgressType.PlaceTotem:
                icon.spriteName = SkillProgressHud.GetSkillSprite(MonsterPowers.PlaceTotem);
                break;
        }

        // The bar is reset to empty before the widget is shown, so the previous value never
        // flashes.
        progressBar.value = 0f;
        progressBar.alpha = 1f;
        widget.alpha = 1f;

        float startTime = Time.time;


        // A do-while always draws at least one frame, even when the action is already finished.
        float progress = 0f;
        do
        {
            if (survivor != null)
            {
                // Once the survivor stops performing an action, progress becomes 1 and the loop
                // ends. The bar closes itself even if no finish event arrives.
                progress = survivor.IsPerformingAction ? survivor.ActionProgress : 1;
            }
            else
            {
                // Elapsed time over duration, clamped to 0..1. For example, 0.5 s into a 2 s
                // teleport gives 0.25.
                progress = Mathf.Clamp01((Time.time - startTime) / duration);
            }

            if (audio.clip != null && audio.isPlaying)
            {
                float volume = 0f;
                // Volume rises linearly to 1 at progress 0.9, then falls. At 0.45 it is 0.5. At
                // 1.0 it is 1 − 0.1/0.9 ≈ 0.89, then audio.Stop cuts it.
                if (progress < 0.9f)
                {
                    volume = progress / 0.9f;
                }
                else
                {
                    volume = 1f - (progress - 0.9f) * (1f / 0.9f);
                }
                audio.volume = volume;
            }

            if (!reverse)
            {
                progressBar.value = progress;
            }
            else
            {
                // A reversed bar empties as progress grows, showing time remaining.
                progressBar.value = 1f - progress;
            }
            // Advances once per frame at the end of the frame.
            yield return SceneUtils.WaitForEndOfFrame;
        } while (progress < 1f);

        // Finishing hides the widget and stops the sound but leaves audio.clip set.
        widget.alpha = 0f;
        audio.Stop();

        // Cleared so a later OnEnable does not restart a finished bar.
        progressCoroutine = null;
    }

    /// <summary>
    /// Detaches the listed monster handlers from monsterData. This runs only while a stage exists
    /// and a monster was bound.
    /// </summary>
    private void OnDestroy()
    {
        if (BaseStageScript.HasInstance && monsterData != null)
        {
            monsterData.OnStartPlaceTotem -= Monster_OnStartPlaceTotem;
            monsterData.OnPlaceTotem -= Monster_OnPlaceTotem;
            monsterData.OnStartTeleport -= Monster_OnStartTeleport;
            monsterData.OnTeleport -= Monster_OnTeleport;
            monsterData.OnStartUsePower -= monsterData_OnStartUsePower;
            monsterData.OnUsePower -= monsterData_OnUsePower;
            monsterData.OnCancelAction -= monsterData_OnCancelAction;
        }
    }
}
