/*
 * Drives talking indicators. Each ready avatar is registered with its actor number, icon display
 * and voice view, and Tick shows the icon only while the voice view reports speaking and the
 * player is neither muted nor blocked in either direction. Removing an avatar drops every entry
 * for that actor number.
 */
using System.Collections.Generic;
using Bowser;
using Bowser.Core;
using Bowser.Voice;

namespace Bowser.Core
{
    public class TalkingPlayerHandler
    {
        IBlockManager blockManager;
        IPlayerMuted muteManager;
        IPlayerManager playerManager;
        List<TalkingPlayerEntry> talkingPlayerEntries;

        public TalkingPlayerHandler(IPlayerMuted muteManager, IBlockManager blockManager, IPlayerManager playerManager)
        {
            this.blockManager = blockManager;
            this.muteManager = muteManager;
            this.playerManager = playerManager;
            this.talkingPlayerEntries = new List<TalkingPlayerEntry>();  
        }

        public void OnAvatarReady(PlayerData playerData)
        {
            AddInstance(playerData.photonView.CreatorActorNr, playerData.visualsInstance, playerData.voiceView);
        }

        public void OnAvatarRemoved(PlayerData playerData)
        {
            RemoveInstance(playerData.photonView.CreatorActorNr);
        }

        /// <summary>
        /// Starts the icon hidden so nothing shows before the first Tick; duplicates are not
        /// checked, so adding an actor twice gives two entries.
        /// </summary>
        public void AddInstance(int actorNumber, ITalkingPlayerIconDisplay display, VoiceView voiceView)
        {
            display.SetTalkingIconActive(false);
            talkingPlayerEntries.Add(new TalkingPlayerEntry
            {
                actorNumber = actorNumber,
                display = display,
                voiceView = voiceView
            });
        }

        public void RemoveInstance(int actorNumber)
        {

            // Walks backwards so RemoveAt does not shift entries still to be checked; every match
            // is removed, not just the first.
            for(int i = this.talkingPlayerEntries.Count - 1; i >= 0; i--)
            {
                if (this.talkingPlayerEntries[i].actorNumber == actorNumber)
                {
                    this.talkingPlayerEntries.RemoveAt(i);
                }
            }
        }

        public void Tick()
        {
            foreach (TalkingPlayerEntry talkingPlayerEntry in talkingPlayerEntries)
            {
                // The player id is looked up on every Tick because block checks take ids while the
                // mute check takes actor numbers.
                string playerId = playerManager.GetPlayerId(talkingPlayerEntry.actorNumber);
                talkingPlayerEntry.display.SetTalkingIconActive(
                    talkingPlayerEntry.voiceView.IsSpeaking() && 
                    !muteManager.IsPlayerMuted(talkingPlayerEntry.actorNumber) && 
                    !blockManager.HasLocalPlayerBlockedPlayer(playerId) && 
                    !blockManager.IsLocalPlayerBlockedByPlayer(playerId)
                    );
            }
        }

        /// <summary>
        /// Stored by value in the list; bundles what Tick needs for one player.
        /// </summary>
        public struct TalkingPlayerEntry
        {
            public int actorNumber;
            public ITalkingPlayerIconDisplay display;
            public VoiceView voiceView;
        }
    }
}
