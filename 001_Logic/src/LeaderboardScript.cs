/*
 * Drives a paged leaderboard panel. Awake builds one row per Grid.maxPerLine slot and wraps each
 * grid child in an ItemData that fills or blanks that row's labels. A Leaderboard object fetches
 * pages and raises OnDataUpdated. That handler fills rows from ScoreList in order and disables the
 * rest, or hides the grid and shows a loading, empty or error message instead. Start first shows
 * the loading state, then requests pages sized to the row count, enables the grid's auto button
 * keys and selects the first row. Click handlers and Update input only ask the leaderboard to move
 * or reload; the rows change when the next update arrives.
 */
using Lorrevia.Game;
using Lorrevia.Game.Scores;
using Lorrevia.Input;
using Lorrevia.Utils;
using System;
using System.Collections.Generic;
using Lorrevia;
using UnityEngine;

internal class LeaderboardScript : MonoBehaviour
{
	/// <summary>
	/// Internal data class describing each leaderboard item
	/// </summary>
	private class ItemData
	{

		private UILabel positionLabel;
		private UILabel nameLabel;
		private UILabel matchesLabel;
		private UILabel scoreLabel;
		private GameObject gameObject;
		private ILeaderboardEntry leaderboardEntry;

		/// <summary>
		/// Finds the four labels by name suffix among the row's children. When the platform reports
		/// no score details, the matches label is hidden through its alpha from the start; SetData
		/// keeps it hidden in that case.
		/// </summary>
		public ItemData(Transform rowObject)
		{


			this.gameObject = rowObject.gameObject;

			positionLabel = gameObject.GetComponentInChildWithSuffix<UILabel>("Position");
			nameLabel = gameObject.GetComponentInChildWithSuffix<UILabel>("Name");
			matchesLabel = gameObject.GetComponentInChildWithSuffix<UILabel>("Matches");
			scoreLabel = gameObject.GetComponentInChildWithSuffix<UILabel>("Score");

			if (!PlatformInterface.Instance.LeaderboardManager.SupportsScoreDetails)
			{
				matchesLabel.alpha = 0;
			}
		}

		/// <summary>
		/// Gets the GameObject to which this info is attached to
		/// </summary>
		public GameObject GameObject
		{
			get
			{
				return gameObject;
			}
		}

		/// <summary>
		/// Returns the value of ExtraData at the given index, or 0 if it isn't valid
		/// </summary>
		private int GetEntryData(ILeaderboardEntry entry, int index)
		{
			// Treats both a missing list and one that is too short as 0. With an ExtraData of one
			// element, index 0 returns that value and index 1 returns 0.
			if (entry.ExtraData == null)
			{
				return 0;
			}

			if (entry.ExtraData.Count > index)
			{
				return entry.ExtraData[index];
			}

			return 0;

		}

		/// <summary>
		/// Returns whether this item is enabled or not
		/// </summary>
		public bool Enabled
		{
			get
			{
				// Uses activeInHierarchy, so this is false while the grid itself is inactive, even
				// if the row object is active.
				return this.GameObject.activeInHierarchy;
			}
		}

		/// <summary>
		/// The leaderboard entry for this item
		/// </summary>
		public ILeaderboardEntry LeaderboardEntry
		{
			get
			{
				return leaderboardEntry;
			}
		}

		/// <summary>
		/// Sets the info for this leadboard item
		/// </summary>
		public void SetData(ILeaderboardEntry entry, Leaderboard leaderboard)
		{
			leaderboardEntry = entry;

			gameObject.SetActive(true);

			// GlobalRank is shown one higher than stored, so rank 0 is displayed as 1.
			positionLabel.text = (entry.GlobalRank + 1).IntToString();


			nameLabel.text = entry.Gamertag;


			var isSurvivors = leaderboard.Team == Teams.Survivors;
			// Both branches prefix a team-specific tag. Ranked boards show the score with
			// thousands separators, so 1234 gives "1,234". Other boards append the upper-cased
			// localized "Games" word.
			if (leaderboard.LeaderboardType == Leaderboard.LeaderboardTypes.Ranked)
			{
				scoreLabel.text = (isSurvivors ? "{Survivor} " : "{Monster} ") + entry.Score.IntToString("#,0");
			}
			else
			{
				scoreLabel.text = (isSurvivors ? "{Survivor} " : "{Monster} ") + entry.Score.IntToString("#,#") + " " + Localization.Get("Games").ToUpper();
			}


			if (PlatformInterface.Instance.LeaderboardManager.SupportsScoreDetails)
			{
				// Extra data holds total matches at index 0 and wins at index 1 (as submitted), so
				// losses are derived: 10 total and 6 won gives 4 lost.
				int totalMatches = GetEntryData(entry, 0);
				int wonMatches = GetEntryData(entry, 1);
				int lostMatches = totalMatches - wonMatches;



				// The format receives losses first and wins second; the localized string decides
				// where each appears.
				matchesLabel.text = string.Format(Localization.Get("LeaderboardWins"), lostMatches.IntToString("#,0"), wonMatches.IntToString("#,0"));
			}
			else
			{
				matchesLabel.alpha = 0;
			}


			// The main player's own row is tinted (1, 0.8, 0.2); every other row is set back to
			// white. The reset is needed because rows are reused from page to page.
			if (entry.Gamertag == PlatformInterface.Instance.GetGamer(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value).Gamertag)
			{
				scoreLabel.color = positionLabel.color = nameLabel.color = matchesLabel.color = new Color(1f, 0.8f, 0.2f);
			}
			else
			{
				scoreLabel.color = positionLabel.color = nameLabel.color = matchesLabel.color = new Color(1f, 1f, 1f, 1f);
			}


		}

