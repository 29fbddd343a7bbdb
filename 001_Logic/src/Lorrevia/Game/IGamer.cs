// Makers' framework: a gamer known to the platform, local or remote.
using UnityEngine;

namespace Lorrevia.Game
{
    /// <summary>
    /// A gamer known to the platform.
    /// </summary>
    public interface IGamer
    {
        string Gamertag { get; }

        /// <summary>
        /// Platform-wide id of the gamer; stable between sessions.
        /// </summary>
        string UniqueId { get; }

        /// <summary>
        /// The gamer picture, or null while the platform has none yet.
        /// </summary>
        Texture GetTexture(GamerTextureSize size);
    }

    /// <summary>
    /// A gamer signed in on this machine, sitting in one player slot.
    /// </summary>
    public interface ISignedInGamer : IGamer
    {
        PlayerIndex PlayerIndex { get; }

        /// <summary>
        /// The device the gamer plays with, or null before one is chosen.
        /// </summary>
        GamepadIndex? MainGamepad { get; }

        void SetMainGamepad(GamepadIndex gamepadIndex);

        void ClearMainGamepad();

        /// <summary>
        /// Whether input from the gamepad counts as this gamer's.
        /// </summary>
        bool IsGamepadPaired(GamepadIndex gamepadIndex);

        bool AllowOnlineSessions { get; }
    }

    /// <summary>
    /// A gamer from the friend list of a signed-in gamer.
    /// </summary>
    public interface IFriendGamer : IGamer
    {
    }

    /// <summary>
    /// Size of a gamer picture.
    /// </summary>
    public enum GamerTextureSize
    {
        Small = 0,
        Size64 = 1,
    }
}
