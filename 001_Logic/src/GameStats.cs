/*
 * Keeps one player's lifetime match statistics and saves them as an XML file through
 * StorageManager. The statistics cover survivor and monster totals, counters per level, character,
 * clothing and flashlight, recent deaths on each level, and a list of banned players. InitInstance
 * creates the single instance, whose constructor posts Init to the storage queue; Init loads the
 * file with TryLoad or falls back to fresh counters, and Initialized turns true only once
 * OnInitEnded runs. Game code reports events such as deaths, clues, totems and match ends to
 * instance methods, which update the in-memory counters and, for several events, also raise
 * platform stats through StatManager and, at match end, submit a leaderboard score. The file is
 * written when Save, ClearInstance, BanPlayer or ClearBannedPlayers posts the XML writer, and
 * ClearStats empties memory and posts a delete of the file. Each nested class holds counters and
 * pairs a ParseXml with a ToXml that use the same attribute names.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;
using System;
using System.Xml;
using System.IO;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Utils;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Game.Scores;
using Lorrevia.Game.Stats;
using Lorrevia.Game.Storage;

public class GameStats
{
    /// <summary>
    /// Cap on the Death records kept per level. AddDeath trims the oldest beyond it, but loading
    /// does not trim, so a longer list read from the file only shrinks at the next AddDeath for
    /// that level.
    /// </summary>
    public const int MaxDeathCount = 25;

    /// <summary>
    /// The single shared instance, set by InitInstance and cleared by ClearInstance; callers reach
    /// it through the static Instance property.
    /// </summary>
    private static GameStats instance;
    /// <summary>
    /// Set only by OnInitEnded after the posted Init has run, and read through the static
    /// Initialized property.
    /// </summary>
    private bool initialized;

    // Para guardar estadísticas
    public const string SAVE_FILE = "game_stats.xml";
    
    /// <summary>
    /// The player whose storage is used for loading, saving and leaderboard requests.
    /// </summary>
    private Lorrevia.PlayerIndex playerIndex;

    // Estadísticas de monstruo y superviviente
    private SurvivorStats survivorStats = new SurvivorStats();
    /// <summary>
    /// Both team totals are replaced as whole objects by Init and TryLoad, not updated in place.
    /// </summary>
    private MonsterStats monsterStats = new MonsterStats();


    // Baneo de jugadores
    private Dictionary<string, bool> bannedPlayers = new Dictionary<string, bool>();


    // Estadísticas generales
    private Dictionary<string, LevelStats> levelStats = new Dictionary<string, LevelStats>();
    /// <summary>
    /// Per-id counters. The Get*Stats methods create entries on demand, and loading merges entries
    /// by id.
    /// </summary>
    private Dictionary<string, SimpleStats> characterStats = new Dictionary<string, SimpleStats>();
    private Dictionary<string, SimpleStats> clothingStats = new Dictionary<string, SimpleStats>();
    private Dictionary<string, SimpleStats> flashlightStats = new Dictionary<string, SimpleStats>();
    /// <summary>
    /// Death lists keyed by level id; after any AddDeath for a level, its list holds at most
    /// MaxDeathCount entries.
    /// </summary>
    private Dictionary<string, List<Death>> deaths = new Dictionary<string, List<Death>>();
    
    /// <summary>
    /// Loading is asynchronous: the storage queue runs Init later and then OnInitEnded. Until then
    /// the counters hold the defaults from the field initializers.
    /// </summary>
    private GameStats(PlayerIndex playerIndex)
    {
        this.playerIndex = playerIndex;
        StorageManager.Instance.Post(playerIndex, Init, null, OnInitEnded);
    }

    /// <summary>
    /// Logs an error but still returns null if InitInstance has not been called, or if
    /// ClearInstance has run since, so callers must handle null.
    /// </summary>
    public static GameStats Instance
    {
        get
        {
            if (instance == null)
            {
                Debug.LogError("Gamestats instance is null!");
            }
            return instance;
        }
    }

    public static bool Initialized
    {
        get
        {
            // False both before InitInstance and while the posted load has not yet completed.
            return instance != null && instance.initialized;
        }
    }

    // Cargamos estadísticas desde fichero
    public static void InitInstance(PlayerIndex playerIndex)
    {
        // A second call is ignored, even with a different player index; ClearInstance must run
        // first to switch players.
        if (instance == null)
        {
            instance = new GameStats(playerIndex);
        }
        
    }

    /// <summary>
    /// Save only posts the write. The posted delegate keeps its reference to the old instance, so
    /// that instance's data is still written after the field is set to null.
    /// </summary>
    public static void ClearInstance()
    {
        if (instance != null)
        {
            instance.Save();
        }
        instance = null;
    }


    // -------------------------------------------------------------------
    // Survivor events
    // -------------------------------------------------------------------
    public void AddDeath(SurvivorData survivor)
    {
        // This overload only raises the survivor death counter and the platform stat; the
        // positional Death record comes from the other overload.
        survivorStats.Die();
        // Platform stats go to GameManager.MainPlayerIndex, not to the playerIndex stored in this
        // instance.
        StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Survivor_Deaths");
    }

    /// <summary>
    /// Records where and by whom a survivor died on a level, keeping a rolling window per level.
    /// Entries are appended in arrival order, so with 25 stored, adding one gives 26 and
    /// RemoveRange(0, 1) drops the oldest.
    /// </summary>
    public void AddDeath(Vector3 position, SurvivorDefinition survivor, MonsterDefinition monster, string survivorName, string monsterName, 
                         FlashlightDefinition flashlight, int flashlightSkin, LevelDefinition level)
    {
        List<Death> deathList;
        if (!deaths.TryGetValue(level.Id, out deathList))
        {
            deathList = new List<Death>();
            deaths.Add(level.Id, deathList);
        }
        // The timestamp is local time from DateTime.Now, which Death.ToXml stores as ticks.
        deathList.Add(new Death(position, survivor.Id, monster.Id, survivorName, monsterName, flashlight.Id, flashlightSkin, DateTime.Now));
        if (deathList.Count > MaxDeathCount)
        {
            deathList.RemoveRange(0, deathList.Count - MaxDeathCount);
        }
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by the caller affect what Save writes. For a
    /// level with no deaths it returns a new empty list that is not stored.
    /// </summary>
    public List<Death> GetDeaths(LevelDefinition level)
    {
        List<Death> deathList;
        if (!deaths.TryGetValue(level.Id, out deathList))
        {
            deathList = new List<Death>();
        }
        return deathList;
    }

    /// <summary>
    /// Only the monster kill counter changes; no platform stat is sent.
    /// </summary>
    public void AddKill(MonsterData monster)
    {
        monsterStats.Kill();
    }

    public void BatteryCharged(SurvivorData survivor)
    {
        survivorStats.PickedItem();
        StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Pick_Items");
    }

    public void ConsumiblePicked(SurvivorData survivor, PickableConsumible item)
    {
        // Only items flagged IsInitial count toward picked items; other items leave the counters
        // unchanged.
        if (item.IsInitial)
        {
            survivorStats.PickedItem();
            StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Pick_Items");
        }
    }

    /// <summary>
    /// Credits the catch to the monster's character and clothing entries, creating them if they are
    /// new.
    /// </summary>
    public void CatchSurvivor(MonsterData monster, SurvivorData target)
    {
        GetCharacterStats(monster.CharacterDefinition.Id).SurvivorCaught();
        GetClothingStats(monster.ClothingDefinition.Id).SurvivorCaught();
    }

    /// <summary>
    /// A missing id gets a zeroed entry that is stored, so even a read-only lookup adds that id to
    /// the next save.
    /// </summary>
    public LevelStats GetLevelStats(string id)
    {
        LevelStats stats;
        if (!levelStats.TryGetValue(id, out stats))
        {
            stats = new LevelStats(id);
            levelStats[id] = stats;
        }
        return stats;
    }

    /// <summary>
    /// Same get-or-create pattern as GetLevelStats. Survivor and monster characters share this
    /// dictionary, since CatchSurvivor, EndSurvivorGame and EndMonsterGame all use it.
    /// </summary>
    public SimpleStats GetCharacterStats(string id)
    {
        SimpleStats stats;
        if (!characterStats.TryGetValue(id, out stats))
        {
            stats = new SimpleStats(id);
            characterStats[id] = stats;
        }
        return stats;
    }

    /// <summary>
    /// Clothing entries are likewise shared by survivor and monster outfits and are created on
    /// first lookup.
    /// </summary>
    public SimpleStats GetClothingStats(string id)
    {
        SimpleStats stats;
        if (!clothingStats.TryGetValue(id, out stats))
        {
            stats = new SimpleStats(id);
            clothingStats[id] = stats;
        }
        return stats;
    }

    /// <summary>
    /// Flashlight entries are only touched by survivor events: match ends and found clues.
    /// </summary>
    public SimpleStats GetFlashlightStats(string id)
    {
        SimpleStats stats;
        if (!flashlightStats.TryGetValue(id, out stats))
        {
            stats = new SimpleStats(id);
            flashlightStats[id] = stats;
        }
        return stats;
    }

    /// <summary>
    /// Closes a survivor match. All local counters are updated before the leaderboard score is
    /// submitted, so the submitted totals include this match.
    /// </summary>
    public void EndSurvivorGame(SurvivorData survivor, float walkDistance, LevelDefinition level, float time, bool isOnline,
                                int numberOfSurvivors, StageScript.EndStageReasons endReason)
    {
        // A win by the other side's disconnect counts as a win; the plain Disconnected reason
        // counts as a loss.
        bool survivorsWon = endReason == StageScript.EndStageReasons.SurvivorsWon ||
                            endReason == StageScript.EndStageReasons.Disconnected_SurvivorWon;
        // Level stats always take the survivors-won flag, the same meaning as the negated value
        // passed by EndMonsterGame.
        GetLevelStats(level.Id).EndGame(time, survivorsWon);
        GetCharacterStats(survivor.CharacterDefinition.Id).EndGame(survivorsWon);
        GetClothingStats(survivor.ClothingDefinition.Id).EndGame(survivorsWon);
        GetFlashlightStats(survivor.FlashlightDefinition.Id).EndGame(survivorsWon);
        
        survivorStats.EndGame(walkDistance, survivorsWon);
        
        // Walk distance is floored before being sent, so 123.9 becomes 123, and it is sent even
        // when the match ended as Disconnected.
        StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Walk_Distance", Mathf.FloorToInt(walkDistance));
        // A plain Disconnected end skips the game-count and win stats, but the local counters
        // above and SubmitScore below still run.
        if (endReason != StageScript.EndStageReasons.Disconnected)
        {
            StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Play_Games");
            StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Survivor_Games");
            // Online wins only; an offline win is still counted in the local stats.
            if (isOnline && survivorsWon)
            {
                StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Win_Matches_Survivor");
            }
        }

        SubmitScore(Teams.Survivors);
    }

    public void EndMonsterGame(MonsterData monster, float walkDistance, LevelDefinition level, float time, bool isOnline,
                               int numberOfSurvivors, StageScript.EndStageReasons endReason)
    {
        // Mirrors EndSurvivorGame: a win by the other side's disconnect counts as a win.
        bool monsterWon = endReason == StageScript.EndStageReasons.MonsterWon ||
                          endReason == StageScript.EndStageReasons.Disconnected_MonsterWon;

        // LevelStats takes a "survivors won" flag, so the monster result is negated. Any end
        // reason outside MonsterWon and Disconnected_MonsterWon is recorded on the level as a
        // survivor win.
        GetLevelStats(level.Id).EndGame(time, !monsterWon);
        GetCharacterStats(monster.CharacterDefinition.Id).EndGame(monsterWon);
        GetClothingStats(monster.ClothingDefinition.Id).EndGame(monsterWon);
        monsterStats.EndGame(walkDistance, monsterWon);
        if (endReason != StageScript.EndStageReasons.Disconnected)
        {
            StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Play_Games");
            // Maps the monster's character id to its platform stat name; an id not listed here
            // adds no per-monster stat.
            switch (monster.CharacterDefinition.Id)
            {
                case "Monster":
                    StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Monster_Olkoth");
                    break;
                case "MonsterRusalka":
                    StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Monster_Rusalka");
                    break;
                case "MonsterClassic":
                    StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Monster_Subject23");
                    break;
                case "MonsterBanshee":
                    StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Monster_Banshee");
                    break;
            }

            if (isOnline && monsterWon)
            {
                StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Win_Matches_Monster");
            }
        }

        SubmitScore(Teams.Monster);
    }

    /// <summary>
    /// Submits the team's played-game total as the score, with played and won counts as extra
    /// values, to a board named after the team. For example, 10 survivor games with 4 wins send
    /// score 10 and values [10, 4] to Games_Survivors. PlayerProgressManager.OnGotLeaderboard
    /// handles the reply.
    /// </summary>
    private void SubmitScore(Teams team)
    {
        int score = team == Teams.Survivors ? survivorStats.PlayedGames : monsterStats.PlayedGames;
        int wins = team == Teams.Survivors ? survivorStats.WonGames : monsterStats.WonGames;
        var parameters = new PlayerProgressManager.LeaderboardParameters(playerIndex, score, new List<int> { score, wins });
        PlatformInterface.Instance.LeaderboardManager.RequestLeaderboard(playerIndex, "Games_" + team.ToString(), ScoreLocations.Global, ScorePeriod.AllTime, parameters, PlayerProgressManager.OnGotLeaderboard);
    }

    // -------------------------------------------------------------------
    // Evento que actualiza la estadística de usos de la brújula
    // -------------------------------------------------------------------
    public void UseCompass(SurvivorData survivor)
    {
        survivorStats.UseCompass();
    }

    // -------------------------------------------------------------------
    // Evento que actualiza la estadística de totems activados
    // -------------------------------------------------------------------
    public void PlaceTotem(MonsterData monster)
    {
        monsterStats.PlaceTotem();
        StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Place_Totems");
    }

    /// <summary>
    /// Counts the clue on the survivor's clothing, character and flashlight entries as well as in
    /// the team total.
    /// </summary>
    public void FoundClue(SurvivorData survivor)
    {
        GetClothingStats(survivor.ClothingDefinition.Id).FoundClue();
        GetCharacterStats(survivor.CharacterDefinition.Id).FoundClue();
        GetFlashlightStats(survivor.FlashlightDefinition.Id).FoundClue();

        survivorStats.FindClue();
        StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Find_Clues");
    }

    // -------------------------------------------------------------------
    // Evento que actualiza la estadística cuando los superviviantes
    // desactivan un totem
    // -------------------------------------------------------------------
    public void DisableTotem(SurvivorData survivor)
    {
        survivorStats.DisableTotem();
        StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Disable_Totems");
    }

    public void LightstickThrown(SurvivorData survivor)
    {
        survivorStats.ThrowLightstick();
        StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Lightsticks_Thrown");
    }

    // -------------------------------------------------------------------
    // Evento que actualiza la estadística de flashes
    // -------------------------------------------------------------------
    public void MonsterFlashed(SurvivorData survivor)
    {
        // Flashes and shouts (see AddShout) are local-only counters with no platform stat.
        survivorStats.FlashMonster();
    }

    // -------------------------------------------------------------------
    // Evento que actualiza la estadística de compañeros rescatados
    // -------------------------------------------------------------------
    public void PartnerSaved(SurvivorData survivor)
    {
        survivorStats.PartnerSaved();
        StatManager.Instance.IncStatValue(GameManager.MainPlayerIndex.Value, "Partners_Saved");
    }

    public void AddShout(SurvivorData survivor)
    {
        survivorStats.Shout();
    }

    /// <summary>
    /// The power's enum value is used as an index into MonsterStats' fixed-size array.
    /// </summary>
    public void UsePower(MonsterPowers power)
    {
        monsterStats.UsePower(power);
    }

    /// <summary>
    /// Sets initialized even when the load reports an exception, so Initialized means the load
    /// attempt has finished, not that it succeeded.
    /// </summary>
    private void OnInitEnded(object parameters, System.Exception e)
    {
        initialized = true;
    }

    /// <summary>
    /// Returns the live dictionary. Only the keys matter: Save writes just the ids, and TryLoad
    /// sets every loaded value to true.
    /// </summary>
    public Dictionary<string, bool> BannedPlayers
    {
        get
        {
            return bannedPlayers;
        }
    }

    /// <summary>
    /// Run by the storage queue. If there is no container, or the file is missing or fails to load,
    /// the counters fall back to fresh ones from Init().
    /// </summary>
    private void Init(IStorageFile container, object parameters, Lorrevia.Utils.Future<string> debugInfo)
    {
        if (container != null)
        {
            if (!TryLoad(container, SAVE_FILE))
                Init();
        }
        else
        {
            Init();
        }
    }

    /// <summary>
    /// Reads the save file into this instance and returns true only when the file exists and parses
    /// without throwing. Init() runs first, so team totals and bans start fresh, but the per-id
    /// dictionaries are not cleared and loaded entries overwrite by id. If an exception is thrown
    /// midway, the caller's Init() resets team totals and bans again, while dictionary entries
    /// already read stay in place.
    /// </summary>
    private bool TryLoad(IStorageFile container, string fileName)
    {
        try
        {
            if (container.FileExists(fileName))
            {
                Init();

                using (Stream inputStream = container.OpenFile(fileName, FileMode.Open))
                {
                    // Each section is optional. A missing Survivor or Monster element gives zeroed
                    // totals, and a missing collection element leaves that dictionary as it was.
                    XDocument doc = XDocument.Load(XmlReader.Create(inputStream));

                    XElement survivorElement = doc.Root.Element("Survivor");
                    if (survivorElement != null)
                    {
                        survivorStats = SurvivorStats.ParseXml(survivorElement);
                    }
                    else
                    {
                        survivorStats = new SurvivorStats();
                    }

                    XElement monsterElement = doc.Root.Element("Monster");
                    if (monsterElement != null)
                    {
                        monsterStats = MonsterStats.ParseXml(monsterElement);
                    }
                    else
                    {
                        monsterStats = new MonsterStats();
                    }

                    XElement levelsElement = doc.Root.Element("Levels");
                    if (levelsElement != null)
                    {
                        // Child element names are not checked; every child of Levels is parsed as
                        // a level and keyed by its id attribute.
                        foreach (XElement levelElement in levelsElement.Elements())
                        {
                            LevelStats level = LevelStats.ParseXml(levelElement);
                            if (level == null)
                            {
                                continue;
                            }
                            this.levelStats[level.Id] = level;
                        }
                    }

                    XElement flashlightsElement = doc.Root.Element("Flashlights");
                    if (flashlightsElement != null)
                    {
                        foreach (XElement flashlightElement in flashlightsElement.Elements())
                        {
                            SimpleStats stats = SimpleStats.ParseXml(flashlightElement);
                            if (stats == null)
                            {
                                continue;
                            }
                            this.flashlightStats[stats.Id] = stats;
                        }
                    }

                    XElement charactersElement = doc.Root.Element("Characters");
                    if (charactersElement != null)
                    {
                        foreach (XElement characterElement in charactersElement.Elements())
                        {
                            SimpleStats stats = SimpleStats.ParseXml(characterElement);
                            if (stats == null)
                            {
                                continue;
                            }
                            this.characterStats[stats.Id] = stats;
                        }
                    }

                    XElement clothingsElement = doc.Root.Element("Clothings");
                    if (clothingsElement != null)
                    {
                        foreach (XElement clothingElement in clothingsElement.Elements())
                        {
                            SimpleStats stats = SimpleStats.ParseXml(clothingElement);
                            if (stats == null)
                            {
                                continue;
                            }
                            this.clothingStats[stats.Id] = stats;
                        }
                    }

                    XElement deathsElement = doc.Root.Element("Deaths");
                    if (deathsElement != null)
                    {
                        // Each level's list is replaced rather than merged, and it is not trimmed
                        // to MaxDeathCount here.
                        foreach (XElement levelElement in deathsElement.Elements())
                        {
                            string id = XDocHelper.GetAttribute(levelElement, "id");
                            List<Death> deathList = new List<Death>();
                            deaths[id] = deathList;
                            foreach (XElement deathElement in levelElement.Elements())
                            {
                                Death death = Death.ParseXml(deathElement);
                                deathList.Add(death);
                            }
                        }
                    }

                    XElement bannedElement = doc.Root.Element("BannedPlayers");
                    if (bannedElement != null)
                    {
                        // Only the id attribute is read, and every listed player is marked as
                        // banned.
                        foreach (XElement playerElement in bannedElement.Elements())
                        {
                            string id = XDocHelper.GetAttribute(playerElement, "id");
                            bannedPlayers[id] = true;
                        }
                    }

                    return true;

                }
            }
        }
        catch (Exception e)
        {
            // Parse and IO errors are logged and reported as false, so Init falls back to default
            // counters.
            Debug.LogError(e);
            return false;
        }

        return false;
    }

    /// <summary>
    /// Posts the write to the storage queue. The file is written later, from the state the instance
    /// has when the posted call runs.
    /// </summary>
    public void Save()
    {
        StorageManager.Instance.Post(playerIndex, Save, null);
    }
    
    /// <summary>
    /// Builds the whole document in memory before opening the file, so an exception while building
    /// leaves the existing file untouched. With no container nothing is done.
    /// </summary>
    private void Save(IStorageFile container, object parameters, Lorrevia.Utils.Future<string> debugInfo)
    {
        if (container != null)
        {
            string saveFileName = SAVE_FILE;

            try
            {
            
                XDocument doc = new XDocument();
                // The root is named Stats, and its section names match the ones TryLoad looks up.
                XElement element, stats = new XElement("Stats");
                doc.Add(stats);



                element = new XElement("Survivor");
                survivorStats.ToXml(element);
                stats.Add(element);

                element = new XElement("Monster");
                monsterStats.ToXml(element);
                stats.Add(element);

                element = new XElement("Levels");
                foreach (KeyValuePair<string, LevelStats> pair in levelStats)
                {
                    XElement levelElement = new XElement("Level");
                    pair.Value.ToXml(levelElement);
                    element.Add(levelElement);
                }
                stats.Add(element);

                element = new XElement("Characters");
                foreach (KeyValuePair<string, SimpleStats> pair in characterStats)
                {
                    XElement characterElement = new XElement("Character");
                    pair.Value.ToXml(characterElement);
                    element.Add(characterElement);
                }
                stats.Add(element);

                element = new XElement("Clothings");
                foreach (KeyValuePair<string, SimpleStats> pair in clothingStats)
                {
                    XElement clothingElement = new XElement("Clothing");
                    pair.Value.ToXml(clothingElement);
                    element.Add(clothingElement);
                }
                stats.Add(element);

                element = new XElement("Flashlights");
                foreach (KeyValuePair<string, SimpleStats> pair in flashlightStats)
                {
                    XElement flashlightElement = new XElement("Flashlight");
                    pair.Value.ToXml(flashlightElement);
                    element.Add(flashlightElement);
                }
                stats.Add(element);

                element = new XElement("Deaths");
                foreach (KeyValuePair<string, List<Death>> pair in deaths)
                {
                    XElement levelElement = new XElement("Level");
                    // The level id is written on the Level wrapper, because Death records carry no
                    // level id of their own.
                    XDocHelper.SetAttribute(levelElement, "id", pair.Key);
                    foreach (Death death in pair.Value)
                    {
                        XElement deathElement = new XElement("Death");
                        death.ToXml(deathElement);
                        levelElement.Add(deathElement);
                    }
                    element.Add(levelElement);
                }
                stats.Add(element);

                element = new XElement("BannedPlayers");
                // Only the key is written; the bool value is not stored.
                foreach (KeyValuePair<string, bool> pair in bannedPlayers)
                {
                    XElement playerElement = new XElement("Player");
                    XDocHelper.SetAttribute(playerElement, "id", pair.Key);
                    element.Add(playerElement);
                }
                stats.Add(element);

                // FileMode.Create replaces any previous file.
                using (Stream outputStream = container.OpenFile(saveFileName, FileMode.Create))
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    // Output is indented and has no XML declaration.
                    settings.OmitXmlDeclaration = true;
                    settings.Indent = true;
                    using (XmlWriter writer = XmlWriter.Create(outputStream, settings))
                    {
                        doc.Save(writer);
                        writer.Close();
                    }
                    outputStream.Close();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and dropped; the caller gets no signal that the save failed.
                Debug.LogError(e);
            }
        }
    }

    /// <summary>
    /// Resets the team totals and clears bans, but leaves the level, character, clothing,
    /// flashlight and death dictionaries as they are; ClearStats clears those separately.
    /// </summary>
    private void Init()
    {
        monsterStats = new MonsterStats();
        survivorStats = new SurvivorStats();

        bannedPlayers.Clear();
    }
    

    /// <summary>
    /// Dictionary.Add throws ArgumentException if the gamer's id is already present. The ban is
    /// saved right away.
    /// </summary>
    public void BanPlayer(Lorrevia.Game.IGamer gamer)
    {
        bannedPlayers.Add(gamer.UniqueId, true);
        Save();
    }

    /// <summary>
    /// A null gamer is never reported as banned; otherwise the lookup uses UniqueId.
    /// </summary>
    public bool IsBannedPlayer(Lorrevia.Game.IGamer gamer)
    {
        if (gamer == null)
        {
            return false;
        }
        if (bannedPlayers.ContainsKey(gamer.UniqueId))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Saves immediately, so the empty list replaces the stored one.
    /// </summary>
    public void ClearBannedPlayers()
    {
        bannedPlayers.Clear();
        Save();
    }



    /// <summary>
    /// Works even with no instance: it still posts the file delete for the given player, who may
    /// differ from the instance's player.
    /// </summary>
    public static void ClearStats(Lorrevia.PlayerIndex playerIndex)
    {
        if (instance != null)
        {
            // The in-memory stats are emptied too, so a later save doesn't write them back after
            // the posted delete removes the file.
            instance.Init();
            instance.levelStats.Clear();
            instance.characterStats.Clear();
            instance.clothingStats.Clear();
            instance.flashlightStats.Clear();
            instance.deaths.Clear();
        }
        StorageManager.Instance.Post(playerIndex, ClearStats, null);
    }

    /// <summary>
    /// A missing container or missing file leaves storage unchanged.
    /// </summary>
    private static void ClearStats(IStorageFile container, object parameters, Lorrevia.Utils.Future<string> debugInfo)
    {
        if (container == null)
        {
            return;
        }

        if (container.FileExists(SAVE_FILE))
        {
            container.DeleteFile( SAVE_FILE);
        }
    }


    /// <summary>
    /// Lifetime survivor-side totals. Each event method adds one, and ParseXml and ToXml map the
    /// fields to XML attributes whose names partly differ from the field names.
    /// </summary>
    public class SurvivorStats
    {
        private int deaths = 0;
        private int totemsDisabled = 0;
        private int foundTapes = 0;
        private int flashes = 0;
        private int pickedItems = 0;
        
        private int partnersSaved = 0;
        private int shouts = 0;
        private int lightsticks = 0;
        private int compass = 0;

        private int walkDistance = 0;
        private int wonGames = 0;
        private int playedGames = 0;

        public SurvivorStats()
        {
        }

        public int Deaths
        {
            get { return deaths; }
        }

        public int TotemsDisabled
        {
            get { return totemsDisabled; }
        }

        /// <summary>
        /// Backed by foundTapes, which is stored as the tapes attribute.
        /// </summary>
        public int FoundClues
        {
            get { return foundTapes; }
        }

        public int Flashes
        {
            get { return flashes; }
        }

        public int PickedItems
        {
            get { return pickedItems; }
        }
        
        public int ParntersSaved
        {
            get { return partnersSaved; }
        }

        public int Shouts
        {
            get { return shouts; }
        }

        public int Lightsticks
        {
            get { return lightsticks; }
        }

        public int Compass
        {
            get { return compass; }
        }

        public int WalkDistance
        {
            get { return walkDistance; }
        }

        public int WonGames
        {
            get { return wonGames; }
        }

        public int PlayedGames
        {
            get { return playedGames; }
        }

        public void Die()
        {
            deaths++;
        }

        public void DisableTotem()
        {
            totemsDisabled++;
        }

        public void FindClue()
        {
            foundTapes++;
        }

        public void PickedItem()
        {
            pickedItems++;
        }

        public void FlashMonster()
        {
            flashes++;
        }

        public void PartnerSaved()
        {
            partnersSaved++;
        }

        public void Shout()
        {
            shouts++;
        }

        public void ThrowLightstick()
        {
            lightsticks++;
        }

        public void UseCompass()
        {
            compass++;
        }

        /// <summary>
        /// Walk distance is floored before being added, so 57.8 adds 57. Every call counts one
        /// played game.
        /// </summary>
        public void EndGame(float walkDistance, bool wonGame)
        {
            this.walkDistance += Mathf.FloorToInt(walkDistance);
            playedGames++;
            if (wonGame)
            {
                wonGames++;
            }
        }

        /// <summary>
        /// Attribute names must match ToXml: totemsDisabled is stored as totems and foundTapes as
        /// tapes. Any attribute ToXml leaves out would not survive a save and load.
        /// </summary>
        public static SurvivorStats ParseXml(XElement xe)
        {
            return new SurvivorStats()
            {
                deaths = XDocHelper.ParseIntAttribute(xe, "deaths"),
                totemsDisabled= XDocHelper.ParseIntAttribute(xe, "totems"),
                foundTapes= XDocHelper.ParseIntAttribute(xe, "tapes"),
                flashes = XDocHelper.ParseIntAttribute(xe, "flashes"),
                shouts = XDocHelper.ParseIntAttribute(xe, "shouts"),
                lightsticks = XDocHelper.ParseIntAttribute(xe, "lightsticks"),
                compass = XDocHelper.ParseIntAttribute(xe, "compass"),

                walkDistance = XDocHelper.ParseIntAttribute(xe, "walkDistance"),
                wonGames = XDocHelper.ParseIntAttribute(xe, "wonGames"),
                playedGames = XDocHelper.ParseIntAttribute(xe, "playedGames"),

                pickedItems = XDocHelper.ParseIntAttribute(xe, "pickedItems"),
                partnersSaved= XDocHelper.ParseIntAttribute(xe, "partnersSaved"),
            };

        }

        public void ToXml(XElement xe)
        {
            XDocHelper.SetIntAttribute(xe, "deaths", deaths);
            XDocHelper.SetIntAttribute(xe, "totems", totemsDisabled);
            XDocHelper.SetIntAttribute(xe, "tapes", foundTapes);
            XDocHelper.SetIntAttribute(xe, "flashes", flashes);
            XDocHelper.SetIntAttribute(xe, "shouts", shouts);
            XDocHelper.SetIntAttribute(xe, "lightsticks", lightsticks);
            XDocHelper.SetIntAttribute(xe, "compass", compass);
            XDocHelper.SetIntAttribute(xe, "walkDistance", walkDistance);
            XDocHelper.SetIntAttribute(xe, "wonGames", wonGames);
            XDocHelper.SetIntAttribute(xe, "playedGames", playedGames);
            XDocHelper.SetIntAttribute(xe, "partnersSaved", partnersSaved);
            XDocHelper.SetIntAttribute(xe, "pickedItems", pickedItems);
        }
    }

    /// <summary>
    /// Per-level totals. wonGames counts survivor wins only, since GameStats passes the
    /// survivors-won flag for matches of both teams.
    /// </summary>
    public class LevelStats
    {
        private string id;

        private int playedGames;
        private int wonGames;
        private int totalPlaytime;

        public LevelStats(string id)
        {
            this.id = id;
        }

        public string Id
        {
            get { return id; }
        }

        public int PlayedGames
        {
            get { return playedGames; }
        }

        public int SurvivorWins
        {
            get { return wonGames; }
        }

        public int TotalPlaytime
        {
            get { return totalPlaytime; }
        }

        /// <summary>
        /// Derived rather than stored: 10 played games with 6 survivor wins gives 4.
        /// </summary>
        public int MonsterWins
        {
            get { return playedGames - wonGames; }
        }

        /// <summary>
        /// Playtime is rounded to the nearest whole unit, so 125.7 adds 126; walk distances are
        /// floored instead.
        /// </summary>
        public void EndGame(float playTime, bool survivorsWon)
        {
            totalPlaytime += Mathf.RoundToInt(playTime);
            playedGames++;
            if (survivorsWon)
            {
                wonGames++;
            }
        }

        /// <summary>
        /// The id comes from the id attribute written by ToXml and becomes the dictionary key when
        /// loading.
        /// </summary>
        public static LevelStats ParseXml(XElement xe)
        {
            return new LevelStats(XDocHelper.GetAttribute(xe, "id"))
            {
                playedGames = XDocHelper.ParseIntAttribute(xe, "playedGames"),
                wonGames = XDocHelper.ParseIntAttribute(xe, "wonGames"),
                totalPlaytime = XDocHelper.ParseIntAttribute(xe, "totalPlaytime")
            };
        }

        public void ToXml(XElement xe)
        {
            XDocHelper.SetAttribute(xe, "id", id);
            XDocHelper.SetIntAttribute(xe, "playedGames", playedGames);
            XDocHelper.SetIntAttribute(xe, "wonGames", wonGames);
            XDocHelper.SetIntAttribute(xe, "totalPlaytime", totalPlaytime);
        }
    }

    /// <summary>
    /// Per-id counters for a character, clothing or flashlight, with wins counted from the owner's
    /// side of each match.
    /// </summary>
    public class SimpleStats
    {
        private string id;

        private int playedGames;
        private int wonGames;
        private int tapesPicked;
        private int survivorsCaught;

        public SimpleStats(string id)
        {
            this.id = id;
        }

        public string Id
        {
            get { return id; }
        }

        public int PlayedGames
        {
            get { return playedGames; }
        }

        public int Wins
        {
            get { return wonGames; }
        }

        /// <summary>
        /// Derived as played minus won, so 7 played and 3 won gives 4.
        /// </summary>
        public int Loses
        {
            get { return playedGames - wonGames; }
        }

        /// <summary>
        /// Backed by tapesPicked, which is both the field name and the XML attribute name.
        /// </summary>
        public int CluesFound
        {
            get { return tapesPicked; }
        }

        public int SurvivorsCaught
        {
            get { return survivorsCaught; }
        }

        public void EndGame(bool won)
        {
            playedGames++;
            if (won)
            {
                wonGames++;
            }
        }

        public void FoundClue()
        {
            tapesPicked++;
        }

        public void SurvivorCaught()
        {
            survivorsCaught++;
        }

        public static SimpleStats ParseXml(XElement xe)
        {
            return new SimpleStats(XDocHelper.GetAttribute(xe, "id"))
            {
                playedGames = XDocHelper.ParseIntAttribute(xe, "playedGames"),
                wonGames = XDocHelper.ParseIntAttribute(xe, "wonGames"),
                survivorsCaught = XDocHelper.ParseIntAttribute(xe, "survivorsCaught"),
                tapesPicked = XDocHelper.ParseIntAttribute(xe, "tapesPicked")
            };
        }

        public void ToXml(XElement xe)
        {
            XDocHelper.SetAttribute(xe, "id", id);
            XDocHelper.SetIntAttribute(xe, "playedGames", playedGames);
            XDocHelper.SetIntAttribute(xe, "wonGames", wonGames);
            XDocHelper.SetIntAttribute(xe, "survivorsCaught", survivorsCaught);
            XDocHelper.SetIntAttribute(xe, "tapesPicked", tapesPicked);
        }
    }

    /// <summary>
    /// Lifetime monster-side totals plus one use counter per MonsterPowers value.
    /// </summary>
    public class MonsterStats
    {
        private int kills = 0;
        private int totemsPlaced = 0;
        
        private int walkDistance = 0;
        private int wonGames = 0;
        private int playedGames = 0;

        /// <summary>
        /// The length 27 is repeated in ParseXml and ToXml, and all three must stay equal. UsePower
        /// needs every power's enum value to be below it.
        /// </summary>
        private int[] powerUses = new int[27];

        public MonsterStats()
        {
        }
        
        public int Kills
        {
            get { return kills; }
        }

        public int TotemsPlaced
        {
            get { return totemsPlaced; }
        }
        

        public int WalkDistance
        {
            get { return walkDistance; }
        }

        public int WonGames
        {
            get { return wonGames; }
        }

        public int PlayedGames
        {
            get { return playedGames; }
        }

        /// <summary>
        /// Returns the live array, so callers can change the stored counts.
        /// </summary>
        public int[] PowerActivations
        {
            get { return powerUses; }
        }

        public void Kill()
        {
            kills++;
        }

        public void PlaceTotem()
        {
            totemsPlaced++;
        }
        public void UsePower(MonsterPowers power)
        {
            powerUses[(int)power]++;
        }

        /// <summary>
        /// Same flooring and counting as SurvivorStats.EndGame.
        /// </summary>
        public void EndGame(float walkDistance, bool wonGame)
        {
            this.walkDistance += Mathf.FloorToInt(walkDistance);
            playedGames++;
            if (wonGame)
            {
                wonGames++;
            }
        }

        public static MonsterStats ParseXml(XElement xe)
        {
            MonsterStats stats = new MonsterStats();
            stats.kills = XDocHelper.ParseIntAttribute(xe, "kills");
            stats.totemsPlaced = XDocHelper.ParseIntAttribute(xe, "totems");
            stats.walkDistance = XDocHelper.ParseIntAttribute(xe, "walkDistance");
            stats.wonGames = XDocHelper.ParseIntAttribute(xe, "wonGames");
            stats.playedGames = XDocHelper.ParseIntAttribute(xe, "playedGames");
            // Reads the attributes powerUses_0 to powerUses_26, matching what ToXml writes.
            for (int i = 0; i < 27; ++i)
            {
                stats.powerUses[i] = XDocHelper.ParseIntAttribute(xe, "powerUses_" + i);
            }
            return stats;
        }

        public void ToXml(XElement xe)
        {
            XDocHelper.SetIntAttribute(xe, "kills", kills);
            XDocHelper.SetIntAttribute(xe, "totems", totemsPlaced);
            XDocHelper.SetIntAttribute(xe, "wonGames", wonGames);
            XDocHelper.SetIntAttribute(xe, "playedGames", playedGames);
            XDocHelper.SetIntAttribute(xe, "walkDistance", walkDistance);
            for (int i = 0; i < 27; ++i)
            {
                XDocHelper.SetIntAttribute(xe, "powerUses_" + i, powerUses[i]);
            }
        }
    }

    /// <summary>
    /// One stored death: where it happened, the ids and names of victim and killer, the victim's
    /// flashlight and its skin, and when it happened.
    /// </summary>
    public class Death
    {
        private Vector3 position;
        private string killerGamertag;
        private string victimGamertag;
        private string killer;
        private string victim;
        private string flashlight;
        private int flashlightSkin;
        private DateTime date;

        /// <summary>
        /// The survivor is stored as the victim and the monster as the killer; the name arguments
        /// go into the gamertag fields.
        /// </summary>
        public Death(Vector3 position, string survivor, string monster, string survivorName, string monsterName,
                    string flashlight, int flashlightSkin, DateTime date)
        {
            this.position = position;
            this.victim = survivor;
            this.killer = monster;
            this.flashlight = flashlight;
            this.flashlightSkin = flashlightSkin;
            this.victimGamertag = survivorName;
            this.killerGamertag = monsterName;
            this.date = date;
        }

        /// <summary>
        /// Used only by ParseXml's object initializer, which fills the private fields directly.
        /// </summary>
        private Death()
        {
            
        }

        public Vector3 Position
        {
            get { return position; }
        }

        public string KillerGamertag
        {
            get { return killerGamertag; }
        }

        public string VictimGamertag
        {
            get { return victimGamertag; }
        }

        public string Killer
        {
            get { return killer; }
        }

        public string Victim
        {
            get { return victim; }
        }

        public string Flashlight
        {
            get { return flashlight; }
        }

        public int FlashlightSkin
        {
            get { return flashlightSkin; }
        }

        public DateTime Date
        {
            get { return date; }
        }


        /// <summary>
        /// For the names, attribute names differ from field names: killerName and victimName hold
        /// the gamertags. The date is rebuilt from the tick count that ToXml writes.
        /// </summary>
        public static Death ParseXml(XElement xe)
        {
            return new Death()
            {
                position = XDocHelper.ParseVector3Attribute(xe, "position"),
                killer = XDocHelper.GetAttribute(xe, "killer"),
                victim = XDocHelper.GetAttribute(xe, "victim"),
                killerGamertag = XDocHelper.GetAttribute(xe, "killerName"),
                victimGamertag = XDocHelper.GetAttribute(xe, "victimName"),
                flashlight = XDocHelper.GetAttribute(xe, "flashlight"),
                flashlightSkin = XDocHelper.ParseIntAttribute(xe, "flashlightSkin"),
                date = new DateTime(XDocHelper.ParseLongAttribute(xe, "date", DateTime.Now.Ticks)),
            };
        }

        /// <summary>
        /// Killer, victim and flashlight ids are written only when non-null, while the gamertags
        /// are passed to SetAttribute as they are.
        /// </summary>
        public void ToXml(XElement xe)
        {
            XDocHelper.SetVector3Attribute(xe, "position", position);
            XDocHelper.SetAttribute( xe, "killerName",killerGamertag);
            XDocHelper.SetAttribute( xe, "victimName",victimGamertag);
            if (killer != null) XDocHelper.SetAttribute(xe, "killer", killer);
            if (victim != null) XDocHelper.SetAttribute(xe, "victim", victim);
            if (flashlight != null) XDocHelper.SetAttribute(xe, "flashlight", flashlight);
            XDocHelper.SetIntAttribute(xe, "flashlightSkin", flashlightSkin);
            XDocHelper.SetLongAttribute(xe, "date", date.Ticks);
        }
    }


}
