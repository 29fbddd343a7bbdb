/*
 * Shows a list of gallery entries and a preview of the selected one, with all content supplied by
 * an IGalleryHandler. The preview covers lock text, descriptions, stat bars, perks, powers and a
 * 3D model placed under a named scene node. CreateGalleryList instantiates the prefab and attaches
 * the handler, and Awake then asks the handler to build the buttons and wires their clicks. Each
 * selection change or enable restarts the single updateModel coroutine, which reads the current
 * button index and redraws everything from the handler. Clicks, skin cycling and Back go to the
 * handler unless it locks interactions, and OnDestroy lets the handler and unused assets go.
 */
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GalleryListMenu : MonoBehaviour
{
    /// <summary>
    /// NGUI colour tags; each use below is closed with [-] so the colour covers only the text
    /// between them.
    /// </summary>
    public const string StatYellowTag = "[FFDD22]";
    public const string StatRedTag = "[FF1111]";
    public const string StatDarkRedTag = "[350202]";
    public const string StatGreenTag = "[11FF77]";
    public const string StatWhiteTag = "[FFFFFF]";
    public const string StatOrangeTag = "[FF8811]";
    public const string StatGrayTag = "[070707]";

    public UILabel SectionTitle;
    public UIButton ListButton;
    public UILabel Description;
    public UIWidget StatWidget;
    public UIGrid StatGrid;
    public UIWidget PerkWidget;
    public UIGrid PerkGrid;
    public UIWidget PowerWidget;
    public UIGrid PowerGrid;
    public UILabel Locked;
    public UILabel StatDescription;

    /// <summary>
    /// Must be set before Awake runs, because everything the menu shows and does is asked of this
    /// object.
    /// </summary>
    public IGalleryHandler Handler;
    /// <summary>
    /// Scene node found through the handler's model root name; its children are the current preview
    /// model and are cleared before each new one.
    /// </summary>
    private GameObject modelNodeGO;
    /// <summary>
    /// The running updateModel coroutine, kept so a new selection can stop the previous one while
    /// it is still waiting.
    /// </summary>
    private Coroutine updateCoroutine;

    private MilkUIButtonController mbc;
    private UIGrid grid;
    /// <summary>
    /// Skin variation of the selected entry, reset to the handler's default on each selection
    /// change and advanced by SkinClick.
    /// </summary>
    private int selectedVariation;

    /// <summary>
    /// Instantiates the GalleryList prefab from Resources, names it after the handler id and hands
    /// it the handler; the caller pushes the returned object as a panel.
    /// </summary>
    public static GameObject CreateGalleryList(IGalleryHandler handler)
    {
        // Create a new instance of the galery list
        GameObject prefab = Resources.Load<GameObject>("UI/Menu/GalleryList");
        GameObject instance = (GameObject)GameObject.Instantiate(prefab);
        // Set it's name to the provided id
        instance.name = handler.GetId();
        GalleryListMenu script = instance.GetComponent<GalleryListMenu>();
        // Awake reads Handler, and Unity defers Awake on an inactive object until it is activated,
        // so the prefab must be stored inactive for this assignment to land before Awake.
        script.Handler = handler;
        // Return the instance
        return instance;
    }

    void Awake()
    {
        // The first UIGrid found under this object holds the entry buttons.
        grid = GetComponentInChildren<UIGrid>();

        if (Handler == null)
            Debug.LogWarning("No GaleryList handler assigned! Make sure the handler prefab is disabled on the Resources folder.");

        // Back and Skin buttons are destroyed outright when the handler disables them, not merely
        // hidden.
        if (!Handler.EnableBackButton)
        {
            GameObject back = this.gameObject.GetChildWithSuffix("Back");
            if (back != null)
                GameObject.Destroy(back);
        }

        if (!Handler.EnableSkinVariationButton)
        {
            GameObject skin = this.gameObject.GetChildWithSuffix("Skin");
            if (skin != null)
                GameObject.Destroy(skin);
        }

        // Any model left under the node by an earlier gallery is removed before the first preview.
        modelNodeGO = GameObject.Find(Handler.GetModelRootName());
        modelNodeGO.DestroyChildren(false);

        mbc = GetComponent<MilkUIButtonController>();
        mbc.OnSelectionChange += ButtonOnSelectionChange;

        // Text
        SectionTitle.text = Handler.GetSectionTitle().ToUpper();

        // The handler clones ListButton under the grid once per entry; a button's position among
        // the grid children is the index passed back to the handler everywhere else.
        Handler.CreateButtons(grid.transform, ListButton.gameObject);

        for (int i = 0; i < grid.transform.childCount; ++i)
        {
            GameObject g = grid.transform.GetChild(i).gameObject;
            g.transform.Reset();
            UIEventListener.Get(g).onClick += Click;
        }

        grid.Reposition();

        // Labels start invisible; updateModel makes each one visible only when it has non-empty
        // text.
        if (Description != null)
            Description.alpha = 0;

        if (Locked != null)
            Locked.alpha = 0;

        if (StatDescription != null)
            StatDescription.alpha = 0;
    }

    void Start()
    {
        // Rebinding runs in Start, after Awake created the buttons, so key navigation includes
        // them.
        MilkUIAutoButtonKeys manager = grid.GetComponentInChildren<MilkUIAutoButtonKeys>(true);
        if (manager)
            manager.RebindKeys(true);
        MilkUIButtonController mcb = GetComponent<MilkUIButtonController>();

        // GetDefaultIndex must be within the number of buttons the handler created, or GetChild
        // fails.
        mcb.selectedObject = grid.transform.GetChild(Handler.GetDefaultIndex()).gameObject;
    }

    void ButtonOnSelectionChange(GameObject previous, GameObject selection)
    {
        // A newly selected entry always starts at its default skin, then the preview is redrawn
        // after the usual delay.
        selectedVariation = Handler.GetDefaultSkinVariation(SelectedIndex);
        
        doUpdateModel(true);
    }

    void OnEnable()
    {
        // Redraws on every enable, including the first.
        doUpdateModel(true);
    }

    void doUpdateModel(bool wait = true)
    {
        // Stopping the old coroutine means rapid selection changes finish only the last one:
        // moving over three buttons within half a second gives one redraw, though PreloadModel is
        // still called for each.
        if (updateCoroutine != null)
            StopCoroutine(updateCoroutine);

        updateCoroutine = StartCoroutine(updateModel(wait));
    }

    public void SkinClick()
    {
        if (Handler.EnableSkinVariationButton)
        {
            // Cycles through the entry's variations, e.g. with 3 variations 0 → 1 → 2 → 0; the
            // handler must report at least one, since the count is a divisor. No delay or glitch
            // effect follows, because the entry has not changed.
            selectedVariation = (selectedVariation + 1) % Handler.GetSelectedSkinVariations(SelectedIndex);

            doUpdateModel(false);
        }
    }

    public void Back()
    {
        if (Handler != null && !Handler.LockInteractions)
            Handler.OnBack();
    }

    /// <summary>
    /// Position of the controller's current selection among the grid children, found by linear
    /// search; -1 when the selection is not a list button.
    /// </summary>
    protected int SelectedIndex
    {
        get {
            for (int i = 0; i < grid.transform.childCount; ++i)
            {
                if (grid.GetChild(i).gameObject == mbc.CurrentSelection)
                    return i;
            }
            return -1;
        }
    }

    protected int SelectedVariation
    {
        get
        {
            return selectedVariation;
        }
    }

    /// <summary>
    /// Preloading starts before the delay, so the model can load while the selection settles.
    /// </summary>
    IEnumerator updateModel(bool wait)
    {
        if (Handler != null && SelectedIndex >= 0)
            Handler.PreloadModel(SelectedIndex);

        if (wait)
            yield return new WaitForSeconds(0.5f);

        // The index is read after the delay, so the content shown matches the selection at that
        // moment.
        int selectedIndex = SelectedIndex;

        if (Locked != null)
        {
            string locked = null;
            if (Handler != null)
                locked = Handler.GetSelectedLocked(selectedIndex);
            // A null or empty lock text hides the label; a shown label marks the entry as locked
            // for the stat description below.
            Locked.alpha = string.IsNullOrEmpty(locked) ? 0 : 1;
            Locked.text = locked;
        }

        if (StatDescription != null)
        {
            // The stat description appears only for unlocked entries, meaning the Locked label is
            // absent or hidden.
            if (Locked == null || Locked.alpha == 0)
            {
                string statdescription = null;
                if (Handler != null)
                    statdescription = Handler.GetSelectedStatDescription(selectedIndex);
                StatDescription.alpha = string.IsNullOrEmpty(statdescription) ? 0 : 1;
                StatDescription.text = statdescription;
            }
            else
                StatDescription.alpha = 0;
        }

        if (Description != null)
        {
            string desc = null;
            if (Handler != null)
                desc = Handler.GetSelectedDescription(selectedIndex);
            Description.alpha = string.IsNullOrEmpty(desc) ? 0 : 1;
            Description.text = desc;
        }

        if (StatGrid != null && StatWidget != null && Handler != null)
        {
            var stats = Handler.GetSelectedStats(selectedIndex);
            if (stats == null || stats.Count == 0)
            {
                StatGrid.gameObject.SetActive(false);
            }
            else
            {
                StatGrid.gameObject.SetActive(true);
                // Widgets are rebuilt only when the count changes; with the same count, the
                // existing children are reused and only their texts are rewritten.
                if (StatGrid.transform.childCount != stats.Count)
                {
                    StatGrid.gameObject.DestroyChildren(false, true);
                    for (int i = 0; i < stats.Count; ++i)
                    {
                        NGUITools.AddChild(StatGrid.gameObject, StatWidget.gameObject);
                    }
                    StatGrid.Reposition();
                }

                for (int i = 0; i < stats.Count; ++i)
                {
                    Transform t = StatGrid.transform.GetChild(i);
                    t.name = stats[i].Name;

                    UILabel label = t.gameObject.GetComponentInChildWithSuffix<UILabel>("Label");
                    UILabel value = t.gameObject.GetComponentInChildWithSuffix<UILabel>("Value");

                    // The row title comes from the localization key "Stat" + stat name, while the
                    // bar and number come from GetStatProgress.
                    label.text = Localization.Get("Stat" + stats[i].Name).ToUpper();

                    value.text = GetStatProgress(stats[i].BaseValue, stats[i].NewValue, stats[i].IsModified, stats[i].AddHalf);
                }
            }
        }

        if (PerkGrid != null && PerkWidget != null && Handler != null)
        {
            var perks = Handler.GetSelectedPerks(selectedIndex);

            if (perks == null || perks.Count == 0)
            {
                PerkGrid.gameObject.SetActive(false);
            }
            else
            {
                PerkGrid.gameObject.SetActive(true);
                // Same rebuild-on-count-change scheme as the stat rows.
                if (PerkGrid.transform.childCount != perks.Count)
                {
                    PerkGrid.gameObject.DestroyChildren(false, true);
                    for (int i = 0; i < perks.Count; ++i)
                    {
                        NGUITools.AddChild(PerkGrid.gameObject, PerkWidget.gameObject);
                    }
                    PerkGrid.Reposition();
                }

                for (int i = 0; i < perks.Count; ++i)
                {
                    Transform t = PerkGrid.transform.GetChild(i);
                    t.name = perks[i].name;

                    UILabel title = t.gameObject.GetComponentInChildWithSuffix<UILabel>("Title");
                    UILabel desc = t.gameObject.GetComponentInChildWithSuffix<UILabel>("Description");

                    title.text = perks[i].Title.ToUpper();
                    desc.text = perks[i].Description;
                }
            }
        }

        if (PowerGrid != null && PowerWidget != null && Handler != null)
        {
            var powers = Handler.GetSelectedPowers(selectedIndex);

            if (powers == null || powers.Count == 0)
            {
                PowerGrid.gameObject.SetActive(false);
            }
            else
            {
                // Entries with powers hide the general description, and the power list takes its
                // place.
                Description.alpha = 0;
                PowerGrid.gameObject.SetActive(true);
                if (PowerGrid.transform.childCount != powers.Count)
                {
                    PowerGrid.gameObject.DestroyChildren(false, true);
                    for (int i = 0; i < powers.Count; ++i)
                    {
                        NGUITools.AddChild(PowerGrid.gameObject, PowerWidget.gameObject);
                    }
                    PowerGrid.Reposition();
                }

                for (int i = 0; i < powers.Count; ++i)
                {
                    Transform t = PowerGrid.transform.GetChild(i);
                    // The child name is the power's ToString, which then forms the keys
                    // Power_<name> and Power_<name>_Description.
                    t.name = powers[i].ToString();

                    UILabel title = t.gameObject.GetComponentInChildWithSuffix<UILabel>("Title");
                    UILabel desc = t.gameObject.GetComponentInChildWithSuffix<UILabel>("Description");
                    UISprite icon = t.gameObject.GetComponentInChildWithSuffix<UISprite>("Icon");

                    title.text = Localization.Get("Power_" + t.name).ToUpper();
                    desc.text = Localization.Get("Power_" + t.name + "_Description");

                    icon.spriteName = SkillProgressHud.GetSkillSprite(powers[i]);
                }
            }
        }

        // Create from prefab
        modelNodeGO.DestroyChildren(false);
        GameObject model = null;
        if (Handler != null)
            model = Handler.GetSelectedModel(selectedIndex, selectedVariation);

        if (model != null)
        {
            // Scale is saved and put back after Reset, so the model keeps its own scale after
            // being reparented under the node.
            Vector3 scale = model.transform.localScale;
            model.transform.parent = modelNodeGO.transform;
            model.transform.Reset();
            model.transform.localScale = scale;
        }

        // The glitch effect goes to the UI camera only on delayed updates (selection changes and
        // enables), not on skin cycling; no receiver is required.
        if (wait)
            UICamera.mainCamera.SendMessage("Glitch", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Builds an NGUI rich-text bar of ten ticks (i from -1 to 8) followed by a number. Ticks up to
    /// newVal are filled, and those also above baseValue are green to show a gain. Ticks above
    /// newVal are dark red if at or below baseValue (a loss) and gray otherwise. With addHalf, the
    /// first tick past newVal becomes a half tick, green unless the base is higher.
    /// </summary>
    private string GetStatProgress(SurvivorStatValues statBaseValue, SurvivorStatValues newValue, bool isModified, bool addHalf)
    {
        int maxTicks = 9;
        int baseValue = (int)statBaseValue;
        int newVal = (int)newValue;
        // The printed number is actualValue + 1, which equals the count of filled ticks. Example:
        // base 3, new 5 gives five plain ticks (-1..3), two green (4, 5) and three gray;
        // actualValue is 6 and 7 is printed.
        int actualValue = Mathf.Clamp(newVal + 1, -1, maxTicks);

        StringBuilder sb = new StringBuilder();
        for (int i = -1; i < maxTicks; ++i)
        {
            if (i > newVal)
            {
                if (addHalf && i == newVal + 1)
                {
                    if (baseValue <= newVal)
                        sb.Append(StatWhiteTag + "{HalfTickGreen}" + "[-]");
                    else
                        sb.Append(StatWhiteTag + "{HalfTickRed}" + "[-]");
                }
                else
                {
                    if (i <= baseValue)
                        sb.Append(StatDarkRedTag + "{Tick}" + "[-]");
                    else
                        sb.Append(StatGrayTag + "{Tick}" + "[-]");
                }
            }
            else if (i > baseValue)
                sb.Append(StatGreenTag + "{Tick}" + "[-]");
            else
                sb.Append("{Tick}");
        }

        sb.Append(StatGrayTag + "[-]");
        int threshold0 = 3;
        int threshold9 = 5;

        sb.Append("  ");
        // Modified stats are coloured against the base: green if higher, or equal with a half
        // tick; red if lower; default colour if equal. Unmodified stats are coloured by level:
        // actualValue below 3 is red (newVal 1 gives 2, printed 3) and above 5 is green.
        if (isModified)
        {
            if (newVal > baseValue || (newVal == baseValue && addHalf))
                sb.Append(StatGreenTag);
            else if (newVal < baseValue)
                sb.Append(StatRedTag);
        }
        else if (actualValue < threshold0)
            sb.Append(StatRedTag);
        else if (actualValue > threshold9)
            sb.Append(StatGreenTag);

        sb.Append(actualValue + 1);

        return sb.ToString();
    }

    /// <summary>
    /// Lets the handler release its resources, removes the preview model and detaches Click from
    /// every button, then asks Unity to unload assets nothing references any more.
    /// </summary>
    protected void cleanup()
    {
        if (Handler != null)
            Handler.Destroyed();

        modelNodeGO.DestroyChildren(false);

        // Unregister button events
        for (int i = 0; i < grid.transform.childCount; ++i )
        {
            GameObject g = grid.transform.GetChild(i).gameObject;
            UIEventListener.Get(g).onClick -= Click;
        }

        Resources.UnloadUnusedAssets();
    }

    void OnDestroy()
    {
        cleanup();
    }

    /// <summary>
    /// The button argument is ignored; the selection comes from the controller, along with the
    /// current skin variation.
    /// </summary>
    protected void Click(GameObject g)
    {
        if (Handler != null && !Handler.LockInteractions)
            Handler.OnSelect(SelectedIndex, SelectedVariation);
    }
}
