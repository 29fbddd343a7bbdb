/*
 * Drives the screen that takes the local player from the menu into an online lobby: it finds,
 * joins or creates a platform session, then builds a network manager from a prefab and either
 * connects to the host or starts hosting over that session. Start picks one coroutine from a
 * pending invite, a party game join, a party invite or the mode stored earlier by SetMode or
 * SetJoinGame, so those setters must run before Start. The paths end by pushing a lobby or team
 * panel, or by showing an error and then popping or switching panels. Coroutines hand results to
 * each other through Future objects: Value holds the session or manager, Value2 an error enum and
 * Value3 a numeric code. The shared cancel flag, set by Cancel, is polled while searching and
 * connecting. Once connected, static handlers attached to the manager start stages, react to
 * session loss and tear the connection down.
 */
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.Game.Awards;
using Lorrevia.Game.Network;
using Lorrevia.Game.Stats;
using Lorrevia.Game.Steam.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

public class QuickJoinScript : MonoBehaviour
{
  public static bool Network_AllowDirect = true;
  public static bool Network_AllowPunchthrough = true;
  public static bool Network_AllowRelay = true;
  public static readonly string FacilitatorIP = "facilitator.example";
  private const float MatchWait = 8f;
  private const float FacilitatorWait = 8f;
  /// <summary>
  /// Name suffix used in Start to find the child object that acts as the cancel button, which each
  /// start path shows or hides.
  /// </summary>
  public string CancelTag = "Back";
  /// <summary>
  /// Defaults to QuickJoin, the first enum member, so Start runs a quick join when neither SetMode
  /// nor SetJoinGame was called.
  /// </summary>
  private QuickJoinScript.Mode mode;
  private GameModes gameMode;
  private AIDifficulties difficulty = AIDifficulties.Normal;
  /// <summary>
  /// Null means no team preference. QuickJoin then skips team filtering and does not select a team
  /// after joining, and CompareSessions ranks against the Survivors rank.
  /// </summary>
  private Teams? desiredTeam;
  /// <summary>
  /// Only read when mode is JoinGame. SetJoinGame sets both together.
  /// </summary>
  private IAvailableSession joinSession;
  private UILabel label;
  /// <summary>
  /// Name suffix used in Start to find the UILabel that shows progress text for every path.
  /// </summary>
  public string TextSuffix = "Text";
  /// <summary>
  /// Set once by Cancel and read by the QuickJoin search loop and by both waiting loops in
  /// JoinServer. The create paths do not poll it after the fact.
  /// </summary>
  private Future<bool> cancel = new Future<bool>(false);

  /// <summary>
  /// Stores the settings that Start reads. It has an effect only when it is called before Start
  /// runs and no invite or party request is pending.
  /// </summary>
  public void SetMode(QuickJoinScript.Mode mode, Teams? desiredTeam = null, GameModes gameMode = GameModes.Standard, AIDifficulties difficulty = AIDifficulties.Normal)
  {
    this.mode = mode;
    this.desiredTeam = desiredTeam;
    this.gameMode = gameMode;
    this.difficulty = difficulty;
  }

  private void Awake()
  {
  }

  /// <summary>
  /// Switches to the JoinGame mode for a session the caller already found. Start passes the session
  /// unchanged to the JoinGame coroutine.
  /// </summary>
  public void SetJoinGame(IAvailableSession session)
  {
    this.mode = QuickJoinScript.Mode.JoinGame;
    this.joinSession = session;
  }

  /// <summary>
  /// Resolves the label and cancel button first, because every coroutine started here writes to
  /// this.label. Pending requests from GameInit take priority in a fixed order: an accepted game
  /// invite, then a party game join, then a party invite, and only then the stored mode. Each
  /// pending request is cleared right after its coroutine starts, so a later screen does not handle
  /// it again.
  /// </summary>
  private void Start()
  {
    this.label = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(this.gameObject, this.TextSuffix, false);
    GameObject childWithSuffix = SceneUtils.GetChildWithSuffix(this.gameObject, this.CancelTag);
    if (GameInit.Instance.InviteAccepted != null)
    {
      Debug.Log("QuickJoinScript mode: InviteAccepted");
      if ((UnityEngine.Object) childWithSuffix != (UnityEngine.Object) null)
        childWithSuffix.SetActive(true);
      this.StartCoroutine(this.JoinInvited(GameInit.Instance.InviteAccepted.Gamer, GameInit.Instance.InviteAccepted.Parameters));
      GameInit.Instance.ClearInviteAccepted();
    }
    else if (GameInit.Instance.PartyJoinGameArgs != null)
    {
      Debug.Log("QuickJoinScript mode: PartyJoinGame");
      if ((UnityEngine.Object) childWithSuffix != (UnityEngine.Object) null)
        childWithSuffix.SetActive(true);
      this.StartCoroutine(this.JoinPartyGame(MilkParty.Instance.Party, GameInit.Instance.PartyJoinGameArgs.Parameters));
      GameInit.Instance.ClearPartyJoinGameArgs();
    }
    else if (GameInit.Instance.InvitePartyAccepted != null)
    {
      Debug.Log("QuickJoinScript mode: PartyJoin");
      // A party invite only joins the party and returns to the main menu, so no cancel button is
      // offered.
      if ((UnityEngine.Object) childWithSuffix != (UnityEngine.Object) null)
        childWithSuffix.SetActive(false);
      this.StartCoroutine(this.JoinParty(GameInit.Instance.InvitePartyAccepted.Gamer, GameInit.Instance.InvitePartyAccepted.Parameters));
      GameInit.Instance.ClearInvitePartyAccepted();
    }
    else
    {
      // The default label matches QuickJoin and any unlisted value. Its position before the Ranked
      // case does not change how C# matches cases.
      switch (this.mode)
      {
        case QuickJoinScript.Mode.CreatePrivateGame:
          Debug.Log("QuickJoinScript mode: CreatePrivateGame");
          if ((UnityEngine.Object) childWithSuffix != (UnityEngine.Object) null)
            childWithSuffix.SetActive(false);
          this.StartCoroutine(this.CreateGame(false, this.gameMode, this.difficulty, false));
          break;
        case QuickJoinScript.Mode.CreatePublicGame:
          Debug.Log("QuickJoinScript mode: CreatePublicGame");
          if ((UnityEngine.Object) childWithSuffix != (UnityEngine.Object) null)
            childWithSuffix.SetActive(false);
          this.StartCoroutine(this.CreateGame(true, this.gameMode, this.difficulty, false));
          break;
        case QuickJoinScript.Mode.JoinGame:
          Debug.Log("QuickJoinScript mode: JoinGame");
          if ((UnityEngine.Object) childWithSuffix != (UnityEngine.Object) null)
            childWithSuffix.SetActive(true);
          this.StartCoroutine(this.JoinGame(this.joinSession));
          break;
        default:
          Debug.Log("QuickJoinScript mode: QuickJoin");
          if ((UnityEngine.Object) childWithSuffix != (UnityEngine.Object) null)
            childWithSuffix.SetActive(true);
          this.StartCoroutine(this.QuickJoin(this.desiredTeam, GameModes.Standard));
          break;
        case QuickJoinScript.Mode.Ranked:
          Debug.Log("QuickJoinScript mode: Ranked");
          if ((UnityEngine.Object) childWithSuffix != (UnityEngine.Object) null)
            childWithSuffix.SetActive(true);
          this.StartCoroutine(this.QuickJoin(this.desiredTeam, GameModes.Ranked));
          break;
      }
    }
  }

