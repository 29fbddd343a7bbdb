// Makers' framework: what the platform did about a gamer barred from online play.
namespace Lorrevia
{
    /// <summary>
    /// Answer of PlatformInterface.ShowOnlineRestrictionMessage.
    /// </summary>
    public enum OnlineRestrictionNotifyResult
    {
        /// <summary>The gamer is not restricted; nothing was shown.</summary>
        None = 0,

        /// <summary>The gamer is restricted and the platform showed no notice, so the game shows its own.</summary>
        Error = 1,
    }
}
