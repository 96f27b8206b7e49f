/*
 * Bundles local player id, name, avatar customization and rank, returned by value from the
 * provider.
 */
using UnityEngine;

namespace Bowser
{
    public struct PlayerParameters
    {
        public string playerId;
        public string playerName;
        public int[] avatarCustomization;
        public int playerRank;
    }

    public interface IBowserPlayerParameters
    {
        PlayerParameters GetPlayerParameters();
    }
}
