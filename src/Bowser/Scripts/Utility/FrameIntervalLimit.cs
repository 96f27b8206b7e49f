/*
 * CanRun is true once every interval frames, shifted by offset; with interval 4 and offset 1,
 * frames 3, 7 and 11 pass.
 */
namespace Bowser
{
    public class FrameIntervalLimit
    {
        private int interval;
        private int offset;

        public FrameIntervalLimit(int interval, int offset = 0)
        {
            this.interval = interval;
            this.offset = offset;
        }

        public bool CanRun(int frame) => (frame + offset) % interval == 0;
    } 
}
