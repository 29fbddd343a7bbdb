/*
 * Shows one skill slot of the HUD for the local character: its icon, its shortcut key label and a
 * fill bar for cooldown or charge, and hides the slot when the skill does not apply. Awake finds
 * the child widgets. OnEnable sets the icon and shortcut text and starts a polling coroutine that
 * feeds enabled state and progress into _updateSkill, or into _updateFlashlight for the
 * flashlight. Start picks monster or survivor colours, subscribes to character events that either
 * play the activation sound or re-run updateDisabledSkills, and then calls updateDisabledSkills
 * once. Static helpers map skill, item and power enums to sprite names and sounds.
 */
using System.Collections;
using System.Collections.Generic;
using Lorrevia.Utils;
using UnityEngine;

public class SkillProgressHud : MonoBehaviour
{
    /// <summary>
    /// Selects the branch taken in OnEnable, Start, updateDisabledSkills and _updateSkill, so one
    /// prefab serves every slot type.
    /// </summary>
    public SkillTypes Skill;
    /// <summary>
    /// Triggered when this power is used
    /// </summary>
    public AudioClip ActivationSfx;
    /// <summary>
    /// Triggered when its powerbar is filled
    /// </summary>
    public AudioClip DoneSfx;
    /// <summary>
    /// Used only when the local character is a monster. Start copies these into progressRefill and
    /// progressDone.
    /// </summary>
    public Color MonsterRefill = Color.cyan;
    public Color MonsterDone = Color.cyan;
    /// <summary>
    /// Survivor counterparts of the monster colours, copied in Start when the local character is
    /// not a monster.
    /// </summary>
    public Color ProgressRefill = Color.cyan;
    public Color ProgressDone = Color.green;

    /// <summary>
    /// Total length of the current flashlight disable, used as a divisor in UpdateFlashlight.
    /// data_OnFlashlightBreak overwrites it. For example, with 4 stored and 1 second left, the bar
    /// shows 0.25.
    /// </summary>
    private float flashlightDisableDuration = 1;
    /// <summary>
    /// Colours actually applied to the bar. Start assigns them from the monster or survivor pair,
    /// depending on the local character's side.
    /// </summary>
    private Color progressDone;
    private Color progressRefill;
    private UISprite icon;
    private UISprite progressBar;
    private UILabel shortcutKey;
    private UISprite flash;
    private AudioSource aSource;
    /// <summary>
    /// Handle to the running flash fade, kept so that a new full-bar event can stop it and restart
    /// the fade from full brightness.
    /// </summary>
    private Coroutine flashCoroutine;

    private void Awake()
    {

        // Children are found by name suffix. Only the flash sprite is treated as optional; icon,
        // progressBar and shortcutKey are used later without null checks.
        this.icon = SceneUtils.GetComponentInChildWithSuffix<UISprite>(this.gameObject, "Icon");
        this.progressBar = SceneUtils.GetComponentInChildWithSuffix<UISprite>(this.gameObject, "ProgressBar");
        this.shortcutKey = SceneUtils.GetComponentInChildWithSuffix<UILabel>(this.gameObject, "Shortcut");
        this.flash = SceneUtils.GetComponentInChildWithSuffix<UISprite>(this.gameObject, "Flash");
        // The flash sprite starts invisible and only lights up briefly through doFlash.
        if (this.flash != null)
        {
            flash.alpha = 0;
        }
        // May be null; useSkill then plays sounds through SceneUtils instead.
        this.aSource = this.GetComponent<AudioSource>();
    }

    /// <summary>
    /// Monsters never count as ghosts. Any other entity is cast to SurvivorController and its data
    /// flag is read.
    /// </summary>
    private bool isGhost(EntityController ent)
    {
        if (ent.IsMonster)
        {
            return false;
        }
        SurvivorController sc = ent as SurvivorController;
        return sc.Data.IsGhost;
    }

