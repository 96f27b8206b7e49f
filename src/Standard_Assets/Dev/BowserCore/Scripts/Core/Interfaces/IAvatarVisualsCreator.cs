/*
 * Factory contract that builds a visuals object for one player's avatar data.
 */
using Bowser.Core;

namespace Bowser
{
    public interface IAvatarVisualsCreator
    {
        IBowserAvatarVisuals CreateVisuals(PlayerData avatar);
    }
}
