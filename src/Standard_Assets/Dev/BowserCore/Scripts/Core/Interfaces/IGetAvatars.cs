/*
 * Avatar lookups: local avatar, try-get by id, and the active avatar list.
 */
using System.Collections.Generic;
using Bowser.Core;

namespace Bowser
{
    public interface IGetAvatars
    {
        PlayerData GetLocalAvatar();
        bool TryGetAvatar(int id, out PlayerData playerData);
        IReadOnlyList<PlayerData> ActiveAvatars { get; }
        
        /// <summary>
        /// Using this raises an obsolete warning; prefer ActiveAvatars.
        /// </summary>
        [System.Obsolete("This version relies on the source providing either a copy or its internal state, lets use the read only version!")]
        List<PlayerData> GetActiveAvatars();
    }
}