    /// <summary>
    /// Returns false for monsters, so every case below that tests !isAlive also hides the slot for
    /// a monster.
    /// </summary>
    private bool isAlive(EntityController ent)
    {
        if (ent.IsMonster)
        {
            return false;
        }
        SurvivorController sc = ent as SurvivorController;
        return sc.Data.IsAlive;
    }

    /// <summary>
    /// Decides visibility from the local character's side, its alive or ghost state, and whether
    /// the game mode is classic. Skill types missing from the switch stay enabled. Because
    /// deactivating a GameObject stops its coroutines, a hidden slot also stops polling, and
    /// reactivating it runs OnEnable again, which restarts polling.
    /// </summary>
    private void updateDisabledSkills()
    {
        bool enabled = true;
        var local = StageScript.Instance.LocalCharacter;
        bool isClassic = GameModesHelper.IsClassic(StageScript.Instance.GameMode);
        switch (Skill)
        {
            case SkillTypes.Flashlight:
                if (local.IsMonster || !isAlive(local))
                {
                    enabled = false;
                }
                break;
            case SkillTypes.Lightstick:
                if (isClassic || local.IsMonster || !isAlive(local))
                {
                    enabled = false;
                }
                break;

            case SkillTypes.GhostLight:
                if (isClassic || local.IsMonster || !isGhost(local))
                {
                    enabled = false;
                }
                break;
            case SkillTypes.Compass:
                if (isClassic)
                {
                    enabled = false;
                }
                break;
            // Shown only for a living survivor outside classic mode who currently holds an item.
            // Dropping or using the item hides the slot through the consumable handlers, and
            // picking a new one brings it back through this check.
            case SkillTypes.ConsumibleItem:
                if (isClassic || !isAlive(local))
                {
                    enabled = false;
                }
                else
                {
                    SurvivorController sc = local as SurvivorController;
                    enabled = sc.Data.CurrentConsumibleItem.HasValue;
                }
                break;
            case SkillTypes.Scream:
                if (local.IsMonster)
                {
                    enabled = false;
                }
                break;
            case SkillTypes.Teleport:
                if (local.IsSurvivor)
                {
                    enabled = false;
                }
                break;
            case SkillTypes.MonsterPower1:
            case SkillTypes.MonsterPower2:
            case SkillTypes.MonsterPower3:
            case SkillTypes.MonsterPower4:
                if (isClassic || local.IsSurvivor)
                {
                    enabled = false;
                }
                break;
        }
        // Unity runs OnEnable only on a real inactive-to-active change, so calling this repeatedly
        // on an already active slot does not restart its coroutines.
        this.gameObject.SetActive(enabled);
        // The parent is expected to hold a UIGrid. Repositioning closes the gap left by a hidden
        // slot, or makes room for a shown one.
        UIGrid grid = this.transform.parent.GetComponent<UIGrid>();
        grid.Reposition();
    }

    /// <summary>
    /// Maps the four power slot types to their slot index. Every other skill type returns Count.
    /// </summary>
    private MonsterPowerIndices GetMonsterPower()
    {
        switch (Skill)
        {
            case SkillTypes.MonsterPower1: return MonsterPowerIndices.One;
            case SkillTypes.MonsterPower2: return MonsterPowerIndices.Two;
            case SkillTypes.MonsterPower3: return MonsterPowerIndices.Three;
            case SkillTypes.MonsterPower4: return MonsterPowerIndices.Four;
        }
        return MonsterPowerIndices.Count;
    }

