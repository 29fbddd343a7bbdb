using System.Collections;
using Lorrevia.Game;
using Lorrevia.Game.Network;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;

/// <summary>
/// The party of the main player, over the platform's network service: creates, joins and leaves
/// it, kicks members, shows the invite dialog, and follows the party host into the games it joins.
/// One for the process; GameInit pumps it each frame while there is a party.
/// </summary>
public class MilkParty
{
    private static MilkParty instance;

    private IParty party;

    public static MilkParty Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new MilkParty();
            }
            return instance;
        }
    }

    /// <summary>Whether the platform has parties.</summary>
    public static bool Supported
    {
        get { return NetworkInterface.Instance != null && NetworkInterface.Instance.SupportsParties; }
    }

    public static bool HasParty
    {
        get { return instance != null && instance.party != null; }
    }

    /// <summary>Leaves any party and forgets it, as when going back to the title screen.</summary>
    public static void Clear()
    {
        if (instance != null)
        {
            instance.Leave();
            instance = null;
        }
    }

    /// <summary>The party, or null when there is none.</summary>
    public IParty Party { get { return party; } }

    /// <summary>Creates a party hosted by the main player.</summary>
    public IEnumerator CreateParty()
    {
        if (party != null || !Supported || !GameManager.MainPlayerIndex.HasValue)
        {
            yield break;
        }

        ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
        if (gamer == null || !gamer.AllowOnlineSessions)
        {
            yield break;
        }

        Future<IParty, SessionJoinError, long> created = new Future<IParty, SessionJoinError, long>();
        yield return NetworkInterface.Instance.CreateParty(gamer, created);

        if (created.Value == null)
        {
            Debug.LogError("Could not create party: " + created.Value2 + " " + created.Value3);
            yield break;
        }

        SetParty(created.Value);
    }

    /// <summary>
    /// Joins the party of an accepted invite (InviteAcceptedArgs.Parameters), leaving any party
    /// first; the result is true on success, else false with the error and its code.
    /// </summary>
    public IEnumerator JoinInvitedParty(ISignedInGamer gamer, object parameters, Future<bool, SessionJoinError, long> result)
    {
        result.Value = false;
        if (gamer == null || !Supported)
        {
            result.Value2 = SessionJoinError.NotAllowed;
            yield break;
        }

        Leave();

        Future<IParty, SessionJoinError, long> joined = new Future<IParty, SessionJoinError, long>();
        yield return NetworkInterface.Instance.JoinInvitedParty(gamer, parameters, joined);

        result.Value2 = joined.Value2;
        result.Value3 = joined.Value3;
        if (joined.Value != null)
        {
            SetParty(joined.Value);
            result.Value = true;
        }
    }

    /// <summary>Removes a member; only the party host may.</summary>
    public void KickPlayer(IGamer gamer)
    {
        if (party == null || gamer == null || !party.IsHost)
        {
            return;
        }
        party.Kick(gamer);
    }

    public void Leave()
    {
        IParty left = party;
        if (left == null)
        {
            return;
        }
        SetParty(null);
        left.Leave();
    }

    public void ShowInvite()
    {
        if (party != null)
        {
            party.ShowInviteDialog();
        }
    }

    public void Update()
    {
        if (party != null)
        {
            party.Update();
        }
    }

    private void SetParty(IParty newParty)
    {
        if (party != null)
        {
            party.OnLeave -= OnPartyLeft;
            party.OnJoinGame -= OnPartyJoinGame;
        }
        party = newParty;
        if (party != null)
        {
            party.OnLeave += OnPartyLeft;
            party.OnJoinGame += OnPartyJoinGame;
        }
    }

    /// <summary>The platform ended the party for us (kicked, or the party closed).</summary>
    private void OnPartyLeft(IParty left)
    {
        if (left == party)
        {
            SetParty(null);
        }
    }

    /// <summary>The party host went into a game: the other members follow it.</summary>
    private void OnPartyJoinGame(PartyJoinGameArgs args)
    {
        if (party == null || party.IsHost || GameInit.Instance == null)
        {
            return;
        }
        GameInit.Instance.JoinPartyGame(args);
    }
}
