// Stand-in for the YouTube connection engine that YouTubeEngineManager launches. The real engine
// reads a live chat from YouTube; this one replays a recorded chat instead.
// Usage: YouTubeEngine <recording>   (one engine JSON line per event, e.g. sample-chat.jsonl)
// Each line goes to standard output after a short pause; then it exits 0.
using System;
using System.IO;
using System.Text;
using System.Threading;

if (args.Length < 1 || !File.Exists(args[0]))
{
    Console.Error.WriteLine($"recording not found: {(args.Length < 1 ? "(no path given)" : args[0])}");
    return 1;
}

var stdout = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
foreach (var line in File.ReadLines(args[0]))
{
    if (line.Length == 0) continue;
    Thread.Sleep(100);
    stdout.WriteLine(line);
}
return 0;
