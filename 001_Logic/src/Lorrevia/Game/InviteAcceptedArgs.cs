// Makers' framework: arguments of accepted invites and of party game joins.
using System;

namespace Lorrevia.Game
{
    /// <summary>
    /// A local gamer accepted an invite; Parameters is what the platform needs to join.
    /// </summary>
    public class InviteAcceptedArgs : EventArgs
    {
        private readonly ISignedInGamer gamer;
        private readonly object parameters;

        public InviteAcceptedArgs(ISignedInGamer gamer, object parameters)
        {
            this.gamer = gamer;
            this.parameters = parameters;
        }

        public ISignedInGamer Gamer
        {
            get { return gamer; }
        }

        public object Parameters
        {
            get { return parameters; }
        }
    }

    /// <summary>
    /// The party host went into a game; Parameters is what the members need to follow.
    /// </summary>
    public class PartyJoinGameArgs : EventArgs
    {
        private readonly object parameters;

        public PartyJoinGameArgs(object parameters)
        {
            this.parameters = parameters;
        }

        public object Parameters
        {
            get { return parameters; }
        }
    }

    /// <summary>
    /// Answer of PlatformInterface.ShowTextInput.
    /// </summary>
    public enum InputResult
    {
        Correct = 0,
        AlreadyOpen = 1,
        UnableOpenKeyboard = 2,
    }
}
