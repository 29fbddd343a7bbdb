/*
 * Keeps one player's persistent progress: level and experience, selected item skins, and per-team
 * ranked ratings and match counts held as EncryptedInt values. InitInstance creates the single
 * static instance, whose constructor queues Init on the storage manager to load the XML save or
 * fall back to defaults; Initialized becomes true once OnInitEnded runs. Save writes the same
 * fields back through the storage manager. Ranked matches need StartRankedMatch, which charges a
 * provisional loss, then EndRankedMatch, which undoes it, applies the real result and submits the
 * rating to a platform leaderboard.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Logic;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.DLC;
using Lorrevia.Game.Scores;
using Lorrevia.Game.Storage;
using Lorrevia.Utils;
using UnityEngine;

public class PlayerProgressManager
{

	/// <summary>
	/// Carries the player, score and extra data through the leaderboard request, so
	/// OnGotLeaderboard can submit them.
	/// </summary>
	public class LeaderboardParameters {
		public int score;
		public PlayerIndex playerIndex;
		public List<int> extraData;

		public LeaderboardParameters(PlayerIndex playerIndex, int score, List<int> extraData) {
			this.score = score;
			this.extraData = extraData;
			this.playerIndex = playerIndex;
		}
	}

	/// <summary>
	/// Order of the extra leaderboard values; EndRankedMatch builds its array as played, then won,
	/// matching this order.
	/// </summary>
	public enum ExtraLeaderboardData {
		Matches,
		Wins,
	}

	public const string SAVE_FILE = "player_progress.xml";
    private static PlayerProgressManager instance;

    public static PlayerProgressManager Instance {
        get { 
            if (instance == null)
            {
                Debug.LogError("Player progress manager not initialized!");
            }
            return instance;
        }
    }

    /// <summary>
    /// A second call is ignored while an instance exists, even for a different player index.
    /// </summary>
    public static void InitInstance(PlayerIndex playerIndex)
    {
        if (instance == null)
            instance = new PlayerProgressManager(playerIndex);
    }

    /// <summary>
    /// Posts a save of the current data before dropping the static reference.
    /// </summary>
    public static void ClearInstance()
    {
		if(instance!=null)
		instance.Save();
        instance = null;
    }

    public static bool Initialized
    {
        get { return instance != null && instance.initialized; }
    }

    bool initialized = false;

    private int level = 1;
    private int levelProgress = 0;
    private int previousLevel = 1;
    private int previousLevelProgress = 0;
    
    /// <summary>
    /// Each match counter packs games played into its low 16 bits and wins into its high 16 bits.
    /// </summary>
    private EncryptedInt survivorRank;
    private EncryptedInt monsterRank;
    private EncryptedInt survivorMatches;
    private EncryptedInt monsterMatches;
    Dictionary<string, int> selectedItemSkins = new Dictionary<string, int>();

    /// <summary>
    /// Change made by the latest UpdateRank call for each team; GetPreviousRank subtracts it.
    /// </summary>
    int lastSurvivorRankVariation, lastMonsterRankVariation;

    PlayerIndex playerIndex;

    private PlayerProgressManager(PlayerIndex playerIndex)
    {
        this.playerIndex = playerIndex;
        var uniqueId = PlatformInterface.Instance.GetGamer(playerIndex).UniqueId;
        // Ratings start at 1000 and match counts at 0 until a loaded save supplies other values.
        monsterRank = new EncryptedInt(uniqueId, 1000);
        survivorRank = new EncryptedInt(uniqueId, 1000);
        monsterMatches = new EncryptedInt(uniqueId, 0);
        survivorMatches = new EncryptedInt(uniqueId, 0);

        StorageManager.Instance.Post(playerIndex, Init, null, OnInitEnded);
    }
    private void OnInitEnded(object parameters, Exception e)
    {
        // Sets initialized whether or not the storage request reported an exception.
        initialized = true;
    }

    /// <summary>
    /// With no container or no save file, level and progress fall back to 1 and 0; otherwise
    /// TryLoad reads the file.
    /// </summary>
    private void Init(IStorageFile container, object parameters, Future<string> debugInfo)
    {
        if (container != null)
        {
            if (container.FileExists(SAVE_FILE))
            {
                TryLoad(container, SAVE_FILE);
            }
            else
            {
                Init();
            }
        } else
        {
            Init();
        }
    }

    private bool TryLoad(IStorageFile container, string fileName)
    { 
        try
        {
            if (container.FileExists(fileName))
            {
                using (Stream stream = container.OpenFile(fileName, FileMode.Open))
                {
                    // Missing attributes fall back to a progress of 0 and a level of 1.
                    XDocument doc = XDocument.Load(XmlReader.Create(stream));
                    levelProgress = XDocHelper.ParseIntAttribute(doc.Root, "level_progress", 0);
                    level = XDocHelper.ParseIntAttribute(doc.Root, "level", 1);

                    // Cleared first, so skins from an earlier load don't survive; a repeated id
                    // keeps the last value read.
                    selectedItemSkins.Clear();
                    var skins = doc.Root.Element("Skins");
                    if(skins!=null)
                    {
                        foreach(var _skinEl in skins.Elements())
                        {
                            selectedItemSkins[XDocHelper.GetAttribute(_skinEl, "id")] = XDocHelper.ParseIntAttribute(_skinEl, "value");
                        }
                    }

					var rank = doc.Root.Element("Rank");
					// Without a Rank element, the ratings and match counts keep their constructor
					// values.
					if(rank != null) {
						survivorRank.ParseXml(rank, "ranked_survivor");
						monsterRank.ParseXml(rank, "ranked_monster");
						monsterMatches.ParseXml(rank, "matches_monster");
						survivorMatches.ParseXml(rank, "matches_survivor");
					}

                    // Previous values equal the current ones after loading, so no level change
                    // appears until experience is gained.
                    previousLevel = level;
                    previousLevelProgress = levelProgress;
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            // A failed load is logged and returns false; fields parsed before the failure keep
            // their new values.
            Debug.LogException(e);
            return false;
        }
        
        return false;
    }

    public void Save()
    {
        StorageManager.Instance.Post(playerIndex, Save, null);
    }

    /// <summary>
    /// Writes a Player root holding the level attributes, a Skins list and a Rank element, and
    /// these names must match the ones TryLoad reads. A null container writes nothing, and
    /// FileMode.Create replaces any earlier file.
    /// </summary>
    private void Save(IStorageFile container, object parameters, Future<string> debugInfo)
    {
            if (container != null)
            {
                var fileName = SAVE_FILE;
                try
                {
                    XDocument doc = new XDocument();

                    XElement _profileElem = new XElement("Player");
                    XDocHelper.SetIntAttribute(_profileElem, "level_progress", levelProgress);
                    XDocHelper.SetIntAttribute(_profileElem, "level", level);

                    var _skinsRoot = new XElement("Skins");
                    foreach(var _selectedItemSkin in selectedItemSkins)
                    {
                        var _el = new XElement("Skin");
                        XDocHelper.SetAttribute(_el, "id", _selectedItemSkin.Key);
                        XDocHelper.SetIntAttribute(_el, "value", _selectedItemSkin.Value);
                        _skinsRoot.Add(_el);
                    }
                    _profileElem.Add(_skinsRoot);

					var rank = new XElement("Rank");
					survivorRank.ToXml(rank, "ranked_survivor");
					monsterRank.ToXml(rank, "ranked_monster");
					monsterMatches.ToXml(rank, "matches_monster");
					survivorMatches.ToXml(rank, "matches_survivor");
					_profileElem.Add(rank);

                    doc.Add(_profileElem);

                    using (var stream = container.OpenFile(fileName, FileMode.Create))
                    {
                        var settings = new XmlWriterSettings();
                        settings.OmitXmlDeclaration = true;
                        settings.Indent = true;
                        
                        using (var writer = XmlWriter.Create(stream, settings))
                        {
                            doc.Save(writer);
                            writer.Close();
                        }

                        stream.Close();
                    }
                }
                    catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
    }

    /// <summary>
    /// Resets only level and progress; skins, ratings and match counts are left untouched.
    /// </summary>
    private void Init()
    {
        previousLevel = level = 1;
        previousLevelProgress = levelProgress = 0;
    }

    public int LevelProgress { get {return levelProgress;} }
    public int PlayerLevel { get { return level; } }
    public int PreviousPlayerLevel { get { return previousLevel; } }
    public int PreviousLevelProgress { get { return previousLevelProgress; } }
    public int SurvivorRank { get { return survivorRank.Value; } }
	public int MonsterRank { get { return monsterRank.Value; } }
    public int GetRank(Teams team) {
		return team == Teams.Survivors ? survivorRank.Value : monsterRank.Value;
	}	
    public int GetPreviousRank(Teams team) {
		return team == Teams.Survivors ? survivorRank.Value - lastSurvivorRankVariation : monsterRank.Value - lastMonsterRankVariation;
	}

    /// <summary>
    /// A non-empty RequiredDLC locks the item unless the player owns that DLC.
    /// </summary>
    public bool IsLockedDLC(ItemDefinition item)
    {
        if (!string.IsNullOrEmpty(item.RequiredDLC) && !DLCManager.Instance.OwnsDLC(playerIndex, item.RequiredDLC))
            return true;
        return false;
    }

    public bool IsUnlocked(ItemDefinition item)
    {
        if (item.RequiredPlayerLevel > level)
            return false;

        if (IsLockedDLC(item))
            return false;

        return true;
    }

    public bool IsUnlocked(ItemDefinition item, out bool isRecent)
    {
        // Recent means the item unlocks exactly at the current level, and never applies at level
        // 1.
        isRecent = (item.RequiredPlayerLevel == level) && (level > 1);
        if (item.RequiredPlayerLevel > level)
            return false;

        if (IsLockedDLC(item))
            return false;
        
        return item.RequiredPlayerLevel <= level;
    }

    /// <summary>
    /// Unlocked items sort first; among locked items, level-locked ones come before DLC-locked
    /// ones; ties fall back to SortIndex. For example, an unlocked item with SortIndex 9 precedes a
    /// locked one with SortIndex 1.
    /// </summary>
    public int CompareItems(ItemDefinition def1, ItemDefinition def2)
    {
        var isUnlocked1 = IsUnlocked(def1);
        var isUnlocked2 = IsUnlocked(def2);

        if (isUnlocked1 != isUnlocked2)
            return isUnlocked1 ? -1 : 1;


        var isLockedDLC1 = IsLockedDLC(def1);
        var isLockedDLC2 = IsLockedDLC(def2);

        if (isLockedDLC1 != isLockedDLC2)
            return isLockedDLC1 ? 1 : -1;
        
        return def1.SortIndex.CompareTo(def2.SortIndex);
    }

    public int GetSelectedItemSkin(string id)
    {
         // An unknown id yields 0, the default value TryGetValue leaves in result.
         int result;
         selectedItemSkins.TryGetValue(id, out result);
        return result;
    }

    public void SetSelectedItemSkin(string id, int value) { 
        selectedItemSkins[id] = value;
    }

    public PlayerIndex PlayerIndex { get {return playerIndex;} }

    /// <summary>
    /// Snapshots the previous level and progress, then gains as many levels as the new total pays
    /// for, stopping at level 100; any extra progress stays in levelProgress. For example, if the
    /// threshold were 100, adding 50 to a stored 80 levels up once and leaves 30. Returns true when
    /// at least one level was gained.
    /// </summary>
    public bool IncExperience(int amount)
    {
        previousLevelProgress = levelProgress;
        previousLevel = level;
        levelProgress += amount;
        bool levelUp = false;
        while (level <100 && levelProgress >= GameGlobals.GetExperienceToNextLevel(level))
        {
            levelProgress -= GameGlobals.GetExperienceToNextLevel(level);
            level++;
            levelUp = true;
        }
        return levelUp;
    }

    
    public void UnlockEverything()
    { 
        previousLevel = level = 100;
        previousLevelProgress = levelProgress = 0;
    }

    public void ClearGameData()
    {
        Init();
        Save();
    }

    /// <summary>
    /// Total provisional change recorded by StartRankedMatch and undone by EndRankedMatch.
    /// </summary>
    int matchRankVariation;

    /// <summary>
    /// Charges three loss steps up front through UpdateRank with matchResult -1 and records their
    /// sum. At equal ratings of 1000, each step is round(-12.5) = -12, because Math.Round rounds
    /// halves to even, so the sum is -36. It also counts a played match for the team.
    /// </summary>
    public void StartRankedMatch(Teams currentTeam, int opponentRankPoints) {

		var rank = (currentTeam == Teams.Survivors) ? survivorRank : monsterRank;
		matchRankVariation = UpdateRank(rank.Value, currentTeam, opponentRankPoints, -1);
        matchRankVariation += UpdateRank(rank.Value, currentTeam, opponentRankPoints, -1);
        matchRankVariation += UpdateRank(rank.Value, currentTeam, opponentRankPoints, -1);

        if (currentTeam == Teams.Monster) {
            AddMatchPlayed(monsterMatches);
        } else {
            AddMatchPlayed(survivorMatches);
        }
	}

    /// <summary>
    /// Increments the played count in the low 16 bits and keeps the high 16 bits, so 0x00030005 (3
    /// won, 5 played) becomes 0x00030006.
    /// </summary>
    void AddMatchPlayed(EncryptedInt value) {
        var u = value.Value;
        var lower = (short)( u & 0xffff);
        lower++;
        u = (int)((u & 0xffff0000)) | lower;
        value.Value = u;
    }

    /// <summary>
    /// Increments the win count in the high 16 bits and keeps the low 16 bits, so 0x00030005
    /// becomes 0x00040005.
    /// </summary>
    void AddMatchWon(EncryptedInt value) {
        var u = value.Value;
        var upper = (short)((u & 0xffff0000) >> 16);
        upper++;
        u = (u & 0xffff) | upper << 16;
        value.Value = u;
    }

    void GetMatchesPlayed(Teams team, out int matchesPlayed, out int matchesWon) {
        EncryptedInt value;
        if (team == Teams.Monster) {
            value = monsterMatches;
        } else {
            value = survivorMatches;
        }

        var u = value.Value;
        matchesPlayed = u & 0xffff;
        matchesWon = (int)(u & 0xffff0000) >> 16;
    }

	/// <summary>
	/// Call this after StartRankedMatch for the same team and opponent. A finished game undoes the
	/// provisional change and applies the real result, and a non-host disconnect keeps a quarter of
	/// it; any other unfinished case leaves the provisional change in place. The team's played and
	/// won counts and its rating then go to the "Ranked_" plus team leaderboard.
	/// </summary>
	public void EndRankedMatch(Teams currentTeam, int opponentRankPoints, float matchResult, bool isHost, bool gameFinished, bool disconnect) {

        if (gameFinished) {
            var rank = (currentTeam == Teams.Survivors) ? survivorRank : monsterRank;
            var value = rank.Value;
            // With matchRankVariation at -36 this adds 36 back; a win (matchResult 1) at equal
            // ratings then adds round(12.5) = 12.
            value -= matchRankVariation;
            UpdateRank(value, currentTeam, opponentRankPoints, matchResult);

            if (matchResult > 0) {
                if (currentTeam == Teams.Monster) {
                    AddMatchWon(monsterMatches);
                } else {
                    AddMatchWon(survivorMatches);
                }
            }
        } else if (!isHost && disconnect) {
            var rank = (currentTeam == Teams.Survivors) ? survivorRank : monsterRank;
            var value = rank.Value;
            value -= matchRankVariation;
            // With -36 recorded, 36 is added back and -36/4 = -9 is applied again; C# integer
            // division truncates toward zero.
            value += matchRankVariation/4;
            rank.Value = value;
        }

        int matchesPlayed, matchesWon;
        GetMatchesPlayed(currentTeam, out matchesPlayed, out matchesWon);

        int[] _extraData = { matchesPlayed, matchesWon };

        PlayerProgressManager.LeaderboardParameters parameters =
                new PlayerProgressManager.LeaderboardParameters(playerIndex, GetRank(currentTeam), new List<int>(_extraData));
        PlatformInterface.Instance.LeaderboardManager.RequestLeaderboard(playerIndex, "Ranked_" + currentTeam, ScoreLocations.Global, ScorePeriod.AllTime, parameters, OnGotLeaderboard);
    }
	
	public static void OnGotLeaderboard (ILeaderboard l, LeaderboardRequestResult lrr, object parameters) {
		// Submits only on Success with a non-null leaderboard; parameters must be the
		// LeaderboardParameters passed by EndRankedMatch.
		if (lrr == LeaderboardRequestResult.Success) {
			LeaderboardParameters p = parameters as LeaderboardParameters;
			if (l != null) l.SubmitScore ((PlayerIndex) p.playerIndex, (int) p.score, p.extraData, true);
		}
	}
	
	/// <summary>
	/// Elo-style update with K = 25. E is the expected score from the rating gap on a 400-point
	/// scale, and a matchResult in -1..1 maps to 0..1. The rounded change is added, written to the
	/// team's rating and stored as that team's last variation. For example, losing at 1200 against
	/// 1000 gives E ≈ 0.76 and a change of round(-19.0) = -19.
	/// </summary>
	int UpdateRank(int currentRank, Teams currentTeam, int opponentRankPoints, float matchResult) {
		double E = 1.0/ (1.0 + System.Math.Pow(10, (opponentRankPoints - currentRank)/400.0) );
		
		double result = (matchResult+1)*0.5f;
		var cc = System.Math.Round(25.0 * (result - E));
		
		currentRank += (int) cc;

		if(currentTeam == Teams.Survivors) {
			lastSurvivorRankVariation = (int) cc;
			survivorRank.Value = currentRank;
		} else {
			lastMonsterRankVariation = (int) cc;
			monsterRank.Value = currentRank;
		}

		return (int) cc;
	}
}
