/*
 * Shows the how-to-play sections as a list of buttons and, for the selected one, a localized
 * title, text and optional picture. Awake creates one button for each entry in SectionIds that has
 * text and wires their clicks. Start then selects the button flagged as starting selected. Each
 * selection change or enable restarts the updateModel coroutine, which after a short delay fills
 * the description, title and texture. It also re-anchors the description around the picture.
 */
using Lorrevia;
using Lorrevia.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class HowToPlayMenu : MonoBehaviour
{
    public UIButton ListButton;
    public UILabel Description;
    public UILabel Title;
    public UITexture Texture;

    private Coroutine updateCoroutine;

    private string LocalizationPrefix = "HowToPlay";
    /// <summary>
    /// Each id forms the localization keys HowToPlay_&lt;id&gt;_Title and
    /// HowToPlay_&lt;id&gt;_Text, and the Resources path HowToPlay/&lt;id&gt; of the section's
    /// picture.
    /// </summary>
    private string[] SectionIds = new string[] {
        "Intro", "Goal", "Clues", "Artifacts", "SurvivorControls", "SurvivorStats", "Flashlights", "Batteries", "Items",
        "MonsterControls", "MonsterStats", "LightStun", "Totems", "MonsterCatch", "Ghosts",
        "Others", "Score", "ClassicMode"};

    private MilkUIButtonController mbc;
    private UIGrid grid;

    void Awake()
    {
        grid = GetComponentInChildren<UIGrid>();

        mbc = GetComponent<MilkUIButtonController>();
        mbc.OnSelectionChange += ButtonOnSelectionChange;

        CreateButtons(grid.transform, ListButton.gameObject);

        for (int i = 0; i < grid.transform.childCount; ++i)
        {
            GameObject g = grid.transform.GetChild(i).gameObject;
            g.transform.Reset();
            UIEventListener.Get(g).onClick += Click;
        }

        grid.Reposition();

        if (Description != null)
            Description.alpha = 0;
    }

    void Start()
    {
        MilkUIAutoButtonKeys manager = grid.GetComponentInChildren<MilkUIAutoButtonKeys>(true);
        if (manager)
            manager.RebindKeys(true);
        MilkUIButtonController mcb = GetComponent<MilkUIButtonController>();
        
        // Setting mcb to null ends the loop after the first button with startsSelected; if no
        // button is flagged, the controller's selection is left as it is.
        for (int i = 0; mcb != null && i < grid.transform.childCount; ++i)
        {
            Transform transform = grid.transform.GetChild(i);
            MilkUIButtonKeys b = transform.GetComponent<MilkUIButtonKeys>();
            if (b != null && b.startsSelected)
            {
                mcb.selectedObject = transform.gameObject;
                mcb = null;
            }
        }

        // The picture stays hidden until a selected section supplies one.
        Texture.gameObject.SetActive(false);
    }

    void ButtonOnSelectionChange(GameObject previous, GameObject selection)
    {
        doUpdateModel();
    }

    void OnEnable()
    {
        doUpdateModel();
    }

    void doUpdateModel()
    {
        if (updateCoroutine != null)
            StopCoroutine(updateCoroutine);

        // Only one update runs at a time; a new selection stops the pending one.
        updateCoroutine = StartCoroutine(updateModel());
    }

    public void Back()
    {
        PanelManager.Instance.Pop(true);
    }

    protected int SelectedIndex
    {
        get
        {
            for (int i = 0; i < grid.transform.childCount; ++i)
            {
                if (grid.GetChild(i).gameObject == mbc.CurrentSelection)
                    return i;
            }
            return -1;
        }
    }

    IEnumerator updateModel()
    {
        // Short delay, so quick scrolling redraws only the last selection.
        yield return new WaitForSeconds(.1f);

        int selectedIndex = SelectedIndex;

        if (Description != null)
        {
            string desc = GetSelectedDescription(selectedIndex);
            Description.alpha = string.IsNullOrEmpty(desc) ? 0 : 1;
            Description.text = desc;

            Texture2D texture = GetSelectedTexture(selectedIndex);

            // With a picture, the description's right edge is anchored to the picture's left side
            // (relative 0); without one, it extends to its parent's right side (relative 1).
            // Anchors are reset and updated at once so the new layout applies immediately.
            if (texture != null)
            {
                Texture.mainTexture = texture;
                Texture.gameObject.SetActive(true);
                Description.rightAnchor.target = Texture.transform;
                Description.rightAnchor.relative = 0;
            }
            else
            {
                Texture.gameObject.SetActive(false);
                Description.rightAnchor.target = Description.transform.parent;
                Description.rightAnchor.relative = 1;
            }

            Description.ResetAnchors();
            Description.UpdateAnchors();
        }
    }

    protected void cleanup()
    {
        // Unregister button events
        for (int i = 0; i < grid.transform.childCount; ++i)
        {
            GameObject g = grid.transform.GetChild(i).gameObject;
            UIEventListener.Get(g).onClick -= Click;
        }
    }

    void OnDestroy()
    {
        cleanup();
    }

    protected void Click(GameObject g)
    {
    }

    void CreateButtons(Transform parent, GameObject buttonPrefab)
    {
        for (int i = 0; i < SectionIds.Length; ++i)
        {
            // Sections whose text is null get no button.
            string description = GetText(i);

            if (description != null)
                CreateButton(parent, buttonPrefab, i);
        }
    }

    protected virtual void CreateButton(Transform parent, GameObject buttonPrefab, int index)
    {
        GameObject button = (GameObject)GameObject.Instantiate(buttonPrefab);

        // The button name carries the section index and title.
        button.name = buttonPrefab.name + ":" + index + "|" + GetTitle(index);

        var label = button.GetComponentInChildren<UILabel>();
        label.text = GetTitle(index);

        button.transform.parent = parent;
    }

    private string GetTitle(int index)
    {
        string key = LocalizationPrefix + "_" + SectionIds[index] + "_Title";

        // Returns null when the title key is missing from the localization data.
        if (Localization.Exists(key))
            return Localization.Get(key);
        else
            return null;
    }

    private string GetText(int index)
    {
        return ControllerBindsText.GetLocalized(LocalizationPrefix + "_" + SectionIds[index] + "_Text");
    }

    private string GetSelectedDescription(int index)
    {
        // Side effect: also fills the Title label, when one is assigned, for the selected section.
        if (Title != null)
            Title.text = GetTitle(index);

        StringBuilder sb = new StringBuilder();
            
        
        // AppendLine leaves a trailing line break after the text.
        sb.AppendLine(GetText(index));

        return sb.ToString();
    }

    private Texture2D GetSelectedTexture(int index)
    {
        // Returns null when the section has no picture, which selects the text-only layout.
        return Resources.Load<Texture2D>("HowToPlay/" + SectionIds[index]);
    }
}
