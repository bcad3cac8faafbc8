/*
 * Small checks on shared helpers: wildcard matching, enum display text, SlimActivator
 * construction, and reading both output streams of a process while waiting for it to exit. It also
 * checks how AhReaderWriterLock shares reads and blocks writes. The process test starts /bin/sh,
 * so it needs a Unix shell.
 */
using System.Diagnostics;
using Privobex;
using Privobex.Threading;
using Xunit;

namespace TalroVel.Tests;

public class UtilityTests
{
    public enum Colour
    {
        /// <summary>
        /// EnumText supplies the display text; Green has none and shows its member name.
        /// </summary>
        [EnumText("Bright red")] Red,
        Green
    }

    private sealed class Hidden
    {
        /// <summary>
        /// The only constructor is private, so creating the type needs the non-public flag.
        /// </summary>
        private Hidden()
        {
        }
    }

    /// <summary>
    /// The cases show that '*' stands for any run of characters, that matching ignores case, and
    /// that spaces around the pattern do not count.
    /// </summary>
    [Theory]
    [InlineData("*", "anything", true)]
    [InlineData("ab*", "ABC", true)]
    [InlineData("*bc", "abc", true)]
    [InlineData("*b*", "abc", true)]
    [InlineData("a*c*e", "abcde", true)]
    [InlineData("a*c*e", "abcdf", false)]
    [InlineData("exact", "EXACT", true)]
    [InlineData("a* ", "abc", true)]
    [InlineData(" * ", "x", true)]
    public void WildcardMatcherMatches(string expression, string value, bool expected)
    {
        Assert.Equal(expected, WildcardMatcher.Create(expression).IsMatch(value));
    }

    [Fact]
    public void DescriptiveEnumUsesItsText()
    {
        Assert.Equal("Bright red", new DescriptiveEnum<Colour>(Colour.Red).ToString());
        Assert.Equal("Green", new DescriptiveEnum<Colour>(Colour.Green).ToString());
        // Parse accepts either the display text or the member name.
        Assert.Equal(Colour.Red, (Colour)DescriptiveEnum<Colour>.Parse("Bright red"));
        Assert.Equal(Colour.Red, (Colour)DescriptiveEnum<Colour>.Parse("Red"));
    }

    [Fact]
    public void SlimActivatorUsesNonPublicConstructorOnlyWhenAllowed()
    {
        Assert.IsType<Hidden>(SlimActivator.CreateInstance(typeof(Hidden), true));
        Assert.Throws<ArgumentException>(() => SlimActivator.CreateInstance(typeof(Hidden)));
        Assert.IsType<List<int>>(SlimActivator.CreateInstance(typeof(List<int>)));
        // For a value type the result is the default value.
        Assert.Equal(default, SlimActivator.CreateInstance<DateTime>());
    }

    [Fact]
    public async Task SafeWaitForExitAsyncReadsBothStreams()
    {
        using var process = Process.Start(new ProcessStartInfo("/bin/sh", ["-c", "echo out; echo err >&2"])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        var (output, error) = (new List<string>(), new List<string>());
        // Each line goes to the callback for its own stream, without the newline.
        await process.SafeWaitForExitAsync(output.Add, error.Add);
        Assert.Equal(["out"], output);
        Assert.Equal(["err"], error);

        // A handler that throws still lets more output than a pipe holds drain, and its exception
        // comes back.
        using var talker = Process.Start(new ProcessStartInfo("/bin/sh", ["-c", "seq 1 50000"])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        var wait = talker.SafeWaitForExitAsync(line => throw new FormatException(line), error.Add);
        // The handler's exception comes back, and its message is the first line, "1".
        Assert.Equal("1", (await Assert.ThrowsAsync<FormatException>(() => wait.WaitAsync(TimeSpan.FromSeconds(20)))).Message);
    }

    [Fact]
    public async Task ReaderWriterLockLetsReadersShareAndWriterWait()
    {
        var rw = new AhReaderWriterLock();
        // A reader holds the lock while a second read is taken and released.
        var r1 = await rw.AcquireReadAsync();
        using (var r2 = rw.TryAcquireRead())
            Assert.True(r2.Acquired);

        // The writer must wait while r1 is held; the 50 ms delay gives it time to show it has not
        // completed.
        var write = rw.AcquireWriteAsync();
        await Task.Delay(50);
        Assert.False(write.IsCompleted);
        r1.Dispose();
        await write.WaitAsync(TimeSpan.FromSeconds(5));
        // Reads are refused while the writer holds the lock, until ReleaseWrite.
        Assert.False(rw.TryAcquireRead().Acquired);
        rw.ReleaseWrite();
        Assert.True(rw.TryAcquireRead().Acquired);
    }

    [Fact]
    public async Task ReaderWriterLockKeepsItsCountUnderConcurrentReaders()
    {
        var rw = new AhReaderWriterLock();
        // Four long-running tasks each take and release a read a million times; if the reader
        // count drifted, the final writer could not acquire within five seconds.
        await Task.WhenAll(Enumerable.Range(0, 4).Select(_ => Task.Factory.StartNew(() =>
        {
            for (int i = 0; i < 1_000_000; i++)
                rw.TryAcquireRead().Dispose();
        }, TaskCreationOptions.LongRunning)));
        await rw.AcquireWriteAsync().WaitAsync(TimeSpan.FromSeconds(5));
    }
}
