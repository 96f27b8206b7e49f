/*
 * Blocks grabbing with either hand until the LoadingProcessHandler reports loading complete, and
 * the hand argument does not change the answer.
 */
namespace Bowser
{
    public class LoadingProcessHandGrabbingBlocker : LocalPlayer.IHandGrabbingBlocker
    {
        private readonly LoadingProcessHandler loadingProcessHandler;

        public LoadingProcessHandGrabbingBlocker(LoadingProcessHandler loadingProcessHandler)
        {
            this.loadingProcessHandler = loadingProcessHandler;
        }

        public bool IsGrabbingBlockedForHand(Handedness handedness)
        {
            return !loadingProcessHandler.IsLoadingComplete();
        }
    }
}
