/*
 * Registers every network message this behaviour can send or receive: each of 58 command ids is
 * bound to its static InvokeCmd handler, then each of 58 Rpc ids to its InvokeRpc handler, and
 * finally the class name is entered for the network CRC check. Each step first stores a fixed
 * integer in a static k-prefixed field and then passes that same field to
 * NetworkBehaviour.RegisterCommandDelegate or RegisterRpcDelegate, so the field and the registry
 * entry hold the same value. Commands run on the server when a client sends them, and Rpcs run on
 * clients when the server sends them. The two lists mirror each other name for name and in the
 * same order. Because dispatch looks the handler up by id alone, peers only reach the right
 * handler when both register identical ids.
 */
using Pathfinding;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

public partial class WhiteNoiseNetworkLogicBehaviour : NetworkBehaviour
{
    /// <summary>
    /// Static constructor: the runtime runs it once, before the first instance of this class is
    /// created and before any static member is read. Every object that carries this component
    /// therefore has its handlers registered before it can send or receive one of these messages.
    /// It takes no arguments and can't be called directly. A new message needs a field assignment
    /// followed by a registration line, added here in that order.
    /// </summary>
    static WhiteNoiseNetworkLogicBehaviour()
    {
        // Each id is assigned immediately before it is registered, and the assignment must stay
        // first. The next line reads this field. If the two lines were swapped, the registry would
        // be keyed by whatever the field held beforehand, and a message carrying the assigned
        // value would find no handler.
        kCmdCmdTapeFound = -1010895644;
        // RegisterCommandDelegate adds an entry to a registry that NetworkBehaviour keeps for all
        // its subclasses, keyed by the id and recording this type as the owner. Trace: a command
        // arrives whose id equals kCmdCmdTapeFound; the server looks that id up and calls
        // InvokeCmdCmdTapeFound with the target behaviour and a reader over the message payload.
        // Reading the arguments back in the order they were written is left to that static
        // handler.
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdTapeFound, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdTapeFound));
        // The combination button and the combination lock each get their own id, so a button push
        // and the lock opening arrive as separate messages. Registration neither links the two nor
        // fixes which one comes first.
        kCmdCmdCombinationButtonPushed = -650579490;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdCombinationButtonPushed, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdCombinationButtonPushed));
        kCmdCmdCombinationLockOpened = -1927187193;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdCombinationLockOpened, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdCombinationLockOpened));
        // Picking a ritual item and breaking the egg follow the same two-line pattern. The
        // registry is searched by id only, so a value copied from another line would make two
        // entries compete for one key, and one of the handlers could not be reached.
        kCmdCmdRitualItemPicked = -744651502;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdRitualItemPicked, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdRitualItemPicked));
        kCmdCmdEggBroken = 1839051166;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdEggBroken, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdEggBroken));
        // Compass use is registered here, apart from the monster commands further down. The
        // Survivor and Monster prefixes only group the names; every entry goes through the same
        // per-type registration with this class as owner.
        kCmdCmdSurvivorUseCompass = -719521219;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorUseCompass, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorUseCompass));
        // Cancelling is split by role: SurvivorCancelAction and MonsterCancelAction each have
        // their own id and handler. A change to how one side cancels touches only its own pair of
        // lines here.
        kCmdCmdSurvivorCancelAction = -1970351742;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorCancelAction, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorCancelAction));
        kCmdCmdMonsterCancelAction = -1500763474;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterCancelAction, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterCancelAction));
        // Survivor state events (dead, crazy, scare, caught, shout) each map one id to one
        // handler. Nothing at this layer orders them, so any sequencing between them, such as
        // caught before dead, is left to the sender or the handlers.
        kCmdCmdSurvivorDead = 572639894;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorDead, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorDead));
        kCmdCmdSurvivorCrazy = 571432095;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorCrazy, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorCrazy));
        kCmdCmdSurvivorScare = 585761298;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorScare, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorScare));
        kCmdCmdSurvivorCaught = 519403054;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorCaught, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorCaught));
        kCmdCmdSurvivorShout = 585923815;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorShout, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorShout));
        // Dropping a lightstick and dropping a ghost light are two separate commands with separate
        // handlers, not one command that takes the item as an argument. A further droppable item
        // would need its own id and handler here.
        kCmdCmdSurvivorDropLightstick = 1317145915;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorDropLightstick, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorDropLightstick));
        kCmdCmdSurvivorDropGhostLight = 2006040520;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorDropGhostLight, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorDropGhostLight));
        // MonsterFlashed is the first of the monster-prefixed commands. It is a single message
        // with no start step, unlike several monster actions that follow.
        kCmdCmdMonsterFlashed = 1809811569;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterFlashed, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterFlashed));
        // Teleporting uses three ids: a start message, a completion message, and a switch-places
        // variant. Each one is dispatched on its own when it arrives.
        kCmdCmdMonsterStartTeleport = -673483761;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterStartTeleport, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterStartTeleport));
        kCmdCmdMonsterTeleport = 1578773385;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterTeleport, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterTeleport));
        kCmdCmdMonsterTeleportSwitchPlaces = -73847095;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterTeleportSwitchPlaces, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterTeleportSwitchPlaces));
        // Placing a totem and using a power are each split into a start id and a completion id, as
        // teleport is. StopInvisible, Track, ExplodeTotem and Surge that follow are single
        // messages with no start step.
        kCmdCmdMonsterStartPlaceTotem = -1765051682;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterStartPlaceTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterStartPlaceTotem));
        kCmdCmdMonsterPlaceTotem = -2009451560;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterPlaceTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterPlaceTotem));
        kCmdCmdMonsterStartUsePower = 389655714;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterStartUsePower, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterStartUsePower));
        kCmdCmdMonsterUsePower = -1653054436;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterUsePower, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterUsePower));
        kCmdCmdMonsterStopInvisible = 941068333;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterStopInvisible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterStopInvisible));
        // Track and the lines around it only bind ids to handlers. Any arguments these messages
        // carry are decided by the matching Invoke method, not by this registration.
        kCmdCmdMonsterTrack = -543667795;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterTrack, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterTrack));
        kCmdCmdMonsterExplodeTotem = -643224386;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterExplodeTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterExplodeTotem));
        kCmdCmdMonsterSurge = -544485488;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdMonsterSurge, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdMonsterSurge));
        // The ghost-prefixed totem commands also come as a start and completion pair. They are
        // registered separately from the monster totem commands above, so disabling and placing a
        // totem reach different handlers.
        kCmdCmdGhostStartDisableTotem = 1939839368;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdGhostStartDisableTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdGhostStartDisableTotem));
        kCmdCmdGhostDisableTotem = -465587380;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdGhostDisableTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdGhostDisableTotem));
        // Eight Remove commands follow, one for each placed object type: decoy, cairn, spikes,
        // scarecrow, EMP, mandrake, bait and beacon. Removal of each type is routed by its own id,
        // so supporting a new object type means adding another id and handler, not another
        // argument value.
        kCmdCmdRemoveDecoy = -1600899156;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveDecoy, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdRemoveDecoy));
        kCmdCmdRemoveCairn = -1601935993;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveCairn, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdRemoveCairn));
        kCmdCmdRemoveSpikes = -1943463187;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveSpikes, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdRemoveSpikes));
        kCmdCmdRemoveScarecrow = -1044406053;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveScarecrow, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdRemoveScarecrow));
        kCmdCmdRemoveEMP = -1346915576;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveEMP, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdRemoveEMP));
        // RemoveMandrake sits among the removals. The mandrake also has trigger and explode ids
        // further down, three ids in all for that object.
        kCmdCmdRemoveMandrake = -1514875181;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveMandrake, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdRemoveMandrake));
        kCmdCmdRemoveBait = 1195220842;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveBait, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdRemoveBait));
        kCmdCmdRemoveBeacon = 1854404100;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdRemoveBeacon, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdRemoveBeacon));
        // Trigger commands cover four of the placed object types: EMP, mandrake, spikes and
        // scarecrow. The mandrake alone has an extra ExplodeMandrake step. Decoy, cairn, bait and
        // beacon have only a Remove id in this constructor.
        kCmdCmdTriggerEMP = 1460685580;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdTriggerEMP, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdTriggerEMP));
        kCmdCmdTriggerMandrake = 1020174671;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdTriggerMandrake, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdTriggerMandrake));
        // ExplodeMandrake has an id separate from TriggerMandrake, so triggering and exploding are
        // two distinct messages. Any required order between them isn't enforced here.
        kCmdCmdExplodeMandrake = 462818168;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdExplodeMandrake, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdExplodeMandrake));
        kCmdCmdTriggerSpikes = -890547095;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdTriggerSpikes, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdTriggerSpikes));
        kCmdCmdTriggerScarecrow = 232728031;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdTriggerScarecrow, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdTriggerScarecrow));
        // From here most survivor actions come as start and finish pairs: charging a battery,
        // reading a book, performing a ritual, picking a consumible, opening the finale key, and
        // using a consumible. Separate ids let a receiver react both when an action begins and
        // when it completes.
        kCmdCmdSurvivorStartChargeBattery = 1349753385;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartChargeBattery, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorStartChargeBattery));
        kCmdCmdSurvivorChargedBattery = 437728111;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorChargedBattery, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorChargedBattery));
        kCmdCmdSurvivorStartReadingBook = 1738939653;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartReadingBook, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorStartReadingBook));
        kCmdCmdSurvivorReadBook = -18959663;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorReadBook, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorReadBook));
        // StartPerformingRitual and SurvivorFinishedRitual are the ritual's start and finish pair,
        // separate from RitualItemPicked near the top, which is its own single message.
        kCmdCmdSurvivorStartPerformingRitual = -1393745420;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartPerformingRitual, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorStartPerformingRitual));
        kCmdCmdSurvivorFinishedRitual = 1521410023;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorFinishedRitual, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorFinishedRitual));
        kCmdCmdSurvivorStartPickingConsumible = 2005463500;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartPickingConsumible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorStartPickingConsumible));
        kCmdCmdSurvivorPickedConsumible = -9152211;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorPickedConsumible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorPickedConsumible));
        // DropConsumible is a single message with no start step, unlike the pick and use actions
        // on either side of it.
        kCmdCmdSurvivorDropConsumible = 1341105500;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorDropConsumible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorDropConsumible));
        // The finale key has a start id and an opened id. The separate BeginFinale id below is a
        // third, independent message.
        kCmdCmdSurvivorStartOpeningFinaleKey = -1485925304;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartOpeningFinaleKey, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorStartOpeningFinaleKey));
        kCmdCmdSurvivorOpenedFinaleKey = -313154987;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorOpenedFinaleKey, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorOpenedFinaleKey));
        kCmdCmdSurvivorStartUsingConsumible = 254620271;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorStartUsingConsumible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorStartUsingConsumible));
        kCmdCmdSurvivorUsedConsumible = -159106902;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorUsedConsumible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorUsedConsumible));
        // EnteredPheromones is a single survivor message with no completion counterpart.
        kCmdCmdSurvivorEnteredPheromones = -1979941259;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorEnteredPheromones, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorEnteredPheromones));
        // BeginFinale is one command with no start or finish split.
        kCmdCmdBeginFinale = -1889745892;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdBeginFinale, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdBeginFinale));
        // SurvivorCairnTeleport is the last command. RemoveCairn above has a different id, so
        // teleporting by cairn and removing a cairn go to different handlers.
        kCmdCmdSurvivorCairnTeleport = 660141472;
        NetworkBehaviour.RegisterCommandDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kCmdCmdSurvivorCairnTeleport, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeCmdCmdSurvivorCairnTeleport));
        // The Rpc registrations start here. They mirror the 58 commands above name for name and in
        // the same order. Each Rpc's id differs from the id of the command with the same suffix,
        // so the two entries don't share a key. An event that must reach both server and clients
        // needs a line in each list; an Rpc id that is sent but not registered here finds no
        // handler on the receiving client.
        kRpcRpcTapeFound = 1691140558;
        // RegisterRpcDelegate also takes a NetworkBehaviour.CmdDelegate. Both registries use the
        // same delegate shape, a target behaviour plus a reader, so each InvokeRpc handler has the
        // same signature as its InvokeCmd counterpart.
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcTapeFound, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcTapeFound));
        kRpcRpcCombinationButtonPushed = 448847176;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcCombinationButtonPushed, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcCombinationButtonPushed));
        // As with the commands, the button push and the lock opening are separate Rpcs. Clients
        // may receive one without the other, depending on what the server sends.
        kRpcRpcCombinationLockOpened = 1872835313;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcCombinationLockOpened, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcCombinationLockOpened));
        kRpcRpcRitualItemPicked = -1115341592;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcRitualItemPicked, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcRitualItemPicked));
        kRpcRpcEggBroken = 246120072;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcEggBroken, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcEggBroken));
        kRpcRpcSurvivorUseCompass = -470412141;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorUseCompass, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorUseCompass));
        // The two cancel Rpcs keep the role split used by the commands. A client routes a survivor
        // cancel and a monster cancel to different handlers.
        kRpcRpcSurvivorCancelAction = 1200270936;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorCancelAction, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorCancelAction));
        kRpcRpcMonsterCancelAction = 1926650648;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterCancelAction, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterCancelAction));
        // The survivor state Rpcs (dead, crazy, scare, caught, shout) are registered in the same
        // order as their commands. The order here only affects registration, not the order in
        // which clients receive the messages.
        kRpcRpcSurvivorDead = 656072044;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorDead, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorDead));
        kRpcRpcSurvivorCrazy = -1137138551;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorCrazy, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorCrazy));
        kRpcRpcSurvivorScare = -1122809348;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorScare, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorScare));
        kRpcRpcSurvivorCaught = -906679420;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorCaught, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorCaught));
        kRpcRpcSurvivorShout = -1122646831;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorShout, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorShout));
        // The drop Rpcs pair one to one with the two drop commands. Each id is looked up on its
        // own when it reaches a client.
        kRpcRpcSurvivorDropLightstick = -1141240687;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorDropLightstick, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorDropLightstick));
        kRpcRpcSurvivorDropGhostLight = -452346082;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorDropGhostLight, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorDropGhostLight));
        kRpcRpcMonsterFlashed = 383729095;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterFlashed, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterFlashed));
        // The teleport Rpcs repeat the three-id split: start, completion, and switch places. A
        // client handles each one as it arrives.
        kRpcRpcMonsterStartTeleport = -1797828379;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterStartTeleport, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterStartTeleport));
        kRpcRpcMonsterTeleport = 319889651;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterTeleport, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterTeleport));
        kRpcRpcMonsterTeleportSwitchPlaces = 386487603;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterTeleportSwitchPlaces, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterTeleportSwitchPlaces));
        // The totem and power Rpcs follow the start and completion split of their commands.
        // StopInvisible, Track, ExplodeTotem and Surge again have only one id each.
        kRpcRpcMonsterStartPlaceTotem = 71529012;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterStartPlaceTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterStartPlaceTotem));
        kRpcRpcMonsterPlaceTotem = -615942462;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterPlaceTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterPlaceTotem));
        kRpcRpcMonsterStartUsePower = -734688904;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterStartUsePower, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterStartUsePower));
        kRpcRpcMonsterUsePower = 1383029126;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterUsePower, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterUsePower));
        kRpcRpcMonsterStopInvisible = -183276285;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterStopInvisible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterStopInvisible));
        kRpcRpcMonsterTrack = -460235645;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterTrack, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterTrack));
        kRpcRpcMonsterExplodeTotem = -1510777560;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterExplodeTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterExplodeTotem));
        kRpcRpcMonsterSurge = -461053338;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcMonsterSurge, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcMonsterSurge));
        // The ghost totem Rpcs are the client-side counterparts of the ghost commands, with their
        // own ids and handlers.
        kRpcRpcGhostStartDisableTotem = -518547234;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcGhostStartDisableTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcGhostStartDisableTotem));
        kRpcRpcGhostDisableTotem = 927921718;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcGhostDisableTotem, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcGhostDisableTotem));
        // The eight Remove Rpcs cover the same object types, in the same order, as the Remove
        // commands. Changing the set of removable objects means editing both blocks.
        kRpcRpcRemoveDecoy = 895644182;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcRemoveDecoy, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcRemoveDecoy));
        kRpcRpcRemoveCairn = 894607345;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcRemoveCairn, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcRemoveCairn));
        kRpcRpcRemoveSpikes = -1860031037;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcRemoveSpikes, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcRemoveSpikes));
        kRpcRpcRemoveScarecrow = 1991677509;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcRemoveScarecrow, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcRemoveScarecrow));
        kRpcRpcRemoveEMP = 1355120626;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcRemoveEMP, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcRemoveEMP));
        kRpcRpcRemoveMandrake = 1354009641;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcRemoveMandrake, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcRemoveMandrake));
        kRpcRpcRemoveBait = -941002816;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcRemoveBait, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcRemoveBait));
        kRpcRpcRemoveBeacon = 1937836250;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcRemoveBeacon, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcRemoveBeacon));
        // The trigger Rpcs cover the same four object types as the trigger commands, and the
        // mandrake again has a separate explode Rpc.
        kRpcRpcTriggerEMP = -675538078;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcTriggerEMP, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcTriggerEMP));
        kRpcRpcTriggerMandrake = -238709063;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcTriggerMandrake, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcTriggerMandrake));
        kRpcRpcExplodeMandrake = -796065566;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcExplodeMandrake, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcExplodeMandrake));
        kRpcRpcTriggerSpikes = 1695849555;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcTriggerSpikes, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcTriggerSpikes));
        kRpcRpcTriggerScarecrow = -137962059;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcTriggerScarecrow, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcTriggerScarecrow));
        // The start and finish Rpcs for battery, book, ritual, consumible and finale key match the
        // command pairs one for one. DropConsumible is again a single entry.
        kRpcRpcSurvivorStartChargeBattery = 948960895;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorStartChargeBattery, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorStartChargeBattery));
        kRpcRpcSurvivorChargedBattery = -2020658491;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorChargedBattery, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorChargedBattery));
        kRpcRpcSurvivorStartReadingBook = 1461427931;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorStartReadingBook, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorStartReadingBook));
        kRpcRpcSurvivorReadBook = -389649753;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorReadBook, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorReadBook));
        kRpcRpcSurvivorStartPerformingRitual = -1393732130;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorStartPerformingRitual, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorStartPerformingRitual));
        kRpcRpcSurvivorFinishedRitual = -936976579;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorFinishedRitual, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorFinishedRitual));
        kRpcRpcSurvivorStartPickingConsumible = 2005875490;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorStartPickingConsumible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorStartPickingConsumible));
        kRpcRpcSurvivorPickedConsumible = -286663933;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorPickedConsumible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorPickedConsumible));
        kRpcRpcSurvivorDropConsumible = -1117281102;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorDropConsumible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorDropConsumible));
        kRpcRpcSurvivorStartOpeningFinaleKey = -1485912014;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorStartOpeningFinaleKey, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorStartOpeningFinaleKey));
        kRpcRpcSurvivorOpenedFinaleKey = 786271679;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorOpenedFinaleKey, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorOpenedFinaleKey));
        kRpcRpcSurvivorStartUsingConsumible = 1640094021;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorStartUsingConsumible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorStartUsingConsumible));
        kRpcRpcSurvivorUsedConsumible = 1677473792;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorUsedConsumible, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorUsedConsumible));
        // EnteredPheromones on the client side is also a single message.
        kRpcRpcSurvivorEnteredPheromones = -1992870049;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorEnteredPheromones, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorEnteredPheromones));
        // BeginFinale has one Rpc, matching its single command.
        kRpcRpcBeginFinale = 606797446;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcBeginFinale, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcBeginFinale));
        // SurvivorCairnTeleport is the last Rpc registered. Its handler is the one a client runs
        // for that id.
        kRpcRpcSurvivorCairnTeleport = 165196682;
        NetworkBehaviour.RegisterRpcDelegate(typeof(WhiteNoiseNetworkLogicBehaviour), WhiteNoiseNetworkLogicBehaviour.kRpcRpcSurvivorCairnTeleport, new NetworkBehaviour.CmdDelegate(WhiteNoiseNetworkLogicBehaviour.InvokeRpcRpcSurvivorCairnTeleport));
        // Once all handlers are registered, the class name is entered into NetworkCRC together
        // with the integer 0, for the check that compares the behaviours registered on client and
        // server. The string and the integer have to match what the other peer registers for this
        // behaviour, or that check reports a difference.
        NetworkCRC.RegisterBehaviour("WhiteNoiseNetworkLogicBehaviour", 0);
    }
}
