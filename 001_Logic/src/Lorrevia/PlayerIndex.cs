// Makers' framework: the local player slots.
namespace Lorrevia
{
    /// <summary>
    /// Slot of a local player; each signed-in gamer sits in one.
    /// </summary>
    public enum PlayerIndex
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3,
    }
}
