/*
 * Fills a room sign's text fields once, at construction. Private rooms show a tag and their code,
 * public rooms show their number, and the fields that do not apply are hidden.
 */
using TMPro;
using Fidelity.Localization;
using Fidelity.Singleton;
using System;
using UnityEngine;


namespace Bowser
{
    public class RoomSign
    {
        public RoomSign(RoomSignData data, BowserRoom room)
        {
            Locale localization = Singleton<Locale>.Instance;

            bool isPrivateRoom = room.IsPrivate;

            data.privateRoomTagText.gameObject.SetActive(isPrivateRoom);
            data.privateRoomSecretCodeText.gameObject.SetActive(isPrivateRoom);
            data.publicRoomNumberText.gameObject.SetActive(!isPrivateRoom);

            if (isPrivateRoom)
            {
                data.privateRoomTagText.text = localization.GetString(data.privateTagLocalizationId);
                // Uses Replace rather than string.Format, so only a literal "{0}" is substituted
                // and any other braces in the text are kept.
                data.privateRoomSecretCodeText.text = localization.GetString(data.privateSecretCodeLocalizationId).Replace("{0}", room.privateRoomCode);
            }
            else
            {
                data.publicRoomNumberText.text = localization.GetString(data.publicRoomNumberLocalizationId).Replace("{0}", room.publicRoomNumber);
            }
        }
    }
}