    /// <summary>
    /// Runs on every activation, before Start on the first one. It resets the flash, refreshes icon
    /// and shortcut text, and starts the polling coroutine that fits the local character's type.
    /// </summary>
    private void OnEnable()
    {
        if (flash != null)
        {
            flash.alpha = 0;
        }
        switch (Skill)
        {
            case SkillTypes.Teleport:
                // Power slots and the consumable slot do not set their icon here: Start sets the
                // power icons from the assigned power, and data_OnConsumiblePicked sets the item
                // icon.
                this.icon.spriteName = GetSkillSprite(Skill);
                this.shortcutKey.text = ControllerBindsText.Get((int)CharacterInput.InputActions.Teleport);
                MonsterController monsterTeleport = StageScript.Instance.LocalCharacter as MonsterController;
                if (monsterTeleport != null)
                {
                    StartCoroutine(UpdateMonsterSkill(monsterTeleport.Data, MonsterSkills.Teleport));
                }
                break;

            case SkillTypes.MonsterPower1:
            case SkillTypes.MonsterPower2:
            case SkillTypes.MonsterPower3:
            case SkillTypes.MonsterPower4:
                MonsterPowerIndices pi = GetMonsterPower();
                // Relies on the four MonsterPower actions being consecutive in CharacterInput.InputActions, in the
                // same order as MonsterPowerIndices.
                this.shortcutKey.text = ControllerBindsText.Get((int)CharacterInput.InputActions.MonsterPower1 +(int)pi);
                MonsterController monsterPower = StageScript.Instance.LocalCharacter as MonsterController;
                if (monsterPower != null)
                {
                    // Relies on MonsterPower1 to MonsterPower4 being consecutive in MonsterSkills and
                    // matching SkillTypes MonsterPower1 to MonsterPower4; for example, MonsterPower3
                    // maps to MonsterPower1 + 2.
                    StartCoroutine(UpdateMonsterPower(monsterPower.Data, MonsterSkills.MonsterPower1 + ((int)Skill - (int)SkillTypes.MonsterPower1)));
                }
                break;

            case SkillTypes.Compass:
                this.icon.spriteName = GetSkillSprite(Skill);
                this.shortcutKey.text = ControllerBindsText.Get((int)CharacterInput.InputActions.Compass);
                // Compass is shared by both sides, so the cast that succeeds decides whether
                // survivor or monster skill data is polled.
                SurvivorController sc = StageScript.Instance.LocalCharacter as SurvivorController;
                if (sc != null)
                {
                    StartCoroutine(UpdateSkill(sc.Data, SurvivorSkills.Compass));
                }

                MonsterController monsterCompass = StageScript.Instance.LocalCharacter as MonsterController;
                if (monsterCompass != null)
                {
                    StartCoroutine(UpdateMonsterSkill(monsterCompass.Data, MonsterSkills.Compass));
                }

                break;

            case SkillTypes.Lightstick:
                this.icon.spriteName = GetSkillSprite(Skill);
                this.shortcutKey.text = ControllerBindsText.Get((int)CharacterInput.InputActions.Flare);
                SurvivorController scl = StageScript.Instance.LocalCharacter as SurvivorController;
                if (scl != null)
                {
                    StartCoroutine(UpdateSkill(scl.Data, SurvivorSkills.Lightstick));
                }
                break;

            case SkillTypes.GhostLight:
                this.icon.spriteName = GetSkillSprite(Skill);
                this.shortcutKey.text = ControllerBindsText.Get((int)CharacterInput.InputActions.Flare);
                SurvivorController scgl = StageScript.Instance.LocalCharacter as SurvivorController;
                if (scgl != null)
                {
                    StartCoroutine(UpdateSkill(scgl.Data, SurvivorSkills.GhostLight));
                }
                break;

            case SkillTypes.ConsumibleItem:
                this.shortcutKey.text = ControllerBindsText.Get((int)CharacterInput.InputActions.ConsumibleItem);
                SurvivorController sc1 = StageScript.Instance.LocalCharacter as SurvivorController;
                if (sc1 != null)
                {
                    StartCoroutine(UpdateSkill(sc1.Data, SurvivorSkills.ConsumibleItem));
                }
                break;

            case SkillTypes.Scream:
                this.icon.spriteName = GetSkillSprite(Skill);
                this.shortcutKey.text = ControllerBindsText.Get((int)CharacterInput.InputActions.Shout);
                SurvivorController sc2 = StageScript.Instance.LocalCharacter as SurvivorController;
                if (sc2 != null)
                {
                    StartCoroutine(UpdateSkill(sc2.Data, SurvivorSkills.Shout));
                }
                break;

            case SkillTypes.Flashlight:
                this.icon.spriteName = GetSkillSprite(Skill);
                this.shortcutKey.text = ControllerBindsText.Get((int)CharacterInput.InputActions.Flashlight);
                // The flashlight polls its own coroutine because its bar shows battery or disable
                // time, not a skill cooldown.
                StartCoroutine(UpdateFlashlight());
                break;
        }
    }