		/// <summary>
		/// Disables the item
		/// </summary>
		public void Disable()
		{
			// Clearing the entry lets Update's interact handler skip this row, and blanking the
			// labels leaves no stale text if the row is reactivated.
			gameObject.SetActive(false);

			leaderboardEntry = null;
			positionLabel.text = matchesLabel.text = scoreLabel.text = nameLabel.text = string.Empty;
		}


	}

	/// <summary>
	/// These are set in the inspector and passed to InitLeaderboard in Start; ChangeTeam toggles
	/// Team afterwards.
	/// </summary>
	public Leaderboard.LeaderboardTypes LeaderboardType;
	public Teams Team;

	public GameObject RowPrefab;
	public UIGrid Grid;
	public GameObject InfoLabel;

	public UILabel FilterLabel;
	public UILabel TeamLabel;

	/// <summary>
	/// Not serialized; Awake looks it up among InfoLabel's children.
	/// </summary>
	private UILabel MessageLabel;
	public GameObject ScrollParent;


	private Leaderboard leaderboard;
	private MilkUIAutoButtonKeys autoKeys;

	/// <summary>
	/// lastSelectedObject is the row last recorded as selected. activeButtons is how many rows the
	/// last update filled, and selectButton clamps to it.
	/// </summary>
	GameObject lastSelectedObject;
	int activeButtons;

	List<ItemData> items;

	private void Awake()
	{


		// Subscribing here, before Start calls InitLeaderboard, means the first data update
		// reaches the handler. OnDestroy removes the subscription.
		leaderboard = new Leaderboard();
		leaderboard.OnDataUpdated += leaderboard_OnDataUpdated;

		MessageLabel = SceneUtils.GetComponentInChildren<UILabel>(InfoLabel, false);

		var controller = GetComponent<MilkUIButtonController>();
		controller.OnSelectionChange += OnSelectionChange;

		items = new List<ItemData>();

		//Prepare the UI (visible or not)
		for (int i = 0; i < Grid.maxPerLine; i++)
		{
			var child = NGUITools.AddChild(this.Grid.gameObject, RowPrefab);

			child.name = "Row " + ((int)i).IntToString("D2");
		}
		Grid.Reposition();

		// items follows grid child order, so items[i] is child i. Update's first-row and last-row
		// checks and selectButton's child indexing rely on this.
		for (int i = 0; i < Grid.transform.childCount; i++)
		{
			items.Add(new ItemData(Grid.transform.GetChild(i)));
		}
		MessageLabel.text = Localization.Get("Loading scores");
		UpdateLabels();
	}

	void UpdateLabels()
	{
		// Only Friends and Global write the filter text; any other value leaves the previous text.
		switch (leaderboard.Filter)
		{
			case ScoreLocations.Friends:
				FilterLabel.text = "{Secondary} " + Localization.Get("FilterFriends").ToUpperInvariant();
				break;
			case ScoreLocations.Global:
				FilterLabel.text = "{Secondary} " + Localization.Get("FilterGlobal").ToUpperInvariant();
				break;
		}

		switch (leaderboard.Team)
		{
			case Teams.Monster:
				TeamLabel.text = "{Terciary} " + Localization.Get("Monsters").ToUpperInvariant();
				break;
			case Teams.Survivors:
				TeamLabel.text = "{Terciary} " + Localization.Get("Survivors").ToUpperInvariant();
				break;
		}
	}

