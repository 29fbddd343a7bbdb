/*
 * Pops up a transient notice with a player's gamertag, a localized message and an icon whenever a
 * stage or monster event is raised. Start subscribes to those events, and each handler builds its
 * text and calls the three-argument Show. That Show stops any notice in progress, fills the
 * widgets and runs a coroutine. The coroutine plays a tween forward, waits four real seconds, then
 * plays it in reverse. A newer message therefore replaces an older one and restarts its timer.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class MessageLabelHud : MonoBehaviour
{
    UIWidget widget;
    public UILabel Message;
    public UILabel Name;
    public UISprite Icon;
    
    void Awake()
    {
        // Fetched in Awake so OnEnable, which runs after Awake but before Start, can already reset
        // the alpha.
        widget = GetComponent<UIWidget>();
    }

    void Start()
    {
        widget.alpha = 0f;
        StageScript.Instance.OnFindTape += Instance_OnFindTape;
        StageScript.Instance.OnReadBook += Instance_OnReadBook;
        StageScript.Instance.OnRitualFinished += Instance_OnRitualFinished;
        StageScript.Instance.OnRitualItemPicked += Instance_OnRitualItemPicked;
        StageScript.Instance.OnLockButtonPushed += Instance_OnLockButtonPushed;
        StageScript.Instance.OnEggBroken += Instance_OnEggBroken;
        StageScript.Instance.OnLockOpen += Instance_OnLockOpen;
        StageScript.Instance.Monster.Data.OnCatchSurvivor += Data_OnCatchSurvivor;
        StageScript.Instance.Monster.Data.OnKillSurvivor += Data_OnKillSurvivor;
        StageScript.Instance.OnOpenFinaleKey += Instance_OnOpenFinaleKey;
    }

    void Instance_OnRitualItemPicked(SurvivorController arg1, RitualItemInstance item, RitualPentagramInstance pentagram)
    {
        // Remaining items are the count required for the initial survivor count minus the items
        // already placed. For example, 5 required and 3 picked shows 2. At zero or below, the
        // "last item" message is used.
        var numRitualItemsAvailable = GameGlobals.Goals_RitualItemsRequired(StageScript.Instance.InitialSurvivorCount) - pentagram.ItemsPicked;

        if (numRitualItemsAvailable > 0)
            Show(arg1.Selection.Gamertag, string.Format(Localization.Get("Message_SurvivorRitualItem"), numRitualItemsAvailable), "IconRitual");
        else
            Show(arg1.Selection.Gamertag, Localization.Get("Message_SurvivorRitualItem_Last"), "IconRitual");
    }

    void Instance_OnLockButtonPushed(SurvivorController arg1, bool correct, CombinationLockButtonInstance button, CombinationLockInstance arg2)
    {
        // The ready message takes precedence. Otherwise the remaining count is the button count
        // minus progress: 4 buttons with progress 1 shows 3.
        if (arg2.CanBeOpen)
            Show(arg1.Selection.Gamertag, Localization.Get("Message_SurvivorLockReady"), "IconLock");
        else
        {
            var value = arg2.Buttons.Count - arg2.CombinationProgress;

            if (correct)
                Show(arg1.Selection.Gamertag, string.Format(Localization.Get("Message_SurvivorLockButtonCorrect"), value), "IconLock");
            else
                Show(arg1.Selection.Gamertag, Localization.Get("Message_SurvivorLockButtonWrong"), "IconLock");
        }
    }

    void Instance_OnOpenFinaleKey(SurvivorController arg1, FinaleKeyInstance arg2)
    {
        Show(arg1.Selection.Gamertag, Localization.Get("Message_OpenFinaleKey"), "IconSigil");
    }

    void Data_OnKillSurvivor(SurvivorData obj)
    {
        Show(obj.Controller.Selection.Gamertag, Localization.Get("Message_SurvivorDead"), "IconDead");
    }

    void Data_OnCatchSurvivor(SurvivorData obj, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState)
    {
        Show(obj.Controller.Selection.Gamertag, Localization.Get("Message_SurvivorCaught"), "IconGrab");
    }

    void Instance_OnFindTape(SurvivorController arg1, TapeInstance arg2)
    {
        Show(arg1.Selection.Gamertag, Localization.Get("Message_SurvivorFindTape"), "IconTape");
    }

    void Instance_OnReadBook(SurvivorController arg1, BookInstance arg2, bool isTarget)
    {
        // Books that are not the target produce no message.
        if (isTarget)
            Show(arg1.Selection.Gamertag, Localization.Get("Message_SurvivorReadBook"), "IconBook");
    }

    void Instance_OnRitualFinished(SurvivorController arg1, RitualPentagramInstance arg2)
    {
        Show(arg1.Selection.Gamertag, Localization.Get("Message_SurvivorFinishRitual"), "IconRitual");
    }

    void Instance_OnLockOpen(SurvivorController arg1, CombinationLockInstance arg2)
    {
        Show(arg1.Selection.Gamertag, Localization.Get("Message_SurvivorOpenLock"), "IconLock");
    }

    void Instance_OnEggBroken(SurvivorController arg1, EggInstance arg2)
    {
        Show(arg1.Selection.Gamertag, Localization.Get("Message_SurvivorBreakPrism"), "IconPrism");
    }

    void Show(string gamertag, string text, string sprite)
    {
        // Stops the previous timer, so its reverse tween never plays and only the new message's
        // timer runs.
        if (showCoroutine != null)
            StopCoroutine(showCoroutine);

        Icon.spriteName = sprite;
        Name.text = gamertag;
        Message.text = text;

        showCoroutine = Show();

        // Unity cannot start a coroutine on an inactive object. When inactive, the labels are
        // still updated but the tween is not played.
        if(gameObject.activeInHierarchy)
        {
            StartCoroutine(showCoroutine);
        }
    }

    void OnEnable()
    {
        // Disabling the object stops any running notice, so re-enabling resets the alpha rather
        // than leaving an interrupted message visible.
        if (widget != null)
            widget.alpha = 0f;
    }

    System.Collections.IEnumerator showCoroutine;
    System.Collections.IEnumerator Show()
    {
        widget.alpha = 0f;

        var tween = GetComponent<MilkUIPlayTween>();
        tween.Reverse = false;
        tween.PlayTween();

        // Real time is used, so the notice still hides while the game is paused.
        yield return new WaitForSecondsRealtime(4f);
        tween.Reverse = true;
        tween.PlayTween();
        showCoroutine = null;
    }
}
