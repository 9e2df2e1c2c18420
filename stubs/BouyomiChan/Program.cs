// Stand-in for the local text-to-speech program (see BouyomiChanServer.cs).
// Usage: dotnet run --project stubs/BouyomiChan -- [id:name ...]   e.g. 0:女性1 1:男性1
using System;
using System.Linq;
using System.Threading;
using BouyomiChanStub;

var voices = args.Select(a => a.Split(':', 2)).Select(p => (int.Parse(p[0]), p[1])).ToList();
using var server = new BouyomiChanServer(voices, Console.Out);
server.Start();
Console.WriteLine($"listening: tcp 127.0.0.1:{BouyomiChanServer.TcpPort}, http localhost:{BouyomiChanServer.HttpPort}; Ctrl+C ends");
using var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
