/*
 * Provides two blocking waits on a task that rethrow its first inner exception instead of the
 * AggregateException that Wait and Result throw. ExceptionDispatchInfo keeps that exception's
 * original stack trace. Both are obsolete as errors.
 */
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Privobex
{
    public static class TaskExtensions
    {
        [Obsolete("Use async or GetAwaiter().GetResult() instead.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void WaitAndUnwrapExceptions(this Task task)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));

            try
            {
                task.Wait();
            }
            catch (AggregateException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }
        [Obsolete("Use async or GetAwaiter().GetResult() instead.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static TResult Result<TResult>(this Task<TResult> task)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));

            try
            {
                return task.Result;
            }
            catch (AggregateException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                // Throw never returns, but the compiler cannot know that; this rethrow lets the
                // catch block end without a return value.
                throw;
            }
        }
    }
}
