// Makers' framework: the stage a round is played on.
namespace Lorrevia.GameUtils.Mode
{
    /// <summary>
    /// A playable stage; the round's IGameData points at the one being played.
    /// </summary>
    public interface IStage
    {
    }
}
