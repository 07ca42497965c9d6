/*
 * Exception raised by TimedLock.Lock when Monitor.TryEnter cannot take the lock before its
 * timeout. The parameterless constructor supplies a default message, and the others pass through
 * to Exception, including serialization.
 */
using System;
using System.Runtime.Serialization;

namespace EvdaFen
{
    [Serializable()]
	public class LockTimeoutException : Exception
    {
        public LockTimeoutException()
            : base("Timeout waiting for lock")
        {
        }
        
        public LockTimeoutException(string message) : base(message)
        {
        }
        
        public LockTimeoutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        
        protected LockTimeoutException(SerializationInfo info,
                                       StreamingContext context)
            : base(info, context)
        {
        }
        
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
