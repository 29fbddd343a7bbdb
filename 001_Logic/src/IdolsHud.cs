/*
 * Shows the number of totems, only to the monster player. The label is refreshed on start and
 * whenever the stage reports a totem being placed or removed.
 */
using Lorrevia.Utils;
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class IdolsHud : MonoBehaviour
{
    UIWidget widget;
    public UILabel ValueLabel;

    void Start()
    {
        if (BaseStageScript.HasInstance)
        {
            // Any non-monster local character deactivates the object and returns before the widget
            // is cached or events are subscribed.
            if (!(StageScript.Instance.LocalCharacter is MonsterController))
            {
                gameObject.SetActive(false);
                return;
            }

            StageScript.Instance.OnTotemPlaced += OnTotemChange;
            StageScript.Instance.OnTotemRemoved += OnTotemChange;
        }

        widget = GetComponent<UIWidget>();
        updateLabels();
    }

    void OnTotemChange(Totem totem)
    {
        updateLabels();
    }

    void OnDestroy()
    {
        if (BaseStageScript.HasInstance)
        {
            StageScript.Instance.OnTotemPlaced -= OnTotemChange;
            StageScript.Instance.OnTotemRemoved -= OnTotemChange;
        }
    }

    void updateLabels()
    {
        var totals = StageScript.Instance.Totems.Count;
        // The widget sits on this same GameObject, so a count of zero deactivates the object
        // itself. The totem events still arrive and turn it back on once a totem exists.
        widget.gameObject.SetActive(totals > 0);

        if (ValueLabel == null)
            return;

        ValueLabel.text = totals.ToString();
    }
}