    /// <summary>
    /// Any type not listed as survivor-only counts as a monster skill, including Compass and
    /// Teleport.
    /// </summary>
    public static bool IsMonsterSkill(SkillTypes type)
    {
        switch (type)
        {
            case SkillTypes.Scream:
            case SkillTypes.Flashlight:
            case SkillTypes.Lightstick:
            case SkillTypes.ConsumibleItem:
            case SkillTypes.GhostLight:
                {
                    return false;
                }
        }
        return true;
    }

    /// <summary>
    /// Compass appears in both this list and the monster test, so either side configures a Compass
    /// slot in Start.
    /// </summary>
    public static bool IsSurvivorSkill(SkillTypes type)
    {
        switch (type)
        {
            case SkillTypes.Compass:
            case SkillTypes.Scream:
            case SkillTypes.Flashlight:
            case SkillTypes.Lightstick:
            case SkillTypes.ConsumibleItem:
            case SkillTypes.GhostLight:
                {
                    return true;
                }
        }
        return false;
    }

    /// <summary>
    /// Unlisted types, such as the power slots and the consumable slot, fall back to IconScare.
    /// Start and data_OnConsumiblePicked later replace that icon.
    /// </summary>
    public static string GetSkillSprite(SkillTypes type)
    {
        switch (type)
        {
            case SkillTypes.Compass:
                return "IconCompass";
            case SkillTypes.Flashlight:
                return "IconFlashlight";
            case SkillTypes.Lightstick:
                return "IconLightstick";
            case SkillTypes.GhostLight:
                return "IconGhostLight";
            case SkillTypes.Scream:
                return "IconNoise";
            case SkillTypes.Teleport:
                return "IconTeleport";
        }
        return "IconScare";
    }

    /// <summary>
    /// Medkit and any unlisted item share the medkit icon.
    /// </summary>
    public static string GetSkillSprite(ConsumibleItems type)
    {
        switch (type)
        {
            case ConsumibleItems.Bait: return "IconBait";
            case ConsumibleItems.Incense: return "IconIncense";
            case ConsumibleItems.Flashbang: return "IconFlashbang";
            case ConsumibleItems.EnergyBar: return "IconEnergyBar";
            case ConsumibleItems.Medkit:
            default: return "IconMedkit";
            case ConsumibleItems.Painkillers: return "IconPainkillers";
            case ConsumibleItems.Transmitter: return "IconTransmitter";
        }
    }