  /// <summary>
  /// Sets the shared flag rather than stopping coroutines directly. Each loop that reads the flag
  /// unwinds itself and cleans up, and JoinServer reports the result as ConnectionError.Cancelled.
  /// </summary>
  public void Cancel()
  {
    UnityEngine.Debug.Log("Cancelled");
    this.cancel.Value = true;
  }

  /// <summary>
  /// Sort comparer for quick join candidates. Int32.CompareTo gives -1, 0 or 1 here, so the
  /// weighted sum is strictly ordered: the player count (weight 10) outweighs ping plus rank (at
  /// most 3), and ping (weight 2) outweighs rank (1). The effective order is more players first,
  /// then a better ping class, then the rank closest to the player's rank. Example: s1 has 3
  /// players with 60 ms and s2 has 2 players with 20 ms. countCompare gives -10 and pingCompare
  /// gives 0, so s1 sorts first whatever their ranks are.
  /// </summary>
  private int CompareSessions(IAvailableSession s1, IAvailableSession s2)
  {
    // Property 5 is read as two 16-bit halves: the Survivors rank in the low half and the other
    // team's rank in the high half. For example, 0x00030005 gives a high half of 3 and a low half
    // of 5. A missing property counts as 0.
    int ranks1 = s1.SessionProperties[5].GetValueOrDefault();
    int ranks2 = s2.SessionProperties[5].GetValueOrDefault();
    int highRank1 = ranks1 >> 16;
    int highRank2 = ranks2 >> 16;
    int lowRank1 = ranks1 & (int) ushort.MaxValue;
    int lowRank2 = ranks2 & (int) ushort.MaxValue;
    Teams team = this.desiredTeam.GetValueOrDefault(Teams.Survivors);
    int rank = PlayerProgressManager.Instance.GetRank(team);
    int sessionRank1 = team == Teams.Survivors ? lowRank1 : highRank1;
    int sessionRank2 = team == Teams.Survivors ? lowRank2 : highRank2;
    int rankDistance1 = Math.Abs(sessionRank1 - rank);
    int rankDistance2 = Math.Abs(sessionRank2 - rank);
    int rankCompare = rankDistance1.CompareTo(rankDistance2);
    int currentGamerCount1 = s1.CurrentGamerCount;
    int currentGamerCount2 = s2.CurrentGamerCount;
    int countCompare = currentGamerCount2.CompareTo(currentGamerCount1);
    // Round trip values are in seconds. When no measurement exists, 0.5 s is assumed, which is 500
    // ms and falls into the worst class.
    float roundtrip1 = s1.IsAverageRoundtripTimeAvailable ? s1.AverageRoundtripTime : 0.5f;
    float roundtrip2 = s2.IsAverageRoundtripTimeAvailable ? s2.AverageRoundtripTime : 0.5f;
    // Buckets the round trip in milliseconds: under 75 ms is class 0, under 175 ms is class 1,
    // anything else is class 2. Sessions within one bucket tie on ping, so the rank distance can
    // decide between them.
    int pingClass1 = roundtrip1 * 1000f < 75f ? 0 : (roundtrip1 * 1000f < 175f ? 1 : 2);
    int pingClass2 = roundtrip2 * 1000f < 75f ? 0 : (roundtrip2 * 1000f < 175f ? 1 : 2);
    int pingCompare = pingClass1.CompareTo(pingClass2);

    return rankCompare + countCompare * 10 + pingCompare * 2;
  }

