/*
 * Exposes the game state currently active at the entrypoint.
 */
using Bowser.Core;

namespace Bowser.GameIntegration
{
    public interface IEntrypoint
    {
        IGameState CurrentGameState { get; }
    }
}
