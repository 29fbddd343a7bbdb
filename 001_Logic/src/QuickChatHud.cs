/*
 * Lets an online survivor send quick chat and contextual chat messages. Pressing one of the four
 * QuickChat bindings while no menu is open starts the ShowChat coroutine, which lists that
 * category's four messages. Pressing a binding again within AutoHideTime sends the chosen message
 * through NetworkLogic. The ContextualChat button sends one of three things: the player's current
 * action, the nearest unobstructed object near the screen centre, or a warning about a nearby tape
 * or decoy. Three fields gate input: showCoroutine (a menu is open), lastQuickChat (cooldown after
 * sending) and lastContextualAttempt (throttle).
 */
using System;
using System.Collections;
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// Hud for the quick chat messages
/// </summary>
public class QuickChatHud : MonoBehaviour
{
    /// <summary>
    /// Values 0–3 must stay in binding order: Update casts the pressed QuickChat1+i offset straight
    /// to a category, and the numeric value builds the localization keys.
    /// </summary>
    public enum QuickChatCategories
    {
        Orders = 0,
        Warning,
        Information,
        Chatter,
    }

    private UILabel messagesLabel;
    private UILabel categoryLabel;
    private UIWidget widget;

    private const float AutoHideTime = 1.5f;

    private string charId;
    private InputGroup inputGroup;

    private IEnumerator showCoroutine;
    private float lastContextualAttempt, lastQuickChat;
    private System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

    /// <summary>
    /// Best contextual target found so far; CheckDistance overwrites it by ref only when a
    /// candidate is closer and passes every check.
    /// </summary>
    struct ItemInfo {
        public MonoBehaviour item;
        public float distance;
        public ContextualTypes type;
        public short subType;
        public int index;
        public byte subIndex;
    }

    void Awake()
    {
        messagesLabel = gameObject.GetComponentInChildWithSuffix<UILabel>("Texts",false);
        categoryLabel = gameObject.GetComponentInChildWithSuffix<UILabel>("Category",false);
        widget        = GetComponent<UIWidget>();
        // Starts hidden; ShowChat sets alpha to 1 while a menu is open.
        widget.alpha  = 0;
    }

    void Start()
    {
        inputGroup    = ((LocalEntityMovement)StageScript.Instance.LocalCharacter.Movement).InputGroup;
        charId        = StageScript.Instance.LocalCharacter.Selection.Clothing.CharacterId;

        // Offline games and monster players get no quick chat, so the object is destroyed.
        if (!StageScript.Instance.IsOnline || StageScript.Instance.LocalCharacter.IsMonster) {
            Destroy(gameObject);
        }
    }

    private void OnEnable() {
        // OnEnable can run before any stage exists, so the input group lookup is skipped then;
        // Start sets it anyway.
        if (!BaseStageScript.HasInstance) return;
        inputGroup = ((LocalEntityMovement)StageScript.Instance.LocalCharacter.Movement).InputGroup;
    }

    private void OnSettingsChanged() {
        // Fetches the input group again one frame later through the same path as OnEnable.
        StartCoroutine(Coroutines.DelayOneFrame(OnEnable));
    }

    void OnDisable()
    {
        // A coroutine stopped by deactivation never reaches its own reset at the end, so clearing
        // the field here lets Update open a new menu after re-enabling.
        showCoroutine = null;
    }


    IEnumerator ShowChat(QuickChatCategories category)
    {
        widget.alpha = 1;

        // Keys come from the category number: Warning gives "Emote_Title_1", and its third line
        // below is "Emote_1_2".
        categoryLabel.text = Localization.Get("Emote_Title_"+(int)category);

        stringBuilder.Length = 0;
        for (int i = 0; i < 4; ++i)
        {
            stringBuilder.Append(ControllerBindsText.Get((int)CharacterInput.InputActions.QuickChat1 + i));
            stringBuilder.Append(" ");
            // Only the fourth Chatter line is per-character, with the local CharacterId added to
            // the key, as in "Emote_3_3_" plus the id.
            if (category == QuickChatCategories.Chatter && i == 3)
                stringBuilder.AppendLine(Localization.Get("Emote_" + (int)category + "_" + i + "_" + charId));
            else
                stringBuilder.AppendLine(Localization.Get("Emote_" + (int)category + "_" + i));
        }

        messagesLabel.text = stringBuilder.ToString();

        var startTime = Time.realtimeSinceStartup;

        // Wait one frame before accepting input:
        yield return null;

        // Polls in real time for up to AutoHideTime; the lowest-index binding pressed in a frame
        // is sent, and the menu closes on a send or on timeout.
        while (Time.realtimeSinceStartup - startTime < AutoHideTime)
        {
            bool exit = false;
            for (int i = 0; i < 4; ++i)
            {
                if (inputGroup.IsPressed((int)CharacterInput.InputActions.QuickChat1 + i))
                {
                    SendQuickChat(category, i);
                    exit = true;
                    break;
                }
            }

            if (exit)
                break;

            yield return null;
        }

        // Clearing showCoroutine here lets Update open another menu, subject to the lastQuickChat
        // cooldown.
        showCoroutine = null;
        widget.alpha = 0;
    }