  /// <summary>
  /// Searches ever wider ranges and tries each usable session in sorted order until JoinServer
  /// returns a manager. If none works and the user has not cancelled, it creates and hosts its own
  /// session with the same find properties. Any resulting manager then gets voice and the countdown
  /// panel, and a team is selected. Otherwise the panel is popped.
  /// </summary>
  private IEnumerator QuickJoin(Teams? desiredTeam, GameModes gameMode = GameModes.Standard)
  {
    Future<MilkNetworkManager, ConnectionError> networkManager = new Future<MilkNetworkManager, ConnectionError>();
    this.label.text = Localization.Get("FindGames");
    bool asParty = MilkParty.HasParty;
    List<ISignedInGamer> gamers = new List<ISignedInGamer>();
    ISignedInGamer localGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
    // A missing gamer or one without online permission ends the flow before any network call.
    if (localGamer == null || !localGamer.AllowOnlineSessions)
    {
      Debug.LogError("Not allowed to join online sessions");
      PanelManager.Instance.Pop(true);
      yield break;
    }
    gamers.Add(localGamer);
    // These conditions match the properties that the create branch below and CreateGame write, so
    // sessions created by either path can be found here. Property 6 restricts results to the
    // requested game mode.
    SessionFindProperties findProperties = new SessionFindProperties();
    findProperties[0] = new FindCondition(89, FindCondition.Conditions.Equals);
    findProperties[3] = new FindCondition(0, FindCondition.Conditions.Equals);
    findProperties[4] = new FindCondition(0, FindCondition.Conditions.Equals);
    findProperties[6] = new FindCondition((int) gameMode, FindCondition.Conditions.Equals);
    List<IAvailableSession> sessions = new List<IAvailableSession>();
    // Without search range support the loop runs once, for Close only.
    SearchRange maxRange = NetworkInterface.Instance.SupportsSearchRanges ? SearchRange.Worldwide : SearchRange.Close;
    // Keyed by UniqueId, so a session found again in a wider range is not tried a second time.
    Dictionary<string, bool> triedSessions = new Dictionary<string, bool>();
    for (SearchRange range = SearchRange.Close; range <= maxRange; range++)
    {
      Future<IAvailableSessionCollection> found = new Future<IAvailableSessionCollection>();
      if (!asParty)
        yield return NetworkInterface.Instance.Find(SessionType.Online, range, gamers, findProperties, found, true);
      else
        yield return NetworkInterface.Instance.FindAsParty(SessionType.Online, range, MilkParty.Instance.Party, findProperties, found, true);
      // A failed search for this range moves on to the next wider range rather than ending the
      // search.
      if (found.Value == null)
        continue;
      IAvailableSessionCollection collection = found.Value;
      int sessionCount = collection != null ? collection.Count : 0;
      sessions.Clear();
      sessions.AddRange(collection.Sessions);
      sessions.Sort(this.CompareSessions);
      Future<ISession, SessionJoinError, long> joined = new Future<ISession, SessionJoinError, long>();
      for (int i = 0; i < sessions.Count; i++)
      {
        if (this.cancel.Value)
        {
          PanelManager.Instance.Pop(true);
          yield break;
        }
        // The counter uses the position in the sorted list, so sessions skipped below still
        // advance the x/N display.
        this.label.text = Localization.Get("JoiningLobby") + " " + (i + 1) + "/" + sessionCount;
        if (triedSessions.ContainsKey(sessions[i].UniqueId))
          continue;
        triedSessions[sessions[i].UniqueId] = true;
        // Sessions already in progress are skipped.
        if (sessions[i].SessionState == Lorrevia.Game.Network.SessionState.InProgress)
          continue;
        // Session property 1 must be nonzero to join as Survivors and property 2 must be nonzero
        // to join as Monster. The create paths set property 1 to 4 and set property 2 to 1, or to
        // 0 for coop modes in CreateGame.
        if (desiredTeam.HasValue)
        {
          switch (desiredTeam.Value)
          {
            case Teams.Survivors:
              if (sessions[i].SessionProperties[1].GetValueOrDefault() == 0)
                continue;
              break;
            case Teams.Monster:
              if (sessions[i].SessionProperties[2].GetValueOrDefault() == 0)
                continue;
              break;
          }
        }
        if (!asParty)
          yield return NetworkInterface.Instance.Join(gamers, sessions[i], joined);
        else
          yield return NetworkInterface.Instance.JoinAsParty(MilkParty.Instance.Party, sessions[i], joined);
        Debug.Log("Joined: " + joined.Value);
        // A joined session whose server connection fails is left again before the next candidate
        // is tried, so the player is never a member of two sessions at once.
        if (joined.Value != null)
        {
          this.label.text = Localization.Get("JoiningGame") + " " + (i + 1) + "/" + sessionCount;
          yield return this.JoinServer(joined.Value, networkManager);
          if ((UnityEngine.Object) networkManager.Value != (UnityEngine.Object) null)
            break;
          joined.Value.Leave();
        }
        // Yields one frame between attempts.
        yield return null;
      }
      if ((UnityEngine.Object) networkManager.Value != (UnityEngine.Object) null)
        break;
    }
    // The fallback host is skipped when the user cancelled. The null manager then leads to the Pop
    // below.
    if ((UnityEngine.Object) networkManager.Value == (UnityEngine.Object) null && !this.cancel.Value)
    {
      this.label.text = Localization.Get("CreatingLobby");
      Debug.Log("Creating session");
      ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
      properties[0] = 89;
      properties[3] = 0;
      properties[4] = 0;
      properties[6] = (int) gameMode;
      properties[2] = 1;
      properties[1] = 4;
      properties[3] = 0;
      properties[4] = 0;
      // Stores the player's rank for the preferred team as the whole property 5 value, which
      // CompareSessions on other clients then splits into halves.
      Teams team = desiredTeam.GetValueOrDefault(Teams.Survivors);
      int rank = PlayerProgressManager.Instance.GetRank(team);
      properties[5] = rank;
      Future<ISession, SessionJoinError, long> created = new Future<ISession, SessionJoinError, long>();
      // Ranked lobbies are created invisible, so other players' searches presumably do not list
      // them. Public ones can be found by the find conditions above.
      SessionVisibility visibility = SessionVisibility.Public;
      if (gameMode == GameModes.Ranked)
        visibility = SessionVisibility.Invisible;
      if (!asParty)
        yield return NetworkInterface.Instance.Create(SessionType.Online, visibility, gamers, GameGlobals.MaxPlayerCount(gameMode), properties, false, created);
      else
        yield return NetworkInterface.Instance.CreateAsParty(SessionType.Online, visibility, MilkParty.Instance.Party, GameGlobals.MaxPlayerCount(gameMode), properties, false, created);
      Debug.Log("Result: " + created.Value);
      if (created.Value != null)
      {
        // A second, invisible session is created and passed to SetupServer alongside the lobby
        // session. Its result is used even if its creation failed.
        Future<ISession, SessionJoinError, long> invisibleSession = new Future<ISession, SessionJoinError, long>();
        yield return this.CreateInvisibleSession(gamers, invisibleSession);
        this.label.text = Localization.Get("CreatingGame");
        string serverName = localGamer.Gamertag;
        // An empty gamertag is replaced by a random number from 0 to 99999 so the server always
        // has a name.
        if (string.IsNullOrEmpty(serverName))
          serverName = GameMath.Random.Next(100000).ToString();
        yield return this.SetupServer(serverName, created.Value, invisibleSession.Value, gameMode, this.difficulty, false, networkManager);
        this.label.text = "Game created";
      }
      else
      {
        Debug.LogError("Could not create session!");
      }
    }
    // Waits one frame before reading the manager, so objects spawned during connection get a frame
    // to initialise.
    yield return null;
    if ((UnityEngine.Object) networkManager.Value != (UnityEngine.Object) null)
    {
      networkManager.Value.InitVoice();
      PanelManager.Instance.CreatePanel("UI/Menu/LobbyCountdown");
      // Only the ranked host picks the level, at random. Clients receive it later in the
      // StartGameMessage handled by nm_OnServerStartGame.
      if (gameMode == GameModes.Ranked && networkManager.Value.IsHost)
        MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().SetLevel(LevelDefinitionManager.RandomLevel);
      if (desiredTeam.HasValue)
      {
        MilkNetworkPlayerBehaviour localPlayer = MilkNetworkManager.singleton.LocalPlayer;
        if ((UnityEngine.Object) localPlayer != (UnityEngine.Object) null)
        {
          // Team selection completes asynchronously, and OnTeamSelected decides the next panel.
          localPlayer.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().SelectTeam(desiredTeam.Value, new Action<Teams, bool>(this.OnTeamSelected));
        }
        else
        {
          Debug.LogError("Local player not found!");
          PanelManager.Instance.Push("UI/Menu/MatchLobby", true);
        }
      }
      else
      {
        MilkNetworkPlayerBehaviour localPlayer = MilkNetworkManager.singleton.LocalPlayer;
        // Ranked games without a preferred team are auto-assigned a team. Other games go straight
        // to the match lobby.
        if (gameMode == GameModes.Ranked && (UnityEngine.Object) localPlayer != (UnityEngine.Object) null)
          localPlayer.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().AutoSelectTeam(new Action<Teams, bool>(this.OnTeamSelected));
        else
          PanelManager.Instance.Push("UI/Menu/MatchLobby", true);
      }
    }
    else
    {
      PanelManager.Instance.Pop(true);
    }
  }

