/*
 * Provides an async reader-writer lock that admits up to 65535 readers or one writer, tracked in a
 * single integer guarded by syncLock. A caller that cannot acquire puts a TaskCompletionSource on
 * a shared queue and awaits it. When the writer or the last reader releases, the first queued
 * waiter whose task can still be completed is woken and loops back to retry, queuing again if the
 * lock was taken meanwhile. Readers hold an AcquiredReader whose Dispose releases the read;
 * AcquireWriteAsync must be paired with ReleaseWrite.
 */
using System.Collections.Immutable;

namespace Privobex.Threading;
public sealed class AhReaderWriterLock
{
    private const int WriterLockFlag = 0x0002_0000; // bit 17; readers are counted in the low 16 bits (max 65535 readers)

    private volatile int lockState; // bit 17 = exclusive, low 16 bits = readers (max 65535 readers)
    private readonly Lock syncLock = new();
    /// <summary>
    /// Readers and writers wait together in arrival order; a cancelled entry stays queued until a
    /// release dequeues it and its TrySetResult fails.
    /// </summary>
    private ImmutableQueue<TaskCompletionSource> notifyReadyList = ImmutableQueue<TaskCompletionSource>.Empty;

    public async ValueTask<AcquiredReader> AcquireReadAsync(CancellationToken cancellationToken = default)
    {
        while (true)
        {
            TaskCompletionSource? tcs = null;
            CancellationTokenRegistration reg = default;
            try
            {
                lock (this.syncLock)
                {
                    if (this.TryAcquireReadInternal())
                        return new AcquiredReader(this);

                    // RunContinuationsAsynchronously keeps a woken waiter's continuation from
                    // running inline on the releasing thread while that thread still holds
                    // syncLock.
                    tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    reg = cancellationToken.Register(() => tcs.TrySetCanceled());

                    ImmutableInterlocked.Enqueue(ref this.notifyReadyList, tcs);
                }

                // Cancellation makes this await throw OperationCanceledException, which leaves the
                // loop; completion only means the lock was free, so the loop re-checks.
                await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                // tcs is null on the fast path, where nothing was registered.
                if (tcs is not null)
                    reg.Dispose();
            }
        }
    }

    /// <summary>
    /// Returns an AcquiredReader whose Acquired is false when a writer holds the lock.
    /// </summary>
    public AcquiredReader TryAcquireRead()
    {
        lock (this.syncLock)
        {
            return this.TryAcquireReadInternal()
                ? new AcquiredReader(this)
                : default;
        }
    }

    public async Task AcquireWriteAsync(CancellationToken cancellationToken = default)
    {
        while (true)
        {
            TaskCompletionSource? tcs = null;
            CancellationTokenRegistration reg = default;
            try
            {
                lock (this.syncLock)
                {
                    int state = this.lockState;
                    // A writer needs state exactly 0, meaning no readers and no writer.
                    if (state == 0)
                    {
                        this.lockState = WriterLockFlag;
                        break;
                    }

                    tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    reg = cancellationToken.Register(() => tcs.TrySetCanceled());

                    ImmutableInterlocked.Enqueue(ref this.notifyReadyList, tcs);
                }

                await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                if (tcs is not null)
                    reg.Dispose();
            }
        }
    }
    public void ReleaseWrite()
    {
        lock (this.syncLock)
        {
            int state = this.lockState;
            if (state != WriterLockFlag)
                throw new InvalidOperationException();

            this.lockState = 0;

            // Only one waiter is woken; entries already cancelled fail TrySetResult and are
            // skipped.
            while (ImmutableInterlocked.TryDequeue(ref this.notifyReadyList, out var tcs))
            {
                if (tcs.TrySetResult())
                    break;
            }
        }
    }

    private bool TryAcquireReadInternal()
    {
        int state = this.lockState;

        // don't allow read locks if write lock is held
        if ((state & WriterLockFlag) != 0)
            return false;

        // The writer bit is clear here, so state is the reader count; 65535 is the most the low 16
        // bits hold.
        if (state >= 65535)
            throw new InvalidOperationException("Too many readers.");

        this.lockState = state + 1;
        return true;
    }
    private void ReleaseReadInternal()
    {
        lock (this.syncLock)
        {
            int readers = this.lockState;
            if ((readers & 0xFFFF) == 0)
                throw new InvalidOperationException();

            if ((readers & WriterLockFlag) != 0)
                throw new InvalidOperationException();

            // A waiter is woken only when the count reaches zero, so going from 2 readers to 1
            // wakes nobody.
            if (--this.lockState == 0)
            {
                while (ImmutableInterlocked.TryDequeue(ref this.notifyReadyList, out var tcs))
                {
                    if (tcs.TrySetResult())
                        break;
                }
            }
        }
    }

    public struct AcquiredReader : IDisposable
    {
        private AhReaderWriterLock? instance;

        internal AcquiredReader(AhReaderWriterLock instance)
        {
            this.instance = instance;
        }

        /// <summary>
        /// A failed TryAcquireRead returns default, whose instance is null.
        /// </summary>
        public readonly bool Acquired => this.instance is not null;

        public void Dispose()
        {
            this.instance?.ReleaseReadInternal();
            // Clearing the reference makes a second Dispose on the same variable do nothing.
            this.instance = null;
        }
    }
}
