/*
 * Provides the gallery entries for levels, taken directly from the level definition manager's
 * list, so every selectedIndex indexes that list. The selected level is remembered as a level Id
 * in the game config, not in player progress. Each level shows its preview object, an optional
 * statistics block and an optional description text.
 */
using UnityEngine;
using Lorrevia.Utils;

public class GalleryLevelHandler : IGalleryHandler
{
	public GalleryLevelHandler() : base()
	{
	}

	public override void CreateButtons(Transform parent, GameObject buttonPrefab)
	{
		foreach (LevelDefinition ld in LevelDefinitionManager.Levels)
		{
			CreateButton(parent, buttonPrefab, ld);
		}
	}

	/// <summary>
	/// Looks up the configured level Id; an unknown Id falls back to 0, and hasRandom adds one so
	/// that, for example, a level at position 1 gives defaultIndex 2.
	/// </summary>
	protected void SetDefaultIndex(bool hasRandom = true)
	{
		defaultIndex = LevelDefinitionManager.Levels.IndexOf(LevelDefinitionManager.GetLevel(Config.GameConfig.GameConfigSection.SelectedLevelId));
		if(defaultIndex == -1)
        {
			defaultIndex = 0;
        }

		if(hasRandom)
        {
			defaultIndex++;
        }
	}

	/// <summary>
	/// A null level stores an empty Id; the config is written to storage right away.
	/// </summary>
	protected void SaveDefaultLevel(LevelDefinition ld)
	{
		var id = ld != null ? ld.Id : string.Empty;
		Config.GameConfig.GameConfigSection.SelectedLevelId = id;
		Config.GameConfig.SaveConfig();
	}

	protected virtual void CreateButton(Transform parent, GameObject buttonPrefab, LevelDefinition ld)
    {
        GameObject go = (GameObject) GameObject.Instantiate(buttonPrefab);
		UILabel label = go.GetComponentInChildren<UILabel>();
		label.text = Localization.Get(ld.Id);
        // The button name uses the level's own SortIndex, not its position in the list, plus one.
        go.name = buttonPrefab.name + ":" + (ld.SortIndex + 1) + "|" + ld.Id;
        go.transform.parent = parent;
    }

    public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
	{
		LevelDefinition ld = LevelDefinitionManager.Levels[selectedIndex];
		GameObject go = (GameObject) GameObject.Instantiate(ld.PreviewObject);
		go.name = ld.PreviewObject.name;
		return go;
	}

    public override string GetModelRootName()
    {
		return "LevelPreviewPivot";
    }

    /// <summary>
    /// Builds a statistics block only when games have been played, then the text of the
    /// "&lt;Id&gt;Bio" key if it exists, and returns null when both are missing.
    /// </summary>
    public override string GetSelectedDescription(int selectedIndex)
    {	
		var itemDef = LevelDefinitionManager.Levels[selectedIndex];
		var description = new System.Text.StringBuilder();

		string id = itemDef.Id + "Bio";

		var levelStats = GameStats.Instance.GetLevelStats(itemDef.Id);
		if (levelStats != null && levelStats.PlayedGames > 0)
		{
			description.Append(IGalleryHandler.GetDescriptionTitle("Statistics"));
			description.AppendLine();
			description.Append(Localization.Get("Stats_GamesPlayed"));
			description.Append(": ");
			description.Append("[FFDD22]");
			description.AppendNumber(levelStats.PlayedGames);
			description.Append("[-]");
			description.AppendLine();

			description.Append(Localization.Get("Stats_SurvivorWins"));
			description.Append(": ");
			description.Append("[FFDD22]");
			description.AppendNumber(levelStats.SurvivorWins);
			description.Append("[-]");
			description.AppendLine();

			description.Append(Localization.Get("Stats_AveragePlayTime"));
			description.Append(": ");
			// The average cannot divide by zero because this block runs only when PlayedGames is
			// above zero.
			var averagePlay = levelStats.TotalPlaytime / levelStats.PlayedGames;
			description.Append("[FFDD22]");
			// Splits the average into minutes and seconds; an average of 250 gives "04m:10s".
			description.AppendFormat("{0:00}m:{1:00}s", averagePlay / 60, averagePlay % 60);
			description.Append("[-]");
			description.AppendLine();
		}

		if (Localization.Exists(id))
		{
			if (description.Length > 0)
			{
				description.AppendLine();
			}

			description.Append(IGalleryHandler.GetDescriptionTitle("LevelDescription"));
			description.AppendLine();
			description.Append(Localization.Get(id));
		}

		return description.Length > 0 ? description.ToString() : null;
	}

    public override string GetSectionTitle()
    {
		return Localization.Get("Levels");
    }

    public override string GetId()
	{
		return "GalleryLevelHandler";
	}

}