  /// <summary>
  /// Callback from SelectTeam and AutoSelectTeam. An accepted team opens a gallery list for that
  /// team, and a refused one opens the manual team selection panel.
  /// </summary>
  private void OnTeamSelected(Teams team, bool valid)
  {
    if (valid)
      PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList((IGalleryHandler) new LobbyGalleryHandler(team)), true, false);
    else
      PanelManager.Instance.Push("UI/Menu/LobbySelectTeam", true);
  }

  /// <summary>
  /// Creates a lobby session with the given visibility and hosts it through SetupServer. Errors
  /// from the session creation or from the server setup each show a message box that ends the fade
  /// and pops this panel. A dedicated host reserves one extra slot beyond
  /// GameGlobals.MaxPlayerCount and advertises 0 as its level.
  /// </summary>
  private IEnumerator CreateGame(bool isPublic, GameModes mode, AIDifficulties difficulty, bool isDedicated = false)
  {
    Future<MilkNetworkManager, ConnectionError> networkManager = new Future<MilkNetworkManager, ConnectionError>();
    List<ISignedInGamer> gamers = new List<ISignedInGamer>();
    ISignedInGamer localGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
    gamers.Add(localGamer);
    ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
    properties[0] = 89;
    properties[3] = 0;
    properties[4] = 0;
    // Property 2 is 0 for coop modes, so a quick join that asks for the Monster team never matches
    // a coop lobby.
    if (!GameModesHelper.IsCoop(mode))
      properties[2] = 1;
    else
      properties[2] = 0;
    properties[1] = 4;
    // Unlike QuickJoin, this writes the player level into property 5 rather than the team rank.
    properties[5] = isDedicated ? 0 : PlayerProgressManager.Instance.PlayerLevel;
    properties[6] = (int) mode;
    this.label.text = Localization.Get("CreatingLobby");
    Debug.Log("Creating session");
    Future<ISession, SessionJoinError, long> created = new Future<ISession, SessionJoinError, long>();
    SessionVisibility visibility = isPublic ? SessionVisibility.Public : SessionVisibility.Private;
    bool asParty = MilkParty.HasParty;
    if (!asParty)
      yield return NetworkInterface.Instance.Create(SessionType.Online, visibility, gamers, GameGlobals.MaxPlayerCount(mode) + (isDedicated ? 1 : 0), properties, false, created);
    else
      yield return NetworkInterface.Instance.CreateAsParty(SessionType.Online, visibility, MilkParty.Instance.Party, GameGlobals.MaxPlayerCount(mode) + (isDedicated ? 1 : 0), properties, false, created);
    Debug.Log("Result: " + created.Value);
    if (created.Value != null)
    {
      Future<ISession, SessionJoinError, long> invisibleSession = new Future<ISession, SessionJoinError, long>();
      yield return this.CreateInvisibleSession(gamers, invisibleSession);
      this.label.text = Localization.Get("CreatingGame");
      string serverName = localGamer.Gamertag;
      if (string.IsNullOrEmpty(serverName))
        serverName = GameMath.Random.Next(100000).ToString();
      yield return this.SetupServer(serverName, created.Value, invisibleSession.Value, mode, difficulty, isDedicated, networkManager);
      this.label.text = "Game created";
    }
    else
    {
      Debug.LogError("Could not create lobby!");
      // The message shows the localized SessionJoinError text and the numeric code from Value3.
      string error = this.GetJoinError(created.Value2);
      PanelManager.Instance.ShowMessageBox(Localization.Get("CreateErrorTitle").ToUpper(), string.Format(Localization.Get("CreateErrorText"), error, created.Value3), new Action<bool>((bool b) =>
      {
        PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
        PanelManager.Instance.Pop(true);
      }), true);
      yield break;
    }
    // SetupServer leaves Value null when InitializeTransport throws or persistent data is missing.
    // Value2 then holds the reason shown below.
    if ((UnityEngine.Object) networkManager.Value != (UnityEngine.Object) null)
    {
      networkManager.Value.InitVoice();
      PanelManager.Instance.CreatePanel("UI/Menu/LobbyCountdown");
      // Dedicated and coop games have no team choice, so they go straight to the match lobby.
      if (isDedicated || networkManager.Value.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().IsCoop)
        PanelManager.Instance.Push("UI/Menu/MatchLobby", true);
      else
        PanelManager.Instance.Push("UI/Menu/LobbySelectTeam", true);
    }
    else
    {
      string error = this.GetJoinError(networkManager.Value2);
      PanelManager.Instance.ShowMessageBox(Localization.Get("CreateErrorTitle").ToUpper(), string.Format(Localization.Get("CreateErrorText"), error, (int) networkManager.Value2), new Action<bool>((bool b) =>
      {
        PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
        PanelManager.Instance.Pop(true);
      }), true);
    }
  }

  /// <summary>
  /// Joins one known session, checks that it carries the expected property values, and connects
  /// through JoinServer. Failures show a message box and pop the panel. A cancel during the
  /// connection skips the message and only pops.
  /// </summary>
  private IEnumerator JoinGame(IAvailableSession joinSession)
  {
    ISignedInGamer localGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
    if (localGamer == null)
    {
      Debug.LogError("Gamer is null!");
      PanelManager.Instance.Pop(true);
      yield break;
    }
    if ((UnityEngine.Object) this.label == (UnityEngine.Object) null)
      Debug.LogError("Label is null!");
    Future<MilkNetworkManager, ConnectionError> networkManager = new Future<MilkNetworkManager, ConnectionError>();
    this.label.text = Localization.Get("JoiningLobby");
    List<ISignedInGamer> gamers = new List<ISignedInGamer>();
    gamers.Add(localGamer);
    Future<ISession, SessionJoinError, long> joined = new Future<ISession, SessionJoinError, long>();
    bool asParty = MilkParty.HasParty;
    if (!asParty)
      yield return NetworkInterface.Instance.Join(gamers, joinSession, joined);
    else
      yield return NetworkInterface.Instance.JoinAsParty(MilkParty.Instance.Party, joinSession, joined);
    // The check matches the values written by the create paths: property 0 must equal 89 and
    // property 3 must be 0. A mismatched session is left and reported as VersionMismatch without
    // any connection attempt. Property 3 is set to 1 only by CreateInvisibleSession.
    if (joined.Value != null)
    {
      int? version = joined.Value.SessionProperties[0];
      int? invisible = joined.Value.SessionProperties[3];
      if (version.GetValueOrDefault() != 89 || invisible.GetValueOrDefault() != 0)
      {
        Debug.LogError("Tried to join a game with a different network version!");
        joined.Value.Leave();
        networkManager.Value2 = ConnectionError.VersionMismatch;
      }
      else
      {
        this.label.text = Localization.Get("JoiningGame");
        yield return this.JoinServer(joined.Value, networkManager);
        // Leaves the platform session when the server connection failed, so the player is not left
        // in a lobby without a connection.
        if ((UnityEngine.Object) networkManager.Value == (UnityEngine.Object) null)
          joined.Value.Leave();
      }
    }
    yield return null;
    if ((UnityEngine.Object) networkManager.Value != (UnityEngine.Object) null)
    {
      networkManager.Value.InitVoice();
      PanelManager.Instance.CreatePanel("UI/Menu/LobbyCountdown");
      if ((UnityEngine.Object) networkManager.Value.ServerBehaviour == (UnityEngine.Object) null)
      {
        Debug.LogError("ServerBehaviour is null!");
        PanelManager.Instance.Push("UI/Menu/MatchLobby", true);
      }
      else if (networkManager.Value.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().IsCoop)
      {
        PanelManager.Instance.Push("UI/Menu/MatchLobby", true);
      }
      else
      {
        PanelManager.Instance.Push("UI/Menu/LobbySelectTeam", true);
      }
    }
    else
    {
      bool showError = true;
      string error;
      // When the session join succeeded, the connection stage failed, so its ConnectionError and
      // enum value are shown. Otherwise the SessionJoinError and its Value3 code are shown.
      if (joined.Value != null)
      {
        error = this.GetJoinError(networkManager.Value2);
        if (networkManager.Value2 == ConnectionError.Cancelled)
          showError = false;
      }
      else
      {
        error = this.GetJoinError(joined.Value2);
      }
      Debug.LogError("Could not join game! " + (joined.Value != null ? networkManager.Value2.ToString() : joined.Value2.ToString()));
      if (showError)
      {
        PanelManager.Instance.ShowMessageBox(Localization.Get("JoinErrorTitle").ToUpper(), string.Format(Localization.Get("JoinErrorText"), error, (joined.Value != null ? (long) networkManager.Value2 : joined.Value3)), new Action<bool>((bool b) =>
        {
          PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
          PanelManager.Instance.Pop(true);
        }), true);
        yield break;
      }
      PanelManager.Instance.Pop(true);
    }
  }

  /// <summary>
  /// Same flow as JoinGame, but the session comes from an accepted invite through
  /// NetworkInterface.JoinInvited. Failures always show the message box and then switch to the main
  /// menu rather than popping.
  /// </summary>
  private IEnumerator JoinInvited(ISignedInGamer localGamer, object parameters)
  {
    Future<MilkNetworkManager, ConnectionError> networkManager = new Future<MilkNetworkManager, ConnectionError>();
    this.label.text = Localization.Get("JoiningLobby");
    List<ISignedInGamer> gamers = new List<ISignedInGamer>();
    gamers.Add(localGamer);
    Future<ISession, SessionJoinError, long> joined = new Future<ISession, SessionJoinError, long>();
    yield return NetworkInterface.Instance.JoinInvited(gamers, parameters, joined);
    if (joined.Value != null)
    {
      int? version = joined.Value.SessionProperties[0];
      int? invisible = joined.Value.SessionProperties[3];
      if (version.GetValueOrDefault() != 89 || invisible.GetValueOrDefault() != 0)
      {
        Debug.LogError("Tried to join a game with a different network version!");
        joined.Value.Leave();
        networkManager.Value2 = ConnectionError.VersionMismatch;
      }
      else
      {
        this.label.text = Localization.Get("JoiningGame");
        yield return this.JoinServer(joined.Value, networkManager);
        if ((UnityEngine.Object) networkManager.Value == (UnityEngine.Object) null)
          joined.Value.Leave();
      }
    }
    yield return null;
    if ((UnityEngine.Object) networkManager.Value != (UnityEngine.Object) null)
    {
      networkManager.Value.InitVoice();
      PanelManager.Instance.CreatePanel("UI/Menu/LobbyCountdown");
      if (networkManager.Value.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().IsCoop)
        PanelManager.Instance.Push("UI/Menu/MatchLobby", true);
      else
        PanelManager.Instance.Push("UI/Menu/LobbySelectTeam", true);
    }
    else
    {
      string error;
      if (joined.Value != null)
        error = this.GetJoinError(networkManager.Value2);
      else
        error = this.GetJoinError(joined.Value2);
      Debug.LogError("Could not join game! " + (joined.Value != null ? networkManager.Value2.ToString() : joined.Value2.ToString()));
      PanelManager.Instance.ShowMessageBox(Localization.Get("JoinErrorTitle").ToUpper(), string.Format(Localization.Get("JoinErrorText"), error, (joined.Value != null ? (long) networkManager.Value2 : joined.Value3)), new Action<bool>((bool b) =>
      {
        PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
        PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
      }), true);
    }
  }

  /// <summary>
  /// Same flow as JoinInvited for a game started by the party. The join is made for the whole
  /// party, and failures return to the main menu.
  /// </summary>
  private IEnumerator JoinPartyGame(IParty party, object parameters)
  {
    Future<MilkNetworkManager, ConnectionError> networkManager = new Future<MilkNetworkManager, ConnectionError>();
    this.label.text = Localization.Get("JoiningLobby");
    Future<ISession, SessionJoinError, long> joined = new Future<ISession, SessionJoinError, long>();
    yield return NetworkInterface.Instance.JoinPartyGame(party, parameters, joined);
    if (joined.Value != null)
    {
      int? version = joined.Value.SessionProperties[0];
      int? invisible = joined.Value.SessionProperties[3];
      if (version.GetValueOrDefault() != 89 || invisible.GetValueOrDefault() != 0)
      {
        Debug.LogError("Tried to join a game with a different network version!");
        joined.Value.Leave();
        networkManager.Value2 = ConnectionError.VersionMismatch;
      }
      else
      {
        this.label.text = Localization.Get("JoiningGame");
        yield return this.JoinServer(joined.Value, networkManager);
        if ((UnityEngine.Object) networkManager.Value == (UnityEngine.Object) null)
          joined.Value.Leave();
      }
    }
    yield return null;
    if ((UnityEngine.Object) networkManager.Value != (UnityEngine.Object) null)
    {
      networkManager.Value.InitVoice();
      PanelManager.Instance.CreatePanel("UI/Menu/LobbyCountdown");
      if (networkManager.Value.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().IsCoop)
        PanelManager.Instance.Push("UI/Menu/MatchLobby", true);
      else
        PanelManager.Instance.Push("UI/Menu/LobbySelectTeam", true);
    }
    else
    {
      string error;
      if (joined.Value != null)
        error = this.GetJoinError(networkManager.Value2);
      else
        error = this.GetJoinError(joined.Value2);
      Debug.LogError("Could not join game! " + (joined.Value != null ? networkManager.Value2.ToString() : joined.Value2.ToString()));
      PanelManager.Instance.ShowMessageBox(Localization.Get("JoinErrorTitle").ToUpper(), string.Format(Localization.Get("JoinErrorText"), error, (joined.Value != null ? (long) networkManager.Value2 : joined.Value3)), new Action<bool>((bool b) =>
      {
        PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
        PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
      }), true);
    }
  }

  /// <summary>
  /// Creates a separate invisible two-slot session whose property 3 is 1. Because property 3 is 1,
  /// the join paths in this class reject this session, and QuickJoin's find condition of property 3
  /// equal to 0 excludes it. The result goes into the caller's future, and the coroutine does not
  /// check it.
  /// </summary>
  private IEnumerator CreateInvisibleSession(List<ISignedInGamer> l, Future<ISession, SessionJoinError, long> result)
  {
    ISessionProperties properties = NetworkInterface.Instance.CreateSessionProperties();
    properties[0] = 1089;
    properties[3] = 1;
    properties[4] = 0;
    properties[1] = 0;
    yield return NetworkInterface.Instance.Create(SessionType.Online, SessionVisibility.Invisible, l, 2, properties, true, result);
  }

  /// <summary>
  /// Maps a session-level failure to a localized message key. Unknown and any unlisted value share
  /// the generic text.
  /// </summary>
  private string GetJoinError(SessionJoinError error)
  {
    switch (error)
    {
      case SessionJoinError.Unknown:
      default:
        return Localization.Get("JoinError_Unknown");
      case SessionJoinError.SessionNotFound:
        return Localization.Get("JoinError_SessionNotFound");
      case SessionJoinError.SessionNotJoinable:
        return Localization.Get("JoinError_SessionNotJoinable");
      case SessionJoinError.SessionFull:
        return Localization.Get("JoinError_SessionFull");
      case SessionJoinError.Error:
        return Localization.Get("JoinError_Error");
      case SessionJoinError.NotAllowed:
        return Localization.Get("JoinError_NotAllowed");
    }
  }

  /// <summary>
  /// Maps a connection-level failure to a key of the session overload. Version and CRC mismatch
  /// share a text, as do a wrong host and a timeout, and a client or server error.
  /// </summary>
  private string GetJoinError(ConnectionError error)
  {
    switch (error)
    {
      case ConnectionError.VersionMismatch:
      case ConnectionError.CRCMismatch:
        return Localization.Get("JoinError_VersionMismatch");
      case ConnectionError.WrongHost:
      case ConnectionError.Timeout:
        return Localization.Get("JoinError_SessionNotFound");
      case ConnectionError.ClientError:
      case ConnectionError.ServerError:
        return Localization.Get("JoinError_Error");
      case ConnectionError.Cancelled:
        return Localization.Get("JoinError_Cancelled");
      case ConnectionError.WrongConnection:
        return Localization.Get("JoinError_NotAllowed");
      default:
        return Localization.Get("JoinError_Unknown");
    }
  }

  /// <summary>
  /// Client-side connect. It first stops any previous online state and UNET server or client,
  /// waiting 0.25 s after each stop. Then it instantiates a fresh manager that survives scene
  /// loads, binds it to the session and starts the transport. It waits for connection, error,
  /// timeout or cancel, then waits for the player objects. On success the static handlers are
  /// registered. On failure the manager is stopped and destroyed, and Value is null with the reason
  /// in Value2.
  /// </summary>
  private IEnumerator JoinServer(ISession session, Future<MilkNetworkManager, ConnectionError> result)
  {
    WhiteNoisePersistentGameData persistentData;
    if (!GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out persistentData))
    {
      Debug.LogError("Persistent game data not found");
      result.Value2 = ConnectionError.UnexpectedError;
      yield break;
    }
    if (persistentData.StopOnline())
      yield return new WaitForSeconds(0.25f);
    if (NetworkServer.active)
    {
      NetworkServer.Shutdown();
      yield return new WaitForSeconds(0.25f);
    }
    NetworkServer.Reset();
    if (NetworkClient.active)
    {
      NetworkClient.ShutdownAll();
      yield return new WaitForSeconds(0.25f);
    }
    yield return null;
    // Reset to Ok here, so Value2 holds Ok unless one of the checks or callbacks below sets an
    // error.
    result.Value2 = ConnectionError.Ok;
    if (session == null)
    {
      Debug.LogError("Session is null!");
      result.Value2 = ConnectionError.UnexpectedError;
      yield break;
    }
    // Only Steam session properties are accepted. Any other implementation is reported as
    // UnexpectedError before a manager is created.
    SteamSessionProperties steamProperties = session.SessionProperties as SteamSessionProperties;
    if (steamProperties == null)
    {
      Debug.LogError("Session Properties is null!");
      result.Value2 = ConnectionError.UnexpectedError;
      yield break;
    }
    GameObject prefab = Resources.Load<GameObject>("Network/MilkNetworkManager");
    GameObject instance = UnityEngine.Object.Instantiate<GameObject>(prefab);
    UnityEngine.Object.DontDestroyOnLoad((UnityEngine.Object) instance);
    MilkNetworkManager nm = instance.GetComponent<MilkNetworkManager>();
    if ((UnityEngine.Object) nm == (UnityEngine.Object) null)
    {
      Debug.LogError("NetworkManager is null!");
      result.Value2 = ConnectionError.UnexpectedError;
      yield break;
    }
    // The second argument is null because a client has no invisible companion session. SetupServer
    // passes one.
    nm.SetSession(session, null);
    this.SetupConnection(nm);
    persistentData.SetOnline(nm);
    bool connected = false;
    bool error = false;
    // The callbacks write into locals that the waiting loops below poll. A nonzero UNET error code
    // is cast directly to ConnectionError, and a zero code becomes WrongConnection, so a failure
    // never reads as Ok.
    Action<NetworkConnection, int> onError = (NetworkConnection conn, int errorCode) =>
    {
      error = true;
      result.Value2 = errorCode != 0 ? (ConnectionError) errorCode : ConnectionError.WrongConnection;
    };
    Action<NetworkConnection> onConnected = (NetworkConnection conn) =>
    {
      connected = true;
    };
    Action<NetworkConnection, int> onDisconnected = (NetworkConnection conn, int errorCode) =>
    {
      error = true;
      result.Value2 = errorCode != 0 ? (ConnectionError) errorCode : ConnectionError.WrongConnection;
    };
    nm.Client_OnError += onError;
    nm.Client_OnConnected += onConnected;
    nm.Client_OnDisconnected += onDisconnected;
    // A throw from InitializeTransport is turned into ClientError, and the loop below then exits
    // at once.
    try
    {
      session.InitializeTransport((NetworkManager) nm);
    }
    catch (Exception e)
    {
      Debug.LogError("StartClientAll Exception: " + e.Message + " - " + e.StackTrace);
      error = true;
      result.Value2 = ConnectionError.ClientError;
    }
    float time = Time.realtimeSinceStartup;
    while (!connected && !error && !this.cancel.Value)
    {
      // The limit is recomputed every frame from the connection settings: (MaxConnectionAttempt +
      // 1) × ConnectTimeout in ms, converted to seconds, plus 4 s. With MaxConnectionAttempt set
      // to 3 in SetupConnection and a ConnectTimeout of 2000 ms, that gives 4 × 2 + 4 = 12 s.
      float timeLimit = (nm.connectionConfig.MaxConnectionAttempt + 1) * (long) nm.connectionConfig.ConnectTimeout * 0.001f + 4f;
      if (Time.realtimeSinceStartup - time >= timeLimit)
      {
        Debug.LogError("Haven't managed to connect in a while ( " + timeLimit + " ), time out!");
        error = true;
        result.Value2 = ConnectionError.Timeout;
      }
      yield return null;
    }
    // The error and connect callbacks are removed here. The disconnect callback stays attached
    // through the next loop, so a drop while waiting still counts as an error.
    nm.Client_OnError -= onError;
    nm.Client_OnConnected -= onConnected;
    time = Time.realtimeSinceStartup;
    // After connecting, this waits at least 1 s and, while the local player or the server
    // behaviour is missing, up to 8 s. Past 8 s it goes on to success without them.
    while (!error && (Time.realtimeSinceStartup - time < 1f || (Time.realtimeSinceStartup - time < 8f && ((UnityEngine.Object) nm.LocalPlayer == (UnityEngine.Object) null || (UnityEngine.Object) nm.ServerBehaviour == (UnityEngine.Object) null))) && !this.cancel.Value)
      yield return null;
    nm.Client_OnDisconnected -= onDisconnected;
    if (error || this.cancel.Value)
    {
      // A cancel turns the result into Cancelled, which JoinGame uses to skip its error message.
      // The analytics label records the error or the cancel.
      if (!this.cancel.Value)
        Debug.LogError("Could not join server. Reason: " + result.Value2);
      else
        result.Value2 = ConnectionError.Cancelled;
      if (error)
        this.doLog("Join game", "Error - " + result.Value2.ToString());
      else
        this.doLog("Join game", "Cancel");
      // Stops the client, shuts down all UNET clients and destroys the manager's object, yielding
      // a frame between steps. Clearing nm makes the final assignment report failure as a null
      // Value.
      if ((UnityEngine.Object) nm != (UnityEngine.Object) null)
        nm.StopClient();
      yield return null;
      if (NetworkClient.active)
        NetworkClient.ShutdownAll();
      yield return null;
      if ((UnityEngine.Object) nm != (UnityEngine.Object) null)
        UnityEngine.Object.Destroy((UnityEngine.Object) nm.gameObject);
      nm = null;
      yield return null;
    }
    else
    {
      this.registerEvents(nm);
    }
    result.Value = nm;
  }

  /// <summary>
  /// Must run before InitializeTransport, since both callers apply it before starting the
  /// transport. Channels are rebuilt in a fixed order, so in UNET their indices are 0 for reliable
  /// sequenced, 1 for unreliable sequenced and 2 for unreliable fragmented. The connection limit is
  /// 4. The timeouts are in milliseconds, the drop threshold is a percentage and the packet size is
  /// in bytes.
  /// </summary>
  private void SetupConnection(MilkNetworkManager nm)
  {
    nm.connectionConfig.Channels.Clear();
    nm.connectionConfig.Channels.Add(new ChannelQOS(QosType.ReliableSequenced));
    nm.connectionConfig.Channels.Add(new ChannelQOS(QosType.UnreliableSequenced));
    nm.connectionConfig.Channels.Add(new ChannelQOS(QosType.UnreliableFragmented));
    nm.maxConnections = 4;
    nm.connectionConfig.PingTimeout = (uint) 500;
    nm.connectionConfig.NetworkDropThreshold = (byte) 90;
    nm.connectionConfig.MaxSentMessageQueueSize = (ushort) 512;
    nm.connectionConfig.MaxConnectionAttempt = (byte) 3;
    nm.connectionConfig.PacketSize = (ushort) 1100;
    UnityEngine.Debug.Log("Connection set up");
  }

  /// <summary>
  /// Host-side counterpart of JoinServer. It stops previous networking, creates the manager with
  /// player limits and both sessions, starts the transport and opens the session for joining.
  /// Before reporting the manager it waits for the first player, or for one real-time second when
  /// dedicated. Value stays null when persistent data is missing or the transport throws.
  /// </summary>
  private IEnumerator SetupServer(string name, ISession session, ISession invisibleSession, GameModes mode, AIDifficulties difficulty, bool isDedicated, Future<MilkNetworkManager, ConnectionError> result)
  {
    WhiteNoisePersistentGameData persistentData;
    if (!GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out persistentData))
    {
      Debug.LogError("Persistent game data not found");
      result.Value2 = ConnectionError.UnexpectedError;
      yield break;
    }
    if (persistentData.StopOnline())
      yield return new WaitForSeconds(0.25f);
    if (NetworkServer.active)
    {
      NetworkServer.Shutdown();
      yield return new WaitForSeconds(0.25f);
    }
    if (NetworkClient.active)
    {
      NetworkClient.ShutdownAll();
      yield return new WaitForSeconds(0.25f);
    }
    NetworkServer.Reset();
    MilkNetworkManager nm = null;
    result.Value2 = ConnectionError.Ok;
    Debug.Log("Configuring server");
    // A surviving singleton is stopped again through the persistent data before a new manager is
    // created.
    if ((UnityEngine.Object) MilkNetworkManager.singleton != (UnityEngine.Object) null)
    {
      Debug.LogError("Server still alive!");
      if (persistentData.StopOnline())
        yield return new WaitForSeconds(0.25f);
    }
    try
    {
      if (ClientScene.readyConnection != null)
        Debug.LogError("Client scene has a readyconnection");
      GameObject prefab = Resources.Load<GameObject>("Network/MilkNetworkManager");
      GameObject instance = UnityEngine.Object.Instantiate<GameObject>(prefab);
      UnityEngine.Object.DontDestroyOnLoad((UnityEngine.Object) instance);
      nm = instance.GetComponent<MilkNetworkManager>();
      nm.minPlayers = GameGlobals.MinPlayerCount(mode);
      // Ranked games do not allow joining once in progress.
      nm.AllowJoinInProgress = mode != GameModes.Ranked;
      nm.SetSession(session, invisibleSession);
    }
    catch (Exception e)
    {
      Debug.LogError("NetworkManager.Instantiate Exception: " + e.Message + " - " + e.StackTrace);
    }
    persistentData.SetOnline(nm);
    this.SetupConnection(nm);
    try
    {
      session.InitializeTransport((NetworkManager) nm);
    }
    catch (Exception e)
    {
      Debug.LogError("StartHostAll Exception: " + e.Message + " - " + e.StackTrace);
      result.Value = (MilkNetworkManager) null;
      result.Value2 = ConnectionError.ServerError;
      UnityEngine.Object.Destroy((UnityEngine.Object) nm.gameObject);
      this.doLog("Host game", "Error - " + result.Value2.ToString());
      yield break;
    }
    SteamSessionProperties steamProperties = session.SessionProperties as SteamSessionProperties;
    if (steamProperties == null)
      Debug.LogError("SessionProperties is null!");
    if (GameStats.Initialized)
      nm.SetBannedPlayers(GameStats.Instance.BannedPlayers);
    // Marks the session joinable, then marks it again after one second.
    session.SetJoinable(true);
    yield return new WaitForSeconds(1f);
    session.SetJoinable(true);
    this.registerEvents(nm);
    if (!isDedicated)
    {
      // Waits frame by frame until nm.numPlayers becomes nonzero.
      while (nm.numPlayers == 0)
        yield return null;
    }
    else
    {
      yield return new WaitForSecondsRealtime(1f);
    }
    // Passes the mode and difficulty to the server behaviour only after the wait above, so
    // ServerBehaviour has to exist by then.
    nm.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().Init(mode, difficulty);
    result.Value = nm;
  }

  /// <summary>
  /// Handlers are static, so the manager keeps no reference to this script once the menu panel is
  /// gone. Both successful paths call this, client and host, so the handlers run on every connected
  /// peer.
  /// </summary>
  private void registerEvents(MilkNetworkManager nm)
  {
    nm.OnStartGame += new Action<NetworkMessage>(QuickJoinScript.nm_OnStartGame);
    nm.OnServerStartGame += new Action<MessageBase>(QuickJoinScript.nm_OnServerStartGame);
    nm.OnShutdown += new Action<MilkNetworkManager>(QuickJoinScript.nm_OnShutdown);
    nm.OnHostMigration += new Action<bool>(QuickJoinScript.nm_OnHostMigration);
    nm.OnSessionLeft += new Action<MilkNetworkManager>(QuickJoinScript.nm_OnSessionLeft);
  }

  /// <summary>
  /// Joins the inviting party only, not a game. The result goes back to the main menu either way,
  /// with a message box first when joining fails.
  /// </summary>
  private IEnumerator JoinParty(ISignedInGamer gamer, object args)
  {
    this.label.text = Localization.Get("JoiningParty");
    Future<bool, SessionJoinError, long> result = new Future<bool, SessionJoinError, long>();
    yield return MilkParty.Instance.JoinInvitedParty(gamer, args, result);
    if (!result.Value)
    {
      string error = this.GetJoinError(result.Value2);
      Debug.LogError("Could not join party! " + result.Value2.ToString());
      PanelManager.Instance.ShowMessageBox(Localization.Get("JoinErrorTitle").ToUpper(), string.Format(Localization.Get("JoinErrorText"), error, result.Value3), new Action<bool>((bool b) =>
      {
        PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
        PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
      }), true);
    }
    else
    {
      PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
    }
  }

  /// <summary>
  /// Sends an analytics event with the category Connection and the given action and label through
  /// the GoogleAnalyticsV4 instance.
  /// </summary>
  private void doLog(string action, string label = "")
  {
    EventHitBuilder builder = new EventHitBuilder();
    builder.SetEventCategory("Connection");
    builder.SetEventAction(action);
    builder.SetEventLabel(label);
    GoogleAnalyticsV4.getInstance().LogEvent(builder);
  }

  private static void nm_OnHostMigration(bool isServer)
  {
    if (!isServer)
      return;
    ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
    string serverName = gamer.Gamertag;
    if (string.IsNullOrEmpty(serverName))
      serverName = GameMath.Random.Next(100000).ToString();
    MilkNetworkManager singleton = NetworkManager.singleton as MilkNetworkManager;
    if (!((UnityEngine.Object) singleton.matchMaker != (UnityEngine.Object) null))
      return;
  }

  private static void OnMatchCreated(bool success, MatchInfo m)
  {
    MilkNetworkManager networkManager = NetworkManager.singleton as MilkNetworkManager;
    if ((UnityEngine.Object) networkManager == (UnityEngine.Object) null || networkManager.Session == null)
      return;
    networkManager.Match_OnMatchCreated -= new Action<bool, MatchInfo>(QuickJoinScript.OnMatchCreated);
  }

  /// <summary>
  /// Raised when the platform session is left. It stops whichever role this peer has.
  /// </summary>
  private static void nm_OnSessionLeft(MilkNetworkManager manager)
  {
    if (manager.IsHost)
      manager.StopHost();
    else
      manager.StopClient();
  }

  /// <summary>
  /// Runs when the manager shuts down. The manager is detached from its session and destroyed.
  /// OnSessionLeft is unsubscribed before LeaveSession so that leaving here does not run
  /// nm_OnSessionLeft and stop the host or client again. When the persistent data reports
  /// OnlineStopped, nothing more happens. Otherwise any running stage ends as a lost connection,
  /// progress is saved and the loader scene returns to the main menu, opening on the disconnected
  /// panel.
  /// </summary>
  private static void nm_OnShutdown(MilkNetworkManager nm)
  {
    UnityEngine.Debug.Log("OnShutdown!");
    if (!((UnityEngine.Object) nm != (UnityEngine.Object) null))
      return;
    if (nm.Session != null)
    {
      nm.OnSessionLeft -= new Action<MilkNetworkManager>(QuickJoinScript.nm_OnSessionLeft);
      nm.LeaveSession();
      nm.ClearSession();
    }
    UnityEngine.Object.Destroy((UnityEngine.Object) nm.gameObject);
    WhiteNoisePersistentGameData whiteNoisePersistent;
    if (!GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out whiteNoisePersistent))
    {
      Debug.LogWarning("Persistent game data not found");
    }
    else
    {
      if (whiteNoisePersistent.OnlineStopped)
        return;
      if ((bool) BaseStageScript.HasInstance)
      {
        // Only a stage still playing is scored. The local character's score for its slot becomes
        // experience, and this is saved when a current game exists.
        if (StageScript.Instance.State == StageScript.StageState.Playing)
        {
          StageScript.Instance.EndStage(StageScript.EndStageReasons.Disconnected_LostConnection);
          Scoring scoring = Scoring.CreateScoring(StageScript.EndStageReasons.Disconnected_LostConnection);
          WhiteNoiseGameData data;
          byte playerSlot = StageScript.Instance.LocalCharacter.PlayerSlot;
          if (GameManager.TryGetCurrentGame<WhiteNoiseGameData>(out data))
          {
            PlayerProgressManager.Instance.IncExperience(scoring.GetScore(playerSlot));
            PlayerProgressManager.Instance.Save();
          }
        }
        StageScript.Instance.Disable();
      }
      // Awards, stats and game stats are saved before GameManager.Clear discards the current game.
      AwardManager.Instance.Save();
      StatManager.Instance.Save();
      GameStats.Instance.Save();
      GameManager.Clear();
      MenuScreenScript.StartPanel = MenuScreenScript.MainMenuStartPanels.Disconnected;
      StageLoader.LoadSection = StageLoader.Sections.MainMenu;
      SceneManager.LoadScene("LoadStage");
    }
  }

  /// <summary>
  /// Client path. It reads the StartGameMessage from the network message and forwards it to the
  /// server handler, so clients and the host set up the level the same way.
  /// </summary>
  private static void nm_OnStartGame(NetworkMessage nm)
  {
    QuickJoinScript.nm_OnServerStartGame((MessageBase) nm.ReadMessage<StartGameMessage>());
  }

  /// <summary>
  /// Copies the level, mode, difficulty and spawn data from the message into the persistent data.
  /// It then prepares the next round and stage, and shows the loading panel with the stage section
  /// selected.
  /// </summary>
  private static void nm_OnServerStartGame(MessageBase mb)
  {
    StartGameMessage message = mb as StartGameMessage;
    WhiteNoisePersistentGameData whiteNoisePersistent;
    if (!GameManager.TryGetPersistentData<WhiteNoisePersistentGameData>(out whiteNoisePersistent))
      Debug.LogWarning("Persistent game data not found");
    else
    {
      whiteNoisePersistent.NetworkLogic.StartGame();
      whiteNoisePersistent.SetupNextLevel(message.GameMode, message.Level, message.Difficulty, message.Tapes, message.AudioRandSeed, message.SpawnPointGroup, message.SpawnList, message.Batteries, message.Consumibles);
      whiteNoisePersistent.PrepareNextRound();
      (whiteNoisePersistent.CurrentGame as WhiteNoiseGameData).PrepareNextStage();
      PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
      StageLoader.LoadSection = StageLoader.Sections.Stage;
      PanelManager.Instance.Push("UI/Menu/Loading", true);
    }
  }

  /// <summary>
  /// QuickJoin has value 0, which is also the default of the mode field.
  /// </summary>
  public enum Mode
  {
    QuickJoin,
    CreatePrivateGame,
    CreatePublicGame,
    JoinGame,
    Ranked,
  }
}