	void OnSelectionChange(GameObject previous, GameObject obj)
	{
		// Selection changes are ignored until Start assigns autoKeys. Objects without a UIWidget
		// are ignored too, so only widgets are remembered as the last selection.
		if (autoKeys == null || obj == null)
		{
			return;
		}

		var widget = obj.GetComponent<UIWidget>();
		if (widget == null)
		{
			return;
		}

		lastSelectedObject = obj;

		int index = -1;
		for (int i = 0; index < 0 && i < Grid.transform.childCount; i++)
		{
			if (Grid.transform.GetChild(i).gameObject == obj)
			{
				index = i;
			}
		}
	}

	/// <summary>
	/// These only forward to the leaderboard; the rows redraw when it raises OnDataUpdated.
	/// </summary>
	public void UpClick()
	{
		leaderboard.Up();
	}
	public void DownClick()
	{
		leaderboard.Down();
	}

	public void PageUpClick()
	{
		leaderboard.PageUp();
	}

	public void PageDownClick()
	{
		leaderboard.PageDown();
	}

	private void leaderboard_OnDataUpdated(Leaderboard obj)
	{
		int i = 0;

		// A null leaderboard means still loading; Start uses this to show the loading message. An
		// error or an empty list also hides the grid and shows a message instead.
		if (obj == null || obj.ScoreList.Count <= 0 || obj.IsLeaderboardError)
		{
			Grid.gameObject.SetActive(false);
			if (obj != null)
			{

				if (obj.IsLeaderboardError)
				{
					// UnknownError and any result not listed here share the generic message.
					switch (obj.LeaderboardError)
					{

						case LeaderboardRequestResult.NetworkError:
							MessageLabel.text = Localization.Get("LeaderboardNetworkError");
							break;
						case LeaderboardRequestResult.PermissionError:
							MessageLabel.text = Localization.Get("LeaderboardPermissionError");
							break;
						case LeaderboardRequestResult.VersionError:
							MessageLabel.text = Localization.Get("LeaderboardVersionError");
							break;
						case LeaderboardRequestResult.UnknownError:
						default:
							MessageLabel.text = Localization.Get("LeaderboardUnknownError");
							break;
					}
				}
				else
				{
					MessageLabel.text = Localization.Get("No entries found");
				}
			}
			else
			{
				MessageLabel.text = Localization.Get("Loading scores");
			}
			InfoLabel.gameObject.SetActive(true);

			if (ScrollParent != null)
			{
				ScrollParent.SetActive(false);
			}
		}
		else
		{
			InfoLabel.gameObject.SetActive(false);
			Grid.gameObject.SetActive(true);

			if (ScrollParent != null)
			{
				ScrollParent.SetActive(true);
			}

			// Fills no more rows than exist. With 7 scores and 10 rows, rows 0 to 6 get data and i
			// ends at 7.
			while (i < obj.ScoreList.Count && i < items.Count)
			{
				items[i].SetData(obj.ScoreList[i], obj);
				i++;
			}

		}

		// On the loading, empty or error path, i is still 0, so no row counts as active and the
		// loop below disables every row.
		activeButtons = i;

		while (i < items.Count)
		{
			items[i].Disable();
			i++;
		}


		// If the remembered row was just disabled, for example on a shorter last page, selection
		// moves back into the filled rows. Otherwise the same object is recorded again.
		if (lastSelectedObject != null && !lastSelectedObject.activeInHierarchy)
		{
			this.selectButton(0);
		}
		else
		{
			OnSelectionChange(null, lastSelectedObject);
		}


	}

	/// <summary>
	/// Clamps to the last filled row, then walks back past inactive rows. With 4 active rows and
	/// index 9, it selects row 3. Nothing happens when no row is filled, or when the chosen row has
	/// no MilkUIButtonKeys.
	/// </summary>
	private void selectButton(int index)
	{
		if (activeButtons <= 0)
		{
			return;
		}

		index = index >= activeButtons ? activeButtons - 1 : index;

		var child = this.Grid.transform.GetChild(index);
		while (!child.gameObject.activeSelf && index > 0 && index < this.Grid.transform.childCount)
		{
			child = this.Grid.transform.GetChild(--index);
		}

		if (index >= 0 && index < this.Grid.transform.childCount)
		{
			var autoKeys = child.GetComponent<MilkUIButtonKeys>();
			if (autoKeys != null)
			{
				autoKeys.Controller.selectedObject = child.gameObject;
				this.lastSelectedObject = child.gameObject;
			}
		}
	}


