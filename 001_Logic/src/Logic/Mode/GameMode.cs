/*
 * Declares an internal game-mode enum whose only member, WhiteNoise, is also its zero default.
 */
namespace Logic.Mode
{
    internal enum GameMode
    {
        WhiteNoise
    }
}