    void SendQuickChat(QuickChatCategories category, int index)
    {
        WhiteNoisePersistentGameData data;
        if (GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out data))
        {
            data.NetworkLogic.SendQuickChat((int) category, index);
        }

        // Stamped even when no persistent data was found, so Update still waits twice AutoHideTime
        // (3 s of game time) before reopening a menu.
        lastQuickChat = Time.time;
    }

    void Update()
    {
        if (showCoroutine == null && Time.time - lastQuickChat > AutoHideTime + AutoHideTime) {

            // Find the index of chat they're pressing in this instant
            QuickChatCategories? showCategory = null;
            // The loop does not break, so the highest pressed index wins: QuickChat1 and
            // QuickChat3 held together open Information.
            for (int i = 0; i < 4; ++i) {
                if (inputGroup.IsPressed((int)CharacterInput.InputActions.QuickChat1 + i)) {
                    showCategory = (QuickChatCategories)i;
                }
            }

            if (showCategory != null) {
                showCoroutine = ShowChat(showCategory.Value);
                StartCoroutine(showCoroutine);
            }
        }

        // At most one contextual attempt per AutoHideTime of game time; the stamp is set before
        // any checks, so an attempt that sends nothing still starts the wait.
        if (Time.time - lastContextualAttempt > AutoHideTime && inputGroup.IsPressed((int)CharacterInput.InputActions.ContextualChat))
        {
            lastContextualAttempt = Time.time;

            Camera c = ((LocalEntityMovement)StageScript.Instance.LocalCharacter.Movement).Camera;

            SurvivorController s = StageScript.Instance.LocalCharacter as SurvivorController;

            // A survivor who is alive and mid-action sends CoverMe with their state, and skips the
            // object scan. subType carries the consumable type or item value, and stays 0 for
            // other states or a missing item.
            if (StageScript.Instance.LocalCharacter.IsSurvivor && s.Data.IsPerformingAction && s.Data.IsAlive) {
                int subType = 0;
                switch (s.Data.State) {
                    case SurvivorData.SurvivorStates.PickingConsumible:
                        if (s.Data.ConsumibleBeingPicked != null) {
                            subType = (int)s.Data.ConsumibleBeingPicked.ConsumibleType;
                        }
                        break;
                    case SurvivorData.SurvivorStates.UsingConsumibleItem:
                        if (s.Data.CurrentConsumibleItem != null) {
                            subType = (int)s.Data.CurrentConsumibleItem.Value;
                        }
                        break;
                }

                WhiteNoisePersistentGameData d;
                if (GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out d)) {
                    d.NetworkLogic.SendContextualChat((short)ContextualTypes.CoverMe, (short)s.Data.State, subType, 0);
                }

                return;
            }

            ItemInfo nearest;

            nearest = new ItemInfo();
            // Starting at float.MaxValue lets the first candidate that passes every check be
            // accepted.
            nearest.distance = float.MaxValue;

            // Iterate over every item that can be seen
            foreach (var special in StageScript.Instance.Specials)
            {
                if (special == null) continue; 

                switch (special.SpecialType)
                {
                    // These special types are never offered as contextual targets.
                    case Special.SpecialTypes.Bait:
                    case Special.SpecialTypes.Wisp:
                    case Special.SpecialTypes.Scarecrow:
                        continue;
                }

                CheckDistance(c, special, ContextualTypes.Special, (short)special.SpecialType, special.Index, 0, ref nearest);
            }

            foreach (var goal in StageScript.Instance.Goals)
            {
                if (goal == null) continue;
                if (goal.IsCleared) continue; 

                // Candidates are scanned in the order specials, goals, consumables, batteries,
                // totems, finale keys. On equal distance the earlier one is kept, because
                // CheckDistance rejects any distance that is not strictly smaller.
                CheckDistance(c, goal, ContextualTypes.Goal, (short)goal.GoalType, goal.GoalIndex, goal.SubIndex, ref nearest);
            }

            foreach (var consumible in StageScript.Instance.Consumibles)
            {
                if (consumible == null) continue;
                if (consumible.IsPicked) continue; 
                

                CheckDistance(c, consumible, ContextualTypes.Consumible, (short)consumible.ConsumibleType, consumible.ConsumibleIndex, 0, ref nearest);
            }

            foreach (var battery in StageScript.Instance.Batteries)
            {
                if (battery == null) continue;
                if (battery.IsPicked) continue;

                CheckDistance(c, battery, ContextualTypes.Battery, 0, battery.BatteryIndex, 0, ref nearest);
            }

            foreach (var totem in StageScript.Instance.Totems)
            {
                if (totem == null) continue;

                CheckDistance(c, totem, ContextualTypes.Totem, 0, totem.Index, 0, ref nearest);
            }

            // Finale keys are considered only while the stage is in its finale.
            if (StageScript.Instance.IsFinale)
            foreach (var key in StageScript.Instance.FinaleKeys) {
                if (key == null) continue;
                CheckDistance(c, key, ContextualTypes.FinaleKey, 0, key.KeyIndex, 0, ref nearest);
            }


            // Sends only when some candidate passed; otherwise the fallback warnings below run for
            // survivors.
            if (nearest.item != null) {
                WhiteNoisePersistentGameData data;
                if (GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out data))
                {
                    data.NetworkLogic.SendContextualChat((short)nearest.type, nearest.subType, nearest.index, nearest.subIndex);
                }
            }
            else if (s != null) {
                // If no item is close, try to warn of monster/decoy/tape near:
                // Goal tapes:
                foreach (var goal in StageScript.Instance.Goals)
                {
                    if (goal == null) continue;
                    if (goal.IsCleared) continue;
                    if (goal.GoalType != 0) continue;
                    // Only goals of type 0 are treated as tapes. They count when the camera is
                    // within 90% of that tape's hear radius for this survivor, and the first match
                    // sends TapeNear and stops.
                    if (Vector3.Distance(c.transform.position, goal.transform.position) < ((TapeInstance)goal).HearRadius(s)*0.9f) {
                        WhiteNoisePersistentGameData data;
                        if (GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out data)) {
                            data.NetworkLogic.SendContextualChat((int)ContextualTypes.TapeNear, 0, 0, 0);
                        }
                        return;
                    }
                }

                // Decoys:
                Decoy nearestDecoy = StageScript.Instance.GetNearestSpecial<Decoy>(c.transform.position);
                if (nearestDecoy != null) {
                    // The nearest decoy uses its full hear radius and sends the same TapeNear type
                    // as a tape; if neither check matches, nothing is sent.
                    if (Vector3.Distance(nearestDecoy.transform.position, c.transform.position) < nearestDecoy.HearRadius(s)) {
                        WhiteNoisePersistentGameData data;
                        if (GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out data)) {
                            data.NetworkLogic.SendContextualChat((int)ContextualTypes.TapeNear, 0, 0, 0);
                        }
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns nothing; it either leaves nearest untouched or replaces all of its fields with this
    /// candidate.
    /// </summary>
    void CheckDistance(Camera c, MonoBehaviour mb, ContextualTypes cType, short subType, int index, byte subIndex, ref ItemInfo nearest) {
        var pos = mb.transform.position;

        // Visual position bias:
        switch (cType) {
            // Raises the test point by a fixed height per type, so the visibility and distance
            // checks use that point, not the object's pivot.
            case ContextualTypes.Totem: pos += new Vector3(0, 1f, 0); break;
            case ContextualTypes.Goal:
                switch ((LandmarkGoalSpawns) subType) {
                    case LandmarkGoalSpawns.BreakEgg: pos += new Vector3(0, 1f, 0); break;
                    case LandmarkGoalSpawns.CombinationLock_Lock: pos += new Vector3(0, 0.5f, 0); break;

                }
                break;
            case ContextualTypes.Consumible: pos += new Vector3(0, 0.08f, 0); break;
            case ContextualTypes.FinaleKey: pos += new Vector3(0, 0.6f, 0); break;
        }
        
        var d = Vector3.Distance(pos, c.transform.position);

        // Rejecting on distance first skips the projection and raycast for anything not closer
        // than the current best.
        if (d >= nearest.distance) return;

        var viewPos = c.WorldToViewportPoint(pos);
        
        // Viewport z is depth in front of the camera, so anything behind the camera or beyond that
        // type's limit is rejected. x must lie in the middle 40% of the screen and y in the middle
        // 60%, so x = 0.75 fails.
        if (!GameMath.Between(0, GameGlobals.ContextualChatMaxDistance(cType), viewPos.z))  return;
        if (!GameMath.Between(0.3f, 0.7f, viewPos.x))  return;
        if (!GameMath.Between(0.2f, 0.8f, viewPos.y)) return;

        var posCamDir = c.transform.position - pos;

        // 10 centimeters to camera to avoid self-raycasting:
        var raycastOrigin = pos + GameMath.VectorSetLength(posCamDir, 0.1f);

        // The direction is recomputed from the shifted origin, so the ray ends exactly at the
        // camera.
        posCamDir = c.transform.position - raycastOrigin;

        // Only the occluder layer blocks the ray; any hit between the object and the camera
        // rejects the candidate.
        if (Physics.Raycast(new Ray(raycastOrigin, posCamDir.normalized), posCamDir.magnitude, 1 << GameGlobals.LayerOccluder)) return;

        nearest.item = mb;
        nearest.distance = d;
        nearest.type = cType;
        nearest.subType = subType;
        nearest.index = index;
        nearest.subIndex = subIndex;
    }
}
