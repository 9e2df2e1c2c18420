using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace BelleNo
{
    public class BouyomiChanClient : IDisposable
    {
        // --- 定数 ---
        private const short CommandSpeak = 0x0001;
        /// <summary>
        /// Written as the encoding byte just before the message length; the message bytes
        /// themselves always come from Encoding.UTF8.
        /// </summary>
        private const byte EncodingUtf8 = 0x00;

        /// <summary>
        /// Speak fills it from any caller thread and only SendLoop drains it, so the concurrent
        /// queue lets both sides run without a lock.
        /// </summary>
        private readonly ConcurrentQueue<SpeakJob> _sendQueue = new();
        /// <summary>
        /// Its token is the only thing that stops SendLoop; Dispose cancels it and then disposes
        /// it.
        /// </summary>
        private readonly CancellationTokenSource _cts = new();

        /// <summary>
        /// The loop starts as soon as the client is constructed, so jobs queued right afterwards
        /// are picked up without a separate start call.
        /// </summary>
        public BouyomiChanClient()
        {
            // 送信ループを開始
            Task.Run(() => SendLoop(_cts.Token));
        }

        public void Speak(string message, int speed, int pitch, int vol, string voiceName)
        {
            // Null or empty messages are dropped here, but a message that becomes empty after
            // cleaning is still queued.
            if (string.IsNullOrEmpty(message)) return;

            // Cleaning runs on the caller's thread at enqueue time, so the queued job already
            // holds the final text.
            string cleanMsg = PrepareTextForSpeech(message);

            // Speak は非同期でキューに入れて即座に帰ってくる
            _sendQueue.Enqueue(new SpeakJob
            {
                Message = cleanMsg,
                Speed = speed,
                Pitch = pitch,
                Volume = vol,
                VoiceName = voiceName
            });
        }

        /// <summary>
        /// Polls instead of waiting on a signal. While there is work it sends jobs back to back.
        /// When the queue is empty it sleeps 50 ms before looking again, so a new job waits at most
        /// about that long.
        /// </summary>
        private async Task SendLoop(CancellationToken ct)
        {
            while (!ct.IsCancellationRequested)
            {
                // This loop is the only consumer, so jobs are spoken in the order Speak queued
                // them, with one connection open at a time.
                if (_sendQueue.TryDequeue(out var job))
                {
                    // 送信を実行
                    ExecuteActualSpeak(job);
                }
                else
                {
                    //CPU使用率を抑えるために少し待機
                    await Task.Delay(50, ct);
                }
            }
        }

        /// <summary>
        /// Sends one job over a fresh TCP connection. Any failure drops the job silently, whether
        /// the connection is refused, too slow or breaks during the write. Nothing is retried, and
        /// SendLoop moves on to the next job.
        /// </summary>
        private void ExecuteActualSpeak(SpeakJob job)
        {
            // Resolved before connecting; an unparsable name falls back to voice 0.
            int voiceId = GetVoiceIdFromName(job.VoiceName);

            try
            {
                // Disposing the client after each job closes the connection, so every command goes
                // out on its own connection.
                using (var tcp = new TcpClient())
                {
                    // 500ms だけ「試行」する
                    var connectTask = tcp.BeginConnect("127.0.0.1", 50001, null, null);
                    // Waits at most 500 ms for the connect. Without this bound, a connect to a
                    // service that is not running could stall the whole queue for much longer. On
                    // a timeout or a failed connect the job is discarded.
                    if (!connectTask.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(500)) || !tcp.Connected)
                    {
                        // 失敗しても何もしない
                        return;
                    }

                    // Encoded once so that the length written below is a byte count, not a
                    // character count; for example "あ" is three UTF-8 bytes.
                    byte[] msgBytes = Encoding.UTF8.GetBytes(job.Message);

                    using (var stream = tcp.GetStream())
                    using (var writer = new BinaryWriter(stream))
                    {
                        // The frame is written in this fixed order, little-endian as BinaryWriter
                        // writes it: a 16-bit command; 16-bit speed, pitch, volume and voice id;
                        // one encoding byte; a 32-bit byte length; then the message bytes.
                        writer.Write(CommandSpeak);
                        writer.Write((short)job.Speed);
                        writer.Write((short)job.Pitch);
                        writer.Write((short)job.Volume);
                        writer.Write((short)voiceId);
                        writer.Write(EncodingUtf8);
                        writer.Write(msgBytes.Length);
                        writer.Write(msgBytes);
                        // Flushes before the writer and stream are disposed, so the whole frame is
                        // pushed out on this connection.
                        writer.Flush();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // 名前からIDを抽出するブリッジメソッド
        private int GetVoiceIdFromName(string name)
        {
            // Null, empty and the literal default label all mean voice 0.
            if (string.IsNullOrEmpty(name) || name == "デフォルト") return 0;

            // "572147504:きりたん" のような形式から ":" 前の数値を取る
            if (name.Contains(":"))
            {
                // Only the text before the first colon is parsed. So "12:name" gives 12, while
                // "abc:name" and any name without a colon give 0.
                string[] parts = name.Split(':');
                if (int.TryParse(parts[0], out int id)) return id;
            }

            // 識別子が取れなかった場合はデフォルトの 0 を返す
            return 0;
        }

        // --- 棒読みちゃんから声質一覧を取得 ---
        public async Task<List<string>> GetVoiceListAsync(CancellationToken ct = default)
        {
            // Shared by every attempt, and returned as soon as an attempt adds at least one entry.
            List<string> voiceList = new List<string>();

            // 最大リトライ回数
            int maxRetries = 3;
            // Up to three attempts. Only an attempt that throws pauses one second before the next;
            // one that parses but finds no voices retries at once.
            for (int i = 0; i < maxRetries; i++)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        // Caps each attempt at 3 seconds, so the worst case with two pauses is
                        // about 3+1+3+1+3 = 11 seconds.
                        client.Timeout = TimeSpan.FromSeconds(3);
                        // Cancellation here is caught like any other failure. The following delay
                        // then sees the cancelled token and throws, so the caller observes the
                        // cancellation unless it came on the final attempt.
                        string json = await client.GetStringAsync("http://localhost:50080/GetVoiceList", ct);

                        using (JsonDocument doc = JsonDocument.Parse(json))
                        {
                            // A response without a voiceList property counts as an empty result,
                            // not an error.
                            if (doc.RootElement.TryGetProperty("voiceList", out var voices))
                            {
                                foreach (var voice in voices.EnumerateArray())
                                {
                                    // ToString gives the raw text of the id whatever its JSON
                                    // kind, so a numeric 3 becomes "3", which GetVoiceIdFromName
                                    // can parse back.
                                    string id = voice.GetProperty("id").ToString();
                                    string name = voice.GetProperty("name").GetString() ?? "Unknown";
                                    // Stored in the same "id:name" form that GetVoiceIdFromName
                                    // expects as a voice name.
                                    voiceList.Add($"{id}:{name}");
                                }

                                // 成功したのでリストを返して終了
                                if (voiceList.Count > 0) return voiceList;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // 最後のトライまで失敗を継続
                    if (i < maxRetries - 1) await Task.Delay(1000, ct);
                }
            }

            // リトライしても失敗した場合
            return voiceList;
        }

        //読み上げを中止する
        public void Stop()
        {
            // Fire-and-forget: Stop returns at once and swallows any HTTP failure. Jobs still
            // waiting in _sendQueue are left alone, so they are sent after the clear.
            _ = Task.Run(async () =>
            {
                try
                {
                    using (var client = new HttpClient())
                    {
                        // 棒読みちゃんに「現在の読み上げと、残っている分全部をクリアして」と命令
                        await client.GetAsync("http://localhost:50080/clear");
                    }
                }
                catch { }
            });
        }

        /// <summary>
        /// After cancellation the send loop stops taking jobs, and anything still queued is not
        /// sent.
        /// </summary>
        public void Dispose() { _cts.Cancel(); _cts.Dispose(); }

        /// <summary>
        /// Example: "待って…＠home!" becomes "待って。アットhome". The "…" turns into "。", the full-width "＠"
        /// becomes a word, and the ASCII "!" is outside the allowed set. In .NET, \w matches
        /// letters and digits of any script, so those survive too.
        /// </summary>
        private string PrepareTextForSpeech(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";

            // ユーザー指定の置換（長音系）
            string s = text.Replace("－", "ー").Replace("…", "。");

            // メール記号など
            s = s.Replace("＠", "アット");

            // 許可文字以外を削る (英数字、ひらがな、カタカナ、基本的な記号、句読点)
            return Regex.Replace(s, @"[^\w\sぁ-んァ-ヶ亜-熙々ー。、！？]", "");
        }

        // 送信ジョブの定義
        private class SpeakJob
        {
            /// <summary>
            /// Holds one queued request as Speak received it, except that the message is already
            /// cleaned.
            /// </summary>
            public string Message { get; set; } = string.Empty;// プロパティは必ず初期化する
            public int Speed { get; set; }
            public int Pitch { get; set; }
            public int Volume { get; set; }
            public string VoiceName { get; set; } = string.Empty;
        }
    }
}
