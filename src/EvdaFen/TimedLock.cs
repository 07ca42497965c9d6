/*
 * Disposable struct that takes an object's monitor with Monitor.TryEnter, waiting 10 seconds by
 * default, and throws LockTimeoutException on timeout. Dispose releases the monitor, so the struct
 * belongs in a using block.
 */
using System;

namespace EvdaFen
{
	public struct TimedLock : IDisposable
	{
        private readonly object target;
		private TimedLock(object o)
		{
			target = o;
		}

        public static TimedLock Lock(object o)
        {
            return Lock(o, TimeSpan.FromSeconds(10));
        }
		
		public static TimedLock Lock(object o, TimeSpan timeout)
		{
			System.Threading.Thread.BeginCriticalRegion();
            TimedLock result = new TimedLock(o);
			if (!System.Threading.Monitor.TryEnter(o, timeout)) {
				System.Threading.Thread.EndCriticalRegion();
				throw new LockTimeoutException();
            }
			return result;
		}

        public void Dispose()
        {
            System.Threading.Monitor.Exit(target);
            System.Threading.Thread.EndCriticalRegion();
        }
	}	
}
