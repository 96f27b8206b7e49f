/*
 * Reports sitting down and standing up with tracking parameters.
 */
namespace Bowser.SeatSystem
{
    public interface ISeatTracking
    {
        void OnPlayerSatDown(TrackingParameter[] trackingParameters);
        void OnPlayerStoodUp(TrackingParameter[] trackingParameters);
    }
}
