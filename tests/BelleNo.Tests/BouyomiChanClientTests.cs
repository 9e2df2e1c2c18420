using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BouyomiChanStub;
using Xunit;

namespace BelleNo.Tests;

/// <summary>
/// The client against the stand-in on its fixed local ports; the tests of this class run one at a time.
/// </summary>
public class BouyomiChanClientTests
{
    // The client blocks a pool thread while it waits 500 ms to connect; on a two-core machine the pool
    // can be too small at first for the connect to complete in time, and the job is then dropped.
    static BouyomiChanClientTests() => ThreadPool.SetMinThreads(16, 16);

    private static BouyomiChanServer StartServer()
    {
        var server = new BouyomiChanServer(new[] { (0, "女性1"), (10, "きりたん") }, TextWriter.Null);
        server.Start();
        return server;
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    [Fact]
    public async Task SpokenJobsArriveInOrderWithTheirValues()
    {
        using var server = StartServer();
        using var client = new BouyomiChanClient();

        client.Speak("こんにちは＠みんな…", 120, 90, 80, "10:きりたん");
        client.Speak("２つ目－です <b>!</b> ☆", 100, 100, 50, "デフォルト");
        await WaitFor(() => server.Pending.Count == 2);

        Assert.Equal(new[]
        {
            new SpeakJob(1, 120, 90, 80, 10, 0, "こんにちはアットみんな。"),
            new SpeakJob(1, 100, 100, 50, 0, 0, "２つ目ーです bb "),
        }, server.Pending);
    }

    [Fact]
    public async Task VoiceListComesAsIdColonName()
    {
        using var server = StartServer();
        using var client = new BouyomiChanClient();

        var voices = await client.GetVoiceListAsync();

        Assert.Equal(new[] { "0:女性1", "10:きりたん" }, voices);
    }

    [Fact]
    public async Task VoiceListIsEmptyWithNothingListening()
    {
        using var client = new BouyomiChanClient();

        Assert.Empty(await client.GetVoiceListAsync());
    }

    [Fact]
    public async Task StopClearsPendingJobs()
    {
        using var server = StartServer();
        using var client = new BouyomiChanClient();
        client.Speak("読み上げ", 100, 100, 50, "");
        await WaitFor(() => server.Pending.Count == 1);

        client.Stop();

        await WaitFor(() => server.ClearCount == 1);
        Assert.Empty(server.Pending);
    }
}