    /// <summary>
    /// Powers missing from the switch show IconScare.
    /// </summary>
    public static string GetSkillSprite(MonsterPowers power)
    {
        switch (power)
        {
            case MonsterPowers.Decoy: return "IconDecoy";
            case MonsterPowers.Assault: return "IconGrab";
            case MonsterPowers.TapeJump: return "IconTeleportTarget";
            case MonsterPowers.EMP: return "IconEMP";
            case MonsterPowers.Mandrake: return "IconMandrake";
            case MonsterPowers.Invisible: return "IconInvisible";
            case MonsterPowers.LightsOut: return "IconBreakLights";
            case MonsterPowers.SpeedBoost: return "IconSprint";
            case MonsterPowers.Wisp: return "IconTapeworm";
            case MonsterPowers.Scarecrow: return "IconClone";
            case MonsterPowers.Invulnerable: return "IconInvulnerable";
            case MonsterPowers.Cairn: return "IconCairn";
            case MonsterPowers.Beacon: return "IconBeacon";
            case MonsterPowers.Mourn: return "IconDarksign";
            case MonsterPowers.Scream: return "IconDizzy";
            case MonsterPowers.Spikes: return "IconSpikes";
            case MonsterPowers.SabotageBattery: return "IconSabotageBattery";
            case MonsterPowers.Innocence: return "IconInnocence";
            case MonsterPowers.Explode: return "IconExplode";
            case MonsterPowers.Panic: return "IconPanic";
            case MonsterPowers.SwitchPlaces: return "IconSwap";
            case MonsterPowers.TotemJump: return "IconTeleportTotem";
            case MonsterPowers.PlaceTotem: return "IconTotem";
            case MonsterPowers.Surge: return "IconSurge";
            case MonsterPowers.Terror: return "IconTerror";
        }
        return "IconScare";
    }

    /// <summary>
    /// Loads the MonsterPowerSounds asset from Resources on each call and asks it for the clip of
    /// the given item.
    /// </summary>
    public static AudioClip GetSkillSound(ConsumibleItems type)
    {
        MonsterPowerSounds sounds = Resources.Load<MonsterPowerSounds>(MonsterPowerSounds.ResourcePath);
        return sounds.GetAudio(type);
    }

    public static AudioClip GetSkillSound(MonsterPowers power)
    {
        MonsterPowerSounds sounds = Resources.Load<MonsterPowerSounds>(MonsterPowerSounds.ResourcePath);
        return sounds.GetAudio(power);
    }

    /// <summary>
    /// Runs once after the first OnEnable. Slots whose skill does not belong to the local side get
    /// no colours and no subscriptions; the final updateDisabledSkills call is left to deal with
    /// them.
    /// </summary>
    private void Start()
    {
        if (StageScript.Instance.LocalCharacter.IsMonster)
        {
            if (IsMonsterSkill(Skill))
            {
                var monster = StageScript.Instance.LocalCharacter as MonsterController;
                var data = monster.Data;
                progressDone = MonsterDone;
                progressRefill = MonsterRefill;
                switch (Skill)
                {
                    case SkillTypes.Compass:
                        monster.OnUseCompass += OnMonsterUseCompass;
                        break;
                    case SkillTypes.Teleport:
                        data.OnTeleport += data_OnTeleport;
                        break;
                    case SkillTypes.MonsterPower1:
                    case SkillTypes.MonsterPower2:
                    case SkillTypes.MonsterPower3:
                    case SkillTypes.MonsterPower4:
                        data.OnUsePower += data_OnUsePower;
                        // A power slot's icon and activation sound come from the power actually
                        // assigned to that index, overriding any ActivationSfx set in the
                        // inspector.
                        MonsterPowers mp = data.GetPower(GetMonsterPower());
                        icon.spriteName = GetSkillSprite(mp);
                        ActivationSfx = GetSkillSound(mp);
                        break;
                }
            }
        }
        else
        {
            if (IsSurvivorSkill(Skill))
            {
                var survivor = StageScript.Instance.LocalCharacter as SurvivorController;
                var data = survivor.Data;
                // Death and respawning as a ghost can change which survivor slots apply. For
                // example, the flashlight hides on death and the ghost light appears after
                // respawn, so both events re-run the visibility check.
                data.OnDie += OnDie;
                data.OnRespawnAsGhost += data_OnRespawnAsGhost;
                progressDone = ProgressDone;
                progressRefill = ProgressRefill;
                switch (Skill)
                {
                    case SkillTypes.Flashlight:
                        data.OnFlashlightSwitch += OnFlashlightSwitch;
                        data.OnFlashlightBreak += data_OnFlashlightBreak;
                        break;
                    case SkillTypes.Compass:
                        survivor.OnUseCompass += OnSurvivorUseCompass;
                        break;
                    case SkillTypes.Scream:
                        data.OnShout += OnSurvivorScream;
                        break;
                    case SkillTypes.Lightstick:
                        survivor.OnDropLightstick += OnSurvivorDropLightstick;
                        break;
                    case SkillTypes.GhostLight:
                        survivor.OnDropGhostLight += OnSurvivorDropGhostLight;
                        break;
                    case SkillTypes.ConsumibleItem:
                        data.OnConsumiblePicked += data_OnConsumiblePicked;
                        data.OnUseConsumibleItem += data_OnUseConsumibleItem;
                        data.OnDropConsumibleItem += data_OnDropConsumibleItem;
                        break;
                }
            }
        }

        updateDisabledSkills();
    }

