using System;
using System.Threading;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
    /// <summary>
    /// Simplyfies the use of ReaderWriterLockSlim.
    /// </summary>
    class ReaderWriterLockHelper
    {
        /// <summary>
        /// The default policy allows no recursion, so a nested call on the same thread throws
        /// LockRecursionException.
        /// </summary>
        ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

        internal void DoReadOperation(Action action)
        {
            // Taken before the try, so a failed enter releases no lock that another call holds.
            locker.EnterReadLock();
            try
            {
                // A null action just takes and releases the lock.
                action?.Invoke();
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        internal void DoWriteOperation(Action action)
        {
            locker.EnterWriteLock();
            try
            {
                action?.Invoke();
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
    }
}