	private void Start()
	{
		// Puts the panel into its loading state before the request, and passes the row count as
		// the page size.
		leaderboard_OnDataUpdated(null);
		leaderboard.InitLeaderboard(LeaderboardType, Team, items.Count);

		// autoKeys is first assigned here, which is what lets OnSelectionChange start recording
		// selections.
		autoKeys = this.Grid.GetComponent<MilkUIAutoButtonKeys>();
		autoKeys.enabled = true;

		if (this.Grid.transform.childCount > 0)
		{
			this.selectButton(0);
		}
	}

	private void OnDestroy()
	{
		if (leaderboard != null)
		{
			leaderboard.OnDataUpdated -= leaderboard_OnDataUpdated;
		}
		// Left null so that FindMe, which checks it, does nothing after destruction.
		leaderboard = null;
	}

	private void Update()
	{
		// Only the first matching input acts each frame. GoToLast asks for the last grid slot,
		// which selectButton clamps to the last filled row.
		if (Lorrevia.Input.InputManager.MenuPrevPageRepeat())
		{
			leaderboard.PageUp();
		}
		else if (Lorrevia.Input.InputManager.MenuNextPageRepeat())
		{
			leaderboard.PageDown();
		}
		else if (Lorrevia.Input.InputManager.MenuGoToFirst())
		{
			leaderboard.GoToFirst();
			this.selectButton(0);
		}
		else if (Lorrevia.Input.InputManager.MenuGoToLast())
		{
			leaderboard.GoToLast();
			this.selectButton(Grid.maxPerLine - 1);
		}
		else if (Lorrevia.Input.InputManager.MenuInteract())
		{
			var controller = GetComponent<MilkUIButtonController>();
			var selectedObject = controller.selectedObject;
			if (selectedObject != null)
			{
				//Find the right object
				for (int i = 0; i < items.Count; i++)
				{
					var item = items[i];

					// Matches the selected object to its row. A disabled row has a null entry, so
					// it never opens a gamer card.
					if (item.GameObject == selectedObject && item.LeaderboardEntry != null)
					{
						var gamer = item.LeaderboardEntry.GetGamer();

						Debug.Log("Showing profile for row " + i + "(Gamertag: " + gamer.Gamertag + ") - Unique ID " + gamer.UniqueId);

						PlatformInterface.Instance.ShowGamerCard(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value, item.LeaderboardEntry.GetGamer());
					}

				}
			}

		}
		else if (Lorrevia.Input.InputManager.MenuUpRepeat() && lastSelectedObject == Grid.transform.GetChild(0).gameObject)
		{


			// The list scrolls only when the selection is already on the first row; otherwise
			// normal navigation moves the selection within the page. Down works the same way with
			// the last row.
			leaderboard.Up();
		}
		else if (Lorrevia.Input.InputManager.MenuDownRepeat() && lastSelectedObject == Grid.transform.GetChild(Grid.transform.childCount - 1).gameObject)
		{
			leaderboard.Down();
		}
	}

	public void BackButtonClick()
	{
		PanelManager.Instance.Pop(true);
	}

	public void ChangeFilter()
	{
		// Shows the loading state first, then toggles between Global and Friends; any value other
		// than Global becomes Global.
		ApplyFilter();

		if (leaderboard.Filter == Lorrevia.Game.Scores.ScoreLocations.Global)
		{
			leaderboard.Filter = Lorrevia.Game.Scores.ScoreLocations.Friends;
		}
		else
		{
			leaderboard.Filter = Lorrevia.Game.Scores.ScoreLocations.Global;
		}

		UpdateLabels();
	}

	public void ChangeTeam()
	{
		ApplyFilter();

		// Toggles this component's Team field, which is then handed to LoadTeamLeaderboard.
		// UpdateLabels reads the team back from the leaderboard.
		if (Team == Teams.Monster)
		{
			Team = Teams.Survivors;
		}
		else
		{
			Team = Teams.Monster;
		}

		leaderboard.LoadTeamLeaderboard(Team);
		UpdateLabels();
	}

	public void FindMe()
	{
		if (leaderboard != null)
		{
			leaderboard.FindMe();
		}
	}

	public void ApplyFilter()
	{
		// Hides the grid and scroll area behind the loading message until the next OnDataUpdated
		// shows them again. The first row is then recorded as the last selection.
		MessageLabel.text = Localization.Get("Loading scores");
		InfoLabel.SetActive(true);

		Grid.gameObject.SetActive(false);

		if (ScrollParent != null)
		{
			ScrollParent.gameObject.SetActive(false);
		}
		OnSelectionChange(null, Grid.transform.GetChild(0).gameObject);
	}
}
