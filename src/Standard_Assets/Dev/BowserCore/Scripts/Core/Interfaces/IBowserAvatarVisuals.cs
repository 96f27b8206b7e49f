/*
 * Contract for an avatar's visible parts. It is told when the pooled avatar is instantiated or
 * returned, driven by Tick, synced through Photon serialization, and handles mute, title and hand
 * poses. Talking icon and hide state come through its inherited interfaces.
 */
using Photon.Pun;

namespace Bowser.Core
{
    public interface IBowserAvatarVisuals : ITalkingPlayerIconDisplay, IHideable
    {
        void OnAvatarInstantiated();
        void OnAvatarReturnedToPool();
        void Stop();
        void Tick();
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
        void SetMutedIconActive(bool muted);
        void SetTitle(string title, bool titleVisible);
        void SetHandPose(bool isLeft, HandPoseDefinition handPose);
        void SetBlendHandPose(bool isLeft, HandPoseDefinition handPose, float value);
        void EnableHeadRenderingOnLocalCamera();
        FaceLocalPlayer GetNameTagToRotate();
    }
}