    /// <summary>
    /// The teleport reason is ignored; every teleport plays the activation sound.
    /// </summary>
    void data_OnTeleport(MonsterData.TeleportReason obj)
    {
        useSkill(true);
    }

    /// <summary>
    /// Hides the slot once the item is gone. It comes back when data_OnConsumiblePicked re-runs the
    /// visibility check.
    /// </summary>
    void data_OnDropConsumibleItem(ConsumibleItems arg1, bool arg2)
    {
        gameObject.SetActive(false);
        UIGrid grid = this.transform.parent.GetComponent<UIGrid>();
        grid.Reposition();
    }

    void data_OnUseConsumibleItem(ConsumibleItems obj)
    {
        gameObject.SetActive(false);
        UIGrid grid = transform.parent.GetComponent<UIGrid>();
        grid.Reposition();
        // Plays the used item's own sound rather than ActivationSfx, which this slot never
        // receives from Start.
        SceneUtils.PlaySound(GetSkillSound(obj), false);

    }

    void data_OnConsumiblePicked(SurvivorData survivor, PickableConsumible obj, ConsumibleItems? previous)
    {
        // A sabotaged pickup leaves the previous icon in place, but visibility is still
        // re-evaluated.
        if (!obj.IsSabotaged)
        {
            icon.spriteName = GetSkillSprite(obj.ConsumibleType);
        }
        updateDisabledSkills();
    }

    /// <summary>
    /// Stores how long the break lasts, so that UpdateFlashlight can turn the remaining time into a
    /// fraction.
    /// </summary>
    void data_OnFlashlightBreak(float obj)
    {
        flashlightDisableDuration = obj;
    }

    /// <summary>
    /// The event fires for whichever power was used. Each power slot compares its own assigned
    /// power with the used one, and only a match plays the sound.
    /// </summary>
    void data_OnUsePower(MonsterPowerIndices index, MonsterPowers obj)
    {
        MonsterController monster = StageScript.Instance.LocalCharacter as MonsterController;
        MonsterPowerIndices myType = GetMonsterPower();
        MonsterPowers power = monster.Data.GetPower(myType);
        if (power == obj)
        {
            useSkill(true);
        }
    }

    void data_OnRespawnAsGhost()
    {
        updateDisabledSkills();
    }

    /// <summary>
    /// Refreshes the bar at once with the battery level instead of waiting up to 0.25 s for the
    /// next poll in UpdateFlashlight.
    /// </summary>
    private void OnFlashlightSwitch(bool enabled)
    {
        var sc = (SurvivorController)StageScript.Instance.LocalCharacter;
        _updateFlashlight(enabled, sc.Data.BatteryLife.Progress);
    }

    private void OnSurvivorUseCompass()
    {
        useSkill(true);
    }

    private void OnSurvivorDropLightstick()
    {
        useSkill(true);
    }

    private void OnSurvivorDropGhostLight()
    {
        useSkill(true);
    }

    private void OnMonsterUseCompass()
    {
        useSkill(true);
    }

    private void OnDie()
    {
        updateDisabledSkills();
    }

    private void OnSurvivorScream(bool isGhost, bool penalty)
    {
        useSkill(true);
    }

