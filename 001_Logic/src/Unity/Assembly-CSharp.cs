/*
 * Reads and writes a player snapshot on the network stream, and declares enums and string-constant
 * tables for game settings, chat, connection results, items, awards and statistics. The reader
 * builds the snapshot one field at a time from a NetworkReader, and the writer pushes the same
 * seven fields into a NetworkWriter. A written snapshot is restored correctly only because both
 * methods walk the fields in one fixed order. The enums use default numbering from zero, and the
 * static classes hold only compile-time constants, so no state is shared.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace Unity
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class GeneratedNetworkCode
	{
		/// <summary>
		/// Object initializer assignments run in textual order, so the fields are read as two
		/// Vector3 values, two floats, two booleans and then one float; that order must match the
		/// writer exactly.
		/// </summary>
		public static NetworkPlayerTransform.PlayerSnapshot _ReadPlayerSnapshot_NetworkPlayerTransform(NetworkReader reader)
		{
			return new NetworkPlayerTransform.PlayerSnapshot
			{
				position = reader.ReadVector3(),
				speed = reader.ReadVector3(),
				rotation = reader.ReadSingle(),
				pitch = reader.ReadSingle(),
				running_directLight = reader.ReadBoolean(),
				flashlight_dizzy = reader.ReadBoolean(),
				flashlightPower = reader.ReadSingle()
			};
		}

		/// <summary>
		/// Emits the fields in the same sequence the reader consumes them. Adding, removing or
		/// reordering a field here without the matching change in the reader shifts every later
		/// value on the receiving side.
		/// </summary>
		public static void _WritePlayerSnapshot_NetworkPlayerTransform(NetworkWriter writer, NetworkPlayerTransform.PlayerSnapshot value)
		{
			writer.Write(value.position);
			writer.Write(value.speed);
			writer.Write(value.rotation);
			writer.Write(value.pitch);
			writer.Write(value.running_directLight);
			writer.Write(value.flashlight_dizzy);
			writer.Write(value.flashlightPower);
		}
	}
}

/// <summary>
/// Default numbering gives Easy 0 through VeryHard 3, and inserting a member in the middle
/// renumbers every later one.
/// </summary>
public enum AIDifficulties
{
	Easy,
	Normal,
	Hard,
	VeryHard
}

public enum ChatMsgType
{
	PlayerLocal,
	SystemLog,
	SystemDebug,
	SystemError,
	PlayerRemoteMain_Alive,
	PlayerRemoteMain_Dead,
	PlayerRemoteSurvivor_Alive,
	PlayerRemoteSurvivor_Dead,
	PlayerRemoteMonster,
	PlayerRemoteLobby,
	PlayerLocalAlive,
	PlayerLocalDead,
	ContextualCommand
}

public enum ConnectionError
{
	/// <summary>
	/// Ok is the zero value, so a default-initialized ConnectionError equals Ok.
	/// </summary>
	Ok,
	WrongHost,
	WrongConnection,
	WrongChannel,
	NoResources,
	BadMessage,
	Timeout,
	MessageToLong,
	WrongOperation,
	VersionMismatch,
	CRCMismatch,
	DNSFailure,
	UnexpectedError,
	ClientError,
	ServerError,
	Cancelled
}

public enum ConnectionType
{
	Connection,
	ModifyNode
}

public enum ConsumibleItems
{
	Medkit,
	Bait,
	Transmitter,
	Painkillers,
	Incense,
	EnergyBar,
	Flashbang,
	/// <summary>
	/// Count is not an item: its value, 7, equals the number of members declared before it, and
	/// stays so only while new items are added above it.
	/// </summary>
	Count
}

public enum ContextualTypes
{
	Special,
	Goal,
	Consumible,
	Battery,
	Totem,
	FinaleKey,
	CoverMe,
	TapeNear
}

/// <summary>
/// Award identifiers are lowercase words joined by underscores, unlike the capitalized keys in
/// GameStatIds. The two tables are not interchangeable even where const names match: PlayGames is
/// play_games here but Play_Games there.
/// </summary>
public static class GameAwards
{
	public const string ReachLevel5 = "reach_level_5";

	public const string ReachLevel10 = "reach_level_10";

	public const string ReachLevel25 = "reach_level_25";

	public const string WinMatchesMonster = "win_matches_monster";

	public const string WinMatchesSurvivor = "win_matches_survivor";

	public const string PlayGames = "play_games";

	public const string Win1vs1Survivor = "win_1vs1_survivor";

	public const string Win1vs1Monster = "win_1vs1_monster";

	public const string WinMonsterFast = "win_monster_fast";

	public const float WinMonsterFastTime = 240f;

	public const string Finish4vs1 = "finish_4vs1";

	public const string Win4vs1Monster = "win_4vs1_monster";

	public const string Win4vs1SurvivorAlone = "win_4vs1_survivor_alone";

	public const string Find10Clues = "find_clues_10";

	public const string Find25Clues = "find_clues_25";

	public const string Find50Clues = "find_clues_50";

	public const string Find100Clues = "find_clues_100";

	public const string SavePartners = "save_partners";

	public const string WalkDistance = "walk_distance";

	public const string ThrowSticks = "throw_sticks";

	public const string CatchFlashed = "catch_flashed";

	public const string CatchUnaware = "catch_unaware";

	public const string PickItems = "pick_items";

	public const string WinNoBattery = "win_no_battery";

	public const string PlaceTotems = "place_totems";

	public const string Play4vs1Classic = "play_4vs1_classic";

	public const string Win4vs1Girls = "win_4vs1_girls";

	public const string PickBatteryFullCharge = "pick_battery_fullcharge";

	public const float PickBatteryFullCharge_Value = 0.9f;

	public const string CatchSurvivorAction = "catch_survivor_action";

	public const string CatchSurvivorCrazy = "catch_survivor_crazy";

	public const string DisableTotems = "disable_totems";

	public const string SurvivorDie = "survivor_die";

	public const string WinGardenMonster = "win_garden_monster";

	public const string WinGardenSurvivor = "win_garden_survivor";

	public const string WinAbbeyMonster = "win_abbey_monster";

	public const string WinAbbeySurvivor = "win_abbey_survivor";

	public const string WinHospitalMonster = "win_hospital_monster";

	public const string WinHospitalSurvivor = "win_hospital_survivor";

	public const string WinBunkerMonster = "win_bunker_monster";

	public const string WinBunkerSurvivor = "win_bunker_survivor";

	public const string WinIslandMonster = "win_island_monster";

	public const string WinIslandSurvivor = "win_island_survivor";

	public const string WinRuinsMonster = "win_ruins_monster";

	public const string WinRuinsSurvivor = "win_ruins_survivor";

	public const string WinCollegeMonster = "win_college_monster";

	public const string WinCollegeSurvivor = "win_college_survivor";

	/// <summary>
	/// The Manor constants hold castle in their values, matching LevelManor below, whose value is
	/// Castle rather than Manor.
	/// </summary>
	public const string WinManorMonster = "win_castle_monster";

	public const string WinManorSurvivor = "win_castle_survivor";

	public const string PlayMonsterOlkoth = "play_monster_olkoth";

	public const string PlayMonsterRusalka = "play_monster_rusalka";

	public const string PlayMonsterSubject23 = "play_monster_subject23";

	public const string PlayMonsterBanshee = "play_monster_banshee";

	public const string PlaySurvivor = "play_survivor";

	public const string LevelGarden = "Garden";

	public const string LevelAbbey = "Abbey";

	public const string LevelHospital = "Hospital";

	public const string LevelBunker = "Bunker";

	public const string LevelIsland = "Island";

	public const string LevelCollege = "College";

	/// <summary>
	/// LevelRuins holds Ancient, so anything matched against this constant uses that string, not
	/// Ruins.
	/// </summary>
	public const string LevelRuins = "Ancient";

	public const string LevelManor = "Castle";

	/// <summary>
	/// These values differ from the const names: Olkoth maps to Monster and Subject23 to
	/// MonsterClassic, while Rusalka and Banshee keep their names after the Monster prefix.
	/// </summary>
	public const string MonsterOlkoth = "Monster";

	public const string MonsterSubject23 = "MonsterClassic";

	public const string MonsterRusalka = "MonsterRusalka";

	public const string MonsterBanshee = "MonsterBanshee";

	public const string BanishCreatureClue = "banish_creature_tape";

	public const string Win4vs1NoDeaths = "win_4vs1_no_deaths";
}

public enum GameModes
{
	Standard,
	Coop,
	Classic,
	ClassicCoop,
	Ranked
}

/// <summary>
/// Stat keys use capitalized words separated by underscores. Some names pair a single stat with
/// several awards, as FindClues here against the four clue awards in GameAwards.
/// </summary>
public static class GameStatIds
{
	public const string WinMatchesMonster = "Win_Matches_Monster";

	public const string WinMatchesSurvivor = "Win_Matches_Survivor";

	public const string PlayGames = "Play_Games";

	public const string FindClues = "Find_Clues";

	public const string PartnersSaved = "Partners_Saved";

	public const string MonsterOlkoth = "Monster_Olkoth";

	public const string MonsterRusalka = "Monster_Rusalka";

	public const string MonsterSubject23 = "Monster_Subject23";

	public const string MonsterBanshee = "Monster_Banshee";

	public const string SurvivorGames = "Survivor_Games";

	public const string WalkDistance = "Walk_Distance";

	public const string LightsticksThrown = "Lightsticks_Thrown";

	public const string PickItems = "Pick_Items";

	public const string PlaceTotems = "Place_Totems";

	public const string DisableTotems = "Disable_Totems";

	public const string SurvivorDeaths = "Survivor_Deaths";
}

public enum GraphDebugMode
{
	Areas,
	G,
	H,
	F,
	Penalty,
	Connections,
	Tags
}

public enum GraphUpdateThreading
{
	UnityThread,
	SeparateThread,
	SeparateAndUnityInit
}
