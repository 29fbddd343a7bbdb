/*
 * Shows a localized interaction prompt for whatever the local character's body reports as its
 * current interactable. Start caches the widget, label and team, subscribes to the body's change
 * event and calls the handler with null so the prompt starts hidden. The handler hides the prompt,
 * then checks the object for a fixed list of component types that depends on the team. Survivors
 * get a long list of items and props, while any other team only gets totem spawns and bait. Each
 * match sets the label text and makes the widget visible.
 */
using Lorrevia.Utils;
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class InteractionHud : MonoBehaviour
{
    UIWidget widget;
    UILabel label;
    /// <summary>
    /// Read once in Start, so the set of prompts follows the team the character had at that moment.
    /// </summary>
    Teams team;

    void Start()
    {
        widget = GetComponent<UIWidget>();
        label = GetComponentInChildren<UILabel>();
        team = StageScript.Instance.LocalCharacter.Selection.Team;
        StageScript.Instance.LocalCharacter.Body.OnInteractableChange += OnInteractableChange;
        OnInteractableChange(null);
    }

    void OnInteractableChange(GameObject go)
    {
        // The alpha is reset first, so an object with none of the listed components shows no
        // prompt.
        widget.alpha = 0f;

        if (go == null)
            return;

        if (team == Teams.Survivors)
        {
            var tape = go.GetComponent<TapeInstance>();
            // Unity's object-to-bool conversion is false for a missing or destroyed component. The
            // checks are independent: if an object carries several listed components, the text
            // from the last match wins.
            if (tape)
            {
                label.text = ControllerBindsText.GetLocalized("InteractTape");
                widget.alpha = 1f;
            }
            var book = go.GetComponent<BookInstance>();
            if (book)
            {
                label.text = ControllerBindsText.GetLocalized("InteractBook");
                widget.alpha = 1f;
            }
            var lockButton = go.GetComponent<CombinationLockButtonInstance>();
            if (lockButton)
            {
                label.text = ControllerBindsText.GetLocalized("InteractButton");
                widget.alpha = 1f;
            }
            var chest = go.GetComponent<CombinationLockInstance>();
            if (chest)
            {
                label.text = ControllerBindsText.GetLocalized("InteractChest");
                widget.alpha = 1f;
            }
            var ritualItem = go.GetComponent<RitualItemInstance>();
            if (ritualItem)
            {
                label.text = ControllerBindsText.GetLocalized("InteractRitualItem");
                widget.alpha = 1f;
            }
            var pentagram = go.GetComponent<RitualPentagramInstance>();
            if (pentagram)
            {
                label.text = ControllerBindsText.GetLocalized("InteractRitualPentagram");
                widget.alpha = 1f;
            }

            var batteryPick = go.GetComponent<PickableBattery>();
            if (batteryPick)
            {
                label.text = ControllerBindsText.GetLocalized("InteractBattery");
                widget.alpha = 1f;
            }

            var decoy = go.GetComponent<Decoy>();
            if (decoy)
            {
                label.text = ControllerBindsText.GetLocalized("InteractDecoy");
                widget.alpha = 1f;
            }

            var cairn = go.GetComponent<Cairn>();
            if (cairn)
            {
                label.text = ControllerBindsText.GetLocalized("InteractCairn");
                widget.alpha = 1f;
            }

            var spikes = go.GetComponent<Spikes>();
            if (spikes)
            {
                label.text = ControllerBindsText.GetLocalized("InteractSpikes");
                widget.alpha = 1f;
            }
            var emp = go.GetComponent<EMP>();
            if(emp)
            {
                label.text = ControllerBindsText.GetLocalized("InteractEMP");
                widget.alpha = 1f;
            }

            var scarecrow = go.GetComponent<Scarecrow>();
            if (scarecrow)
            {
                label.text = ControllerBindsText.GetLocalized("InteractScarecrow");
                widget.alpha = 1f;
            }

            var mandrake = go.GetComponent<Mandrake>();
            if (mandrake)
            {
                label.text = ControllerBindsText.GetLocalized("InteractMandrake");
                widget.alpha = 1f;
            }

            // For survivors a Totem offers the disable prompt, whereas the monster branch below
            // reacts to TotemSpawn instead.
            var totem = go.GetComponent<Totem>();
            if (totem)
            {
                label.text = ControllerBindsText.GetLocalized("InteractDisableTotem");
                widget.alpha = 1f;
            }

            var key = go.GetComponent<FinaleKeyInstance>();
            if (key)
            {
                label.text = ControllerBindsText.GetLocalized("InteractArtifact");
                widget.alpha = 1f;
            }

            var consumible = go.GetComponent<PickableConsumible>();
            if (consumible)
            {
                // Visibility is set before the switch, so the prompt shows for any consumable. A
                // type not listed in the switch keeps whatever label text was set earlier.
                widget.alpha = 1f;
                switch (consumible.ConsumibleType)
                {
                    case ConsumibleItems.Bait:
                        label.text = ControllerBindsText.GetLocalized("InteractPickBait");
                        break;
                    case ConsumibleItems.Transmitter:
                        label.text = ControllerBindsText.GetLocalized("InteractTransmitter");
                        break;
                    case ConsumibleItems.Incense:
                        label.text = ControllerBindsText.GetLocalized("InteractIncense");
                        break;
                    case ConsumibleItems.Flashbang:
                        label.text = ControllerBindsText.GetLocalized("InteractFlashbang");
                        break;
                    case ConsumibleItems.EnergyBar:
                        label.text = ControllerBindsText.GetLocalized("InteractEnergyBar");
                        break;
                    case ConsumibleItems.Medkit:
                        label.text = ControllerBindsText.GetLocalized("InteractMedkit");
                        break;
                    case ConsumibleItems.Painkillers:
                        label.text = ControllerBindsText.GetLocalized("InteractPainkillers");
                        break;
                }
            }
        }
        else
        {
            // Any team other than Survivors uses this branch.
            var totemSpawn = go.GetComponent<TotemSpawn>();
            if (totemSpawn)
            {
                label.text = ControllerBindsText.GetLocalized("InteractTotem");
                widget.alpha = 1f;
            }
            var bait = go.GetComponent<Bait>();
            if (bait)
            {
                label.text = ControllerBindsText.GetLocalized("InteractBait");
                widget.alpha = 1f;
            }
        }
    }

}
