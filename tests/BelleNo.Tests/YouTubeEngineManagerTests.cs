using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace BelleNo.Tests;

/// <summary>The manager runs the engine stand-in as `dotnet YouTubeEngine.dll recording`.</summary>
public class YouTubeEngineManagerTests
{
    /// <summary>
    /// Both files must be in the test output folder next to the test assembly.
    /// </summary>
    private static readonly string EngineDll = Path.Combine(AppContext.BaseDirectory, "YouTubeEngine.dll");
    private static readonly string Sample = Path.Combine(AppContext.BaseDirectory, "sample-chat.jsonl");

    /// <summary>
    /// Each path is quoted so that one containing spaces stays a single argument.
    /// </summary>
    private static string Args(string recording) => $"\"{EngineDll}\" \"{recording}\"";

    [Fact]
    public async Task LinesArriveInOrderThenExited()
    {
        var manager = new YouTubeEngineManager();
        var lines = new ConcurrentQueue<string>();
        var exited = new TaskCompletionSource<string[]>();
        manager.OnDataReceived += lines.Enqueue;
        // The snapshot is taken inside OnExited, so the test requires every stdout line to be
        // delivered before OnExited fires.
        manager.OnExited += () => exited.TrySetResult(lines.ToArray());

        manager.Start("dotnet", Args(Sample));

        var atExit = await exited.Task.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Equal(File.ReadAllLines(Sample), atExit);
    }

    [Fact]
    public async Task EngineErrorLineArrivesThroughOnErrorReceived()
    {
        var manager = new YouTubeEngineManager();
        var errors = new ConcurrentQueue<string>();
        var exited = new TaskCompletionSource();
        manager.OnErrorReceived += errors.Enqueue;
        manager.OnExited += () => exited.TrySetResult();

        manager.Start("dotnet", Args(Path.Combine(Path.GetTempPath(), "no-such-recording.jsonl")));

        await exited.Task.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.Contains(errors, e => e.Contains("no-such-recording.jsonl"));
    }

    [Fact]
    public async Task MissingExeRaisesEngineNotFound()
    {
        var manager = new YouTubeEngineManager();
        var error = new TaskCompletionSource<string>();
        manager.OnInternalError += e => error.TrySetResult(e);

        // A missing path ending in .exe gives the fixed code ENGINE_NOT_FOUND through
        // OnInternalError.
        manager.Start(Path.Combine(Path.GetTempPath(), "no-such-engine.exe"), "abc");

        Assert.Equal("ENGINE_NOT_FOUND", await error.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task UnstartableEngineReportsLaunchErrorNotStarted()
    {
        var manager = new YouTubeEngineManager();
        var error = new TaskCompletionSource<string>();
        var logs = new ConcurrentQueue<(string Message, AppConstants.LogType Type)>();
        manager.OnInternalError += e => error.TrySetResult(e);
        manager.OnLogRequest += (m, t) => logs.Enqueue((m, t));

        // Without .exe the path does not give ENGINE_NOT_FOUND; the launch itself fails, and
        // OnInternalError carries the failure detail, which must also appear in the one Error log
        // formatted with ErrorEngineLaunch.
        manager.Start(Path.Combine(Path.GetTempPath(), "no-such-engine"), "abc");

        string detail = await error.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Calling Stop after a failed launch must add no log entry, because the assertion expects
        // exactly one.
        manager.Stop();
        Assert.Equal([(string.Format(AppMessages.ErrorEngineLaunch, "YouTube", detail), AppConstants.LogType.Error)], logs);
    }

    [Fact]
    public async Task StopDuringRunKillsItWithoutExited()
    {
        string recording = Path.GetTempFileName();
        // 200 lines at 100 ms each take about 20 seconds, so the engine is still running when Stop
        // is called.
        File.WriteAllLines(recording, Enumerable.Repeat("""{"type":"stats","viewer_count":"1/1","like_count":"0"}""", 200));
        var manager = new YouTubeEngineManager();
        var lines = new ConcurrentQueue<string>();
        var first = new TaskCompletionSource();
        bool exited = false;
        manager.OnDataReceived += l => { lines.Enqueue(l); first.TrySetResult(); };
        manager.OnExited += () => exited = true;
        var logs = new ConcurrentQueue<string>();
        manager.OnLogRequest += (m, _) => logs.Enqueue(m);

        manager.Start("dotnet", Args(recording));
        await first.Task.WaitAsync(TimeSpan.FromSeconds(30));
        manager.Stop();
        // The first delay lets lines already in flight arrive. If the process were still alive
        // during the next second, about ten more lines would arrive at 100 ms each.
        await Task.Delay(500);
        int countAfterStop = lines.Count;
        await Task.Delay(1000);

        Assert.Equal(countAfterStop, lines.Count);
        Assert.True(countAfterStop < 200);
        // Stop kills the engine without raising OnExited; it logs LogEngineStopped instead.
        Assert.False(exited);
        Assert.Contains(string.Format(AppMessages.LogEngineStopped, "YouTube"), logs);
        File.Delete(recording);
    }
}
