/*
 * Gives gallery handlers for item definitions a shared list of items that is filled, sorted by
 * player progress and turned into one labelled button per item. Subclasses supply the items and
 * the default item, and index their selection with positions in this sorted list, so CreateButtons
 * must run before any selected-item call. Locked items can lead to a DLC purchase popup or to a
 * message box.
 */
using System.Collections.Generic;
using UnityEngine;

using Lorrevia.Game.DLC;

public abstract class GalleryItemHandler<T> : IGalleryHandler where T : ItemDefinition
{
    protected abstract List<T> GetItems();
    protected abstract T GetDefaultItem();
    /// <summary>
    /// Filled only by CreateButtons; every selectedIndex in subclasses refers to positions in this
    /// list after sorting.
    /// </summary>
    protected List<T> items = new List<T>();

	protected GalleryItemHandler() : base()
    {
    }

	public override void CreateButtons(Transform parent, GameObject buttonPrefab)
	{
		items.Clear();
		items.AddRange(this.GetItems());
		// Sorting happens before the buttons are made, so button order and list positions always
		// match.
		items.Sort(PlayerProgressManager.Instance.CompareItems);

		for (int i = 0; i < items.Count; i++)
		{
			this.CreateButton(parent, buttonPrefab, items[i], i);
		}
	}

	protected virtual bool CheckUnlocked(T def, out bool isRecent)
	{
		return PlayerProgressManager.Instance.IsUnlocked(def, out isRecent);
	}

	/// <summary>
	/// The label prefix shows the state: "{New} " for an item just unlocked, "{DLC} " for one
	/// needing DLC, and "{Locked} " for any other locked item.
	/// </summary>
	protected virtual GameObject CreateButton(Transform parent, GameObject buttonPrefab, T def, int sortIndex)
    {
        GameObject go = (GameObject) GameObject.Instantiate(buttonPrefab);
        UILabel label = go.GetComponentInChildren<UILabel>();

        bool isRecent;
        if (CheckUnlocked(def, out isRecent))
        {
            if (isRecent)
            {
                label.text = "{New} " + Localization.Get(def.Name);
            }
            else
            {
                label.text = Localization.Get(def.Name);
            }
        }
        else
        {
            if (PlayerProgressManager.Instance.IsLockedDLC(def))
            {
                label.text = "{DLC} "  + Localization.Get(def.Name);
            }
            else 
            {
                label.text = "{Locked} " + Localization.Get(def.Name);
            }
        }

		// The name encodes the 1-based sort position and the Id; the third item becomes "<prefab
		// name>:3|<Id>".
		go.name = buttonPrefab.name + ":" + (sortIndex + 1) + "|" + def.Id;
		go.transform.parent = parent;

		return go;
    }

	/// <summary>
	/// A default item that is not in the list, including null, falls back to position 0; with
	/// hasRandom the result is one higher, so an item at position 2 gives defaultIndex 3.
	/// </summary>
	protected void SetDefaultIndex(bool hasRandom = true)
	{
		defaultIndex = items.IndexOf(GetDefaultItem());
		if (defaultIndex == -1)
		{
			defaultIndex = 0;
        }

		if (hasRandom)
		{
			defaultIndex++;
        }
	}

    /// <summary>
    /// DLC-locked items open the purchase popup for the main player's required DLC; other locked
    /// items show the locked-item message box.
    /// </summary>
    protected void ShowItemLocked(ItemDefinition item)
    {
        if (PlayerProgressManager.Instance.IsLockedDLC(item))
        {
            // Show purchase DLC popup
            var mainPlayerId = Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value;
            DLCManager.Instance.OpenPurchaseDLC(mainPlayerId, item.RequiredDLC);
        }
        else
        {
            // Show timed locked popup
            PanelManager.Instance.ShowMessageBox(Localization.Get("ItemLockedErrorTitle").ToUpper(),
                                                 Localization.Get("ItemLockedErrorDesc"),
                                                 true);
        }
    }
}
