using TMPro;
using UnityEngine;

namespace Bowser
{
    // This class does not contain any logic. Its sole purpose is to act as a holder for all properties used by the
    // room sign. - See RoomSign.cs
    public class RoomSignData : MonoBehaviour
    {
        public TMP_Text publicRoomNumberText;
        public TMP_Text privateRoomTagText;
        public TMP_Text privateRoomSecretCodeText;

        public string publicRoomNumberLocalizationId;
        public string privateTagLocalizationId;
        public string privateSecretCodeLocalizationId;
    }
}
