// Stand-in for the local text-to-speech program that BouyomiChanClient talks to: it takes the speak
// command on TCP 127.0.0.1:50001 and answers GET /GetVoiceList and GET /clear on localhost:50080.
// It speaks nothing: each job is printed and kept as pending until /clear drops it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BouyomiChanStub;

/// <summary>One speak command as it arrived.</summary>
public sealed record SpeakJob(short Command, short Speed, short Pitch, short Volume, short Voice, byte Encoding, string Text);

public sealed class BouyomiChanServer : IDisposable
{
    public const int TcpPort = 50001;
    public const int HttpPort = 50080;

    private readonly IReadOnlyList<(int Id, string Name)> _voices;
    private readonly TextWriter _log;
    private readonly TcpListener _tcp = new(IPAddress.Loopback, TcpPort);
    private readonly HttpListener _http = new();
    private readonly List<SpeakJob> _pending = new();

    public BouyomiChanServer(IReadOnlyList<(int Id, string Name)> voices, TextWriter log)
    {
        _voices = voices;
        _log = log;
        _http.Prefixes.Add($"http://localhost:{HttpPort}/");
    }

    /// <summary>Jobs received and not yet dropped by /clear, oldest first.</summary>
    public IReadOnlyList<SpeakJob> Pending { get { lock (_pending) return _pending.ToList(); } }

    /// <summary>How many times /clear was called.</summary>
    public int ClearCount { get; private set; }

    public void Start()
    {
        _tcp.Start();
        _http.Start();
        _ = Task.Run(AcceptSpeakLoop);
        _ = Task.Run(HttpLoop);
    }

    private async Task AcceptSpeakLoop()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _tcp.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            using (client)
            {
                try { Receive(client.GetStream()); }
                catch (EndOfStreamException) { _log.WriteLine("speak: connection closed before the whole command arrived"); }
            }
        }
    }

    /// <summary>
    /// Reads command, speed, pitch, volume and voice (16-bit), the encoding byte, a 32-bit byte
    /// length and the text, all little-endian.
    /// </summary>
    private void Receive(Stream stream)
    {
        using var reader = new BinaryReader(stream);
        short command = reader.ReadInt16();
        short speed = reader.ReadInt16();
        short pitch = reader.ReadInt16();
        short volume = reader.ReadInt16();
        short voice = reader.ReadInt16();
        byte encoding = reader.ReadByte();
        int length = reader.ReadInt32();
        byte[] bytes = reader.ReadBytes(length);
        if (bytes.Length < length) throw new EndOfStreamException();
        // The client always sends encoding 0, UTF-8.
        string text = Encoding.UTF8.GetString(bytes);

        var job = new SpeakJob(command, speed, pitch, volume, voice, encoding, text);
        lock (_pending) _pending.Add(job);
        _log.WriteLine($"speak: voice={voice} speed={speed} pitch={pitch} volume={volume} text={text}");
    }

    private async Task HttpLoop()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _http.GetContextAsync(); }
            catch (Exception) { return; }

            string body;
            switch (context.Request.Url?.AbsolutePath)
            {
                case "/GetVoiceList":
                    body = JsonSerializer.Serialize(new { voiceList = _voices.Select(v => new { id = v.Id, name = v.Name }) });
                    break;
                case "/clear":
                    int dropped;
                    lock (_pending)
                    {
                        dropped = _pending.Count;
                        _pending.Clear();
                        ClearCount++;
                    }
                    _log.WriteLine($"clear: dropped {dropped} pending job(s)");
                    body = "{}";
                    break;
                default:
                    context.Response.StatusCode = 404;
                    body = "{}";
                    break;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _tcp.Stop();
        _http.Close();
    }
}
