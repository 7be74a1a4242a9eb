using System;
using System.Threading;


namespace GartaDex
{
    /// <summary>
    /// A class that can synchronize a resource using a read/write lock.
    /// </summary>
    internal class ReadWriteLock
    {
        /// <summary>
        /// The synchronization lock.
        /// </summary>
        private ReaderWriterLockSlim Lock { get; } = new ReaderWriterLockSlim();

        /// <summary>
        /// Gets or creates a read-lock on a resource.
        /// </summary>
        public IDisposable EnterRead()
        {
            // Nested calls on a thread that already holds a suitable lock return a handle that
            // does not exit anything on disposal.
            return new DisposableLock(Lock, false);
        }

        /// <summary>
        /// Gets or creates a write-lock on a resource.
        /// </summary>
        public IDisposable EnterWrite()
        {
            return new DisposableLock(Lock, true);
        }


        /// <summary>
        /// An IDisposable class for holding a lock.
        /// Allows the use of using blocks.
        /// </summary>
        private class DisposableLock : IDisposable
        {
            /// <summary>
            /// The lock to apply.
            /// </summary>
            private ReaderWriterLockSlim Lock { get; }

            /// <summary>
            /// Whether or not to do a write-lock.
            /// </summary>
            private bool Write { get; }


            /// <summary>
            /// True only when this handle entered the lock, so disposal releases exactly what it
            /// took.
            /// </summary>
            private bool ExitLock { get; }

            /// <summary>
            /// Creates a new instance of this disposable lock class.
            /// </summary>
            /// <param name="lock">The lock object to use for synchronization.</param>
            /// <param name="write">When true, a write lock will be done instead of a read lock.</param>
            public DisposableLock(ReaderWriterLockSlim @lock, bool write)
            {
                this.Lock = @lock;
                this.Write = write;

                if (write)
                {
                    // Re-entering under a held write lock is skipped, because the slim lock's
                    // default no-recursion policy would throw.
                    if (!@lock.IsWriteLockHeld)
                    {
                        this.Lock.EnterWriteLock();
                        this.ExitLock = true;
                    }
                }
                else if (!@lock.IsReadLockHeld && !@lock.IsWriteLockHeld)
                {
                    this.Lock.EnterReadLock();
                    this.ExitLock = true;
                }

            }

            #region IDisposable Support

            private bool Disposed { get; set; }

            /// <summary>
            /// Disposes of the lock object, unlocking the synchronized resource
            /// so that others may now read or write to the resource.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Disposes of this object, unlocking the resource it synchronized.
            /// </summary>
            /// <param name="disposing">When false, does nothing.</param>
            private void Dispose(bool disposing)
            {
                // Double disposal is ignored, so the lock is never exited twice for one entry.
                if (!Disposed)
                {
                    if (disposing && this.ExitLock)
                    {
                        if (Write)
                            Lock.ExitWriteLock();
                        else
                            Lock.ExitReadLock();
                    }

                    Disposed = true;
                }
            }

            #endregion
        }
    }
}
