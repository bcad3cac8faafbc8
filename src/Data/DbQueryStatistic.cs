/*
 * Immutable record of one stored-procedure call: when it started, how long it ran, how many rows
 * it produced, and the exception it failed with, which is null when none was given.
 */
#nullable enable
using System;

namespace Privobex.Data
{
    public sealed class DbQueryStatistic
    {
        public DbQueryStatistic(string storedProcedure, DateTimeOffset startTime, TimeSpan duration, int rowCount, Exception? error)
        {
            this.StoredProcedure = storedProcedure;
            this.StartTime = startTime;
            this.Duration = duration;
            this.RowCount = rowCount;
            this.Error = error;
        }

        public string StoredProcedure { get; }
        public DateTimeOffset StartTime { get; }
        public TimeSpan Duration { get; }
        public int RowCount { get; }
        public Exception? Error { get; }
    }
}