    /// <summary>
    /// Re-runs OnEnable to refresh the shortcut labels for the new input device.
    /// </summary>
    private void OnGamepadInputChanged()
    {
        this.OnEnable();
    }

    /// <summary>
    /// Does nothing when no stage instance exists. Otherwise it removes handlers from the local
    /// character that matches its current side.
    /// </summary>
    private void OnDestroy()
    {
        if (!BaseStageScript.HasInstance)
        {
            return;
        }
        if (StageScript.Instance.LocalCharacter.IsMonster)
        {
            var monster = StageScript.Instance.LocalCharacter as MonsterController;
            var data = monster.Data;
            monster.OnUseCompass -= OnMonsterUseCompass;
            data.OnUsePower -= data_OnUsePower;
            data.OnTeleport -= data_OnTeleport;
        }
        else
        {

            var survivor = StageScript.Instance.LocalCharacter as SurvivorController;
            var data = survivor.Data;
            data.OnDie -= OnDie;
            data.OnFlashlightSwitch -= OnFlashlightSwitch;
            data.OnFlashlightBreak -= data_OnFlashlightBreak;
            survivor.OnUseCompass -= OnSurvivorUseCompass;
            data.OnShout -= OnSurvivorScream;
            data.OnConsumiblePicked -= data_OnConsumiblePicked;
            data.OnUseConsumibleItem -= data_OnUseConsumibleItem;



        }
    }

    /// <summary>
    /// If the audio source is idle, the clip is assigned and played. If a sound is already playing,
    /// PlayOneShot layers the new one so the current sound is not cut off. Without an AudioSource,
    /// playback goes through SceneUtils.
    /// </summary>
    private void useSkill(bool playSound = true)
    {
        if (playSound && ActivationSfx != null)
        {
            if (aSource != null)
            {
                if (!aSource.isPlaying)
                {
                    aSource.clip = ActivationSfx;
                    aSource.Play();
                }
                else
                {
                    aSource.PlayOneShot(ActivationSfx);
                }
            }
            else
            {
                SceneUtils.PlaySound(ActivationSfx, true);
            }
        }
    }

