/*
 * Base item asset whose Id is the asset name and whose Name appends "Name" to it; IsEnabled
 * reports the Enabled field alone.
 */
using UnityEngine;

public class ItemDefinition : ScriptableObject {
	public int SortIndex = 0;
	public bool DisableOnPS4 = false;
	public bool DisableOnXboxOne = false;
	public bool Enabled = true;
	public int RequiredPlayerLevel = 1;
	public string RequiredDLC = string.Empty;

	public string Id {
		get {
			return this.name;
		}
	}

	public virtual string Name {
		get {
			return this.name + "Name";
		}
	}

	public bool IsEnabled {
		get {
			return Enabled;
		}
	}
}
