namespace Bowser
{
    public class TimeIntervalLimit
    {
        private float nextTime;
        private float interval;

        public TimeIntervalLimit(float interval)
        {
            this.interval = interval;
        }

        /// <summary>
        /// Intervals are gonna be stacked, not bunched up.
        /// There will be no more than one update per frame.
        /// Updates will not be more often than <see cref="interval"/>
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool CanRun(float time)
        {
            // nextTime starts at 0, so a first call at time 0 returns false. The next slot is
            // measured from the call time, so late calls push the schedule back. Example: interval
            // 0.5, calls at 0.1 and 0.7 both run.
            if (time > nextTime)
            {
                nextTime = time + interval;
                return true;
            }
            return false;
        }

        /// <summary>
        /// An interval of 0.25 gives 4; an interval of 0 gives infinity.
        /// </summary>
        public float IntervalsPerSecond => 1f / interval;
    } 
}