    /// <summary>
    /// Stops at once for a non-survivor, then polls every 0.25 s. While the flashlight is disabled
    /// the bar shows the remaining disable fraction, for example 2 s left of 4 gives 0.5; otherwise
    /// it shows battery progress.
    /// </summary>
    private IEnumerator UpdateFlashlight()
    {
        var sc = StageScript.Instance.LocalCharacter as SurvivorController;
        if (sc == null)
        {
            yield break;
        }
        SurvivorData sd = sc.Data;
        while (true)
        {
            if (sd.IsFlashlightDisabled)
            {
                _updateFlashlight(
                    sd.FlashlightOn,
                    sd.FlashlightDisabledTimeLeft / flashlightDisableDuration);
            }
            else
            {
                _updateFlashlight(
                    sd.FlashlightOn,
                    sd.BatteryLife.Progress);
            }

            yield return new WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Polls the survivor's skill availability and progress 20 times a second until the object is
    /// disabled or destroyed.
    /// </summary>
    private IEnumerator UpdateSkill(SurvivorData data, SurvivorSkills skill)
    {
        while (true)
        {
            _updateSkill(data.CanUseSkill(skill), data.GetSkillProgress(skill));
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Monster counterpart of UpdateSkill, with the same 0.05 s polling.
    /// </summary>
    private IEnumerator UpdateMonsterSkill(MonsterData data, MonsterSkills skill)
    {
        while (true)
        {
            _updateSkill(data.CanUseSkill(skill), data.GetSkillProgress(skill));
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// The done effects fire only on the step into a full bar, when progress is exactly 1 and the
    /// bar was not already full. They therefore trigger once per refill, not on every poll.
    /// </summary>
    private void _updateSkill(bool enabled, float progress)
    {
        setShortcutEnabled(enabled);
        setIconEnabled(enabled);

        if (progress == 1 && this.progressBar.fillAmount != progress)
        {

            // Flashlight and Scream skip the done sound but still flash.
            switch (Skill)
            {
                case SkillTypes.Flashlight:
                case SkillTypes.Scream:
                    break;
                default:
                    if (DoneSfx != null)
                    {
                        SceneUtils.PlaySound(DoneSfx, false);
                    }
                    break;
            }
            // Stops any fade still running so the flash restarts from full brightness.
            if (flashCoroutine != null)
            {
                StopCoroutine(flashCoroutine);
            }
            flashCoroutine = StartCoroutine(doFlash());
        }

        this.progressBar.fillAmount = progress;
        // The colour is chosen after the fill is written, so a full bar takes the done colour and
        // anything less takes the refill colour.
        this.progressBar.color = this.progressBar.fillAmount >= 1f ? this.progressDone : this.progressRefill;
    }

    private void setIconEnabled(bool enabled)
    {
        this.icon.color = enabled ? Color.white : Color.gray;
    }

    /// <summary>
    /// The shortcut label disappears entirely while the skill cannot be used.
    /// </summary>
    private void setShortcutEnabled(bool enabled)
    {
        this.shortcutKey.alpha = enabled ? 0.8f : 0;
    }

    /// <summary>
    /// Unlike _updateSkill, this keeps the shortcut always visible, greys the icon only while the
    /// light is off, and never plays the done sound or flash.
    /// </summary>
    private void _updateFlashlight(bool enabled, float progress)
    {
        setShortcutEnabled(true);
        setIconEnabled(enabled);
        this.progressBar.fillAmount = progress;
        this.progressBar.color = this.progressBar.fillAmount >= 1f ? this.progressDone : this.progressRefill;
    }


    /// <summary>
    /// The bar follows whichever cooldown has more seconds left, the power's own or the shared one.
    /// For example, an own cooldown of 10 s at 0.8 leaves 2 s and a shared cooldown of 6 s at 0.5
    /// leaves 3 s, so the bar shows 0.5.
    /// </summary>
    private IEnumerator UpdateMonsterPower(MonsterData md, MonsterSkills skill)
    {
        // Reverses the offset used in OnEnable to recover the slot index from the skill. The
        // assigned power type is read once, when the coroutine starts.
        MonsterPowerIndices power = (MonsterPowerIndices)(skill - MonsterSkills.MonsterPower1);
        MonsterPowers type = md.GetPower(power);

        while (true)
        {
            float progressPower = md.GetSkillProgress(skill);
            float progressShared = md.SharedPowerCooldown.Progress;

            float remaining1 = md.GetPowerCooldownTime(power) * (1 - progressPower);
            float remaining2 = md.SharedPowerCooldownTime * (1 - progressShared);
            float progress;
            if ((type == MonsterPowers.Beacon) && (md.BeaconTimeleft > 0))
            {
                // While a Beacon has time left, the bar shows that time over 30 instead of a
                // cooldown. For example, 15 s left shows 0.5.
                progress = md.BeaconTimeleft / 30f;
            }
            else
            {
                progress = (remaining2 > remaining1) ? progressShared : progressPower;
            }
            _updateSkill(md.CanUseSkill(skill), progress);
            yield return new WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Fades the flash linearly from 1 to 0 over 0.15 s of unscaled time, so it still runs when
    /// time scale is 0. At 0.075 s the alpha is 0.5, and it is set to exactly 0 at the end.
    /// </summary>
    private IEnumerator doFlash()
    {
        if (flash != null)
        {
            float startTime = Time.unscaledTime;
            while (Time.unscaledTime - startTime < 0.15f)
            {
                flash.alpha = 1 - Mathf.Clamp01((Time.unscaledTime - startTime) / 0.15f);
                yield return SceneUtils.WaitForEndOfFrame;
            }
            flash.alpha = 0;
        }
    }
}
