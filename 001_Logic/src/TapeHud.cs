/*
 * Shows how many goals remain before the finale, and after the finale begins, how many finale keys
 * remain, with wording that depends on the local character's side. Start subscribes to stage
 * events when a stage exists, and every handler calls updateLabels, which reads the counters from
 * StageScript and hides the widget once the target is reached.
 */
using System;
using Lorrevia.Utils;
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class TapeHud : MonoBehaviour
{
    public UILabel TextLabel;
    public UILabel ValueLabel;
    private UIWidget widget;

    private void Start()
    {
        if (BaseStageScript.HasInstance)
        {
            StageScript.Instance.OnClearGoal += OnClearGoal;
            StageScript.Instance.OnBeginFinale += Instance_OnBeginFinale;
            StageScript.Instance.OnOpenFinaleKey += Instance_OnOpenFinaleKey;
        }
        // The widget is fetched before the first updateLabels call, because that call toggles the
        // widget's GameObject.
        widget = GetComponent<UIWidget>();

        updateLabels();
    }

    private void Instance_OnOpenFinaleKey(SurvivorController arg1, FinaleKeyInstance arg2)
    {
        updateLabels();
    }

    private void Instance_OnBeginFinale(SurvivorController survivor)
    {
        updateLabels();
    }

    private void OnDestroy()
    {
        if (BaseStageScript.HasInstance)
        {
            StageScript.Instance.OnClearGoal -= OnClearGoal;
        }
    }

    private void OnClearGoal(SurvivorController sc, GoalInstance tape, bool monsterTeleported)
    {
        updateLabels();
    }

    private void updateLabels()
    {
        if (!StageScript.Instance.IsFinale)
        {
            int collectedTapes = StageScript.Instance.ClearedGoals;
            // The goal total is fixed at 8. For example, 6 cleared shows 2 with the plural key, 7
            // shows 1 with the singular key, and 8 hides the widget.
            int maxTapes = 8;
            int tapesLeft = Math.Max(0, maxTapes - collectedTapes);

            // The handlers are plain event delegates, so they still run while this object is
            // inactive, and the widget can reappear when the finale starts.
            widget.gameObject.SetActive(collectedTapes < maxTapes);

            // Both labels are optional; the method returns early when either one is missing.
            if (ValueLabel == null)
            {
                return;
            }

            ValueLabel.text = tapesLeft.ToString();

            bool local_is_monster = StageScript.Instance.LocalCharacter.IsMonster;
            if (TextLabel == null)
            {
                return;
            }
            if (tapesLeft <= 1)
            {
                TextLabel.text = Localization.Get(local_is_monster ? "DefendClue" : "FindClue");
            }
            else
            {
                TextLabel.text = Localization.Get(local_is_monster ? "DefendClues" : "FindClues");
            }
        }
        else
        {
            // This counter holds the number of keys opened so far; the remaining count is the
            // number needed minus that value, floored at 0.
            int keysLeft = StageScript.Instance.OpenedFinaleKeys;
            // The number of keys needed depends on how many survivors the stage started with.
            int keysNeeded =GameGlobals.FinalePickCount( StageScript.Instance.InitialSurvivorCount);
            int keysLeftCnt = Math.Max(0, keysNeeded - keysLeft);

            widget.gameObject.SetActive(keysLeft < keysNeeded);

            if (ValueLabel == null)
            {
                return;
            }

            ValueLabel.text = keysLeftCnt.ToString();

            bool local_is_monster = StageScript.Instance.LocalCharacter.IsMonster;
            if (TextLabel == null)
            {
                return;
            }
            TextLabel.text = Localization.Get(local_is_monster ? "StopRitual" : "PerformRitual");
        }
    }
}
