// Stand-in for Fidelity's retry backoff: the wait in milliseconds before the next try after errorCount
// errors, doubling per error from a base up to a cap.
using System;

namespace Fidelity.Authentication
{
    public interface IBackoffStrategy
    {
        int GetRetryBackoff(int errorCount);
    }

    public class ExponentialBackoffStrategy : IBackoffStrategy
    {
        private readonly int baseMilliseconds;
        private readonly int capMilliseconds;

        public ExponentialBackoffStrategy(int baseMilliseconds, int capMilliseconds)
        {
            this.baseMilliseconds = baseMilliseconds;
            this.capMilliseconds = capMilliseconds;
        }

        public int GetRetryBackoff(int errorCount) => (int)Math.Min(capMilliseconds, baseMilliseconds * Math.Pow(2, Math.Max(0, errorCount - 1)));
    }
}
