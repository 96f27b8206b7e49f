/*
 * A scene-backed game state driven by three tick hooks, with stop and exit paths.
 */
namespace Bowser.Core
{
    public interface IGameState
    {
        string GetSceneName();
        void Stop();
        void Tick();
        void LateTick();
        void FixedTick();
        void ExitByDeepLink();
        void Exit(IBowserRoomTracking.ExitReason exitReason);
    }
}
