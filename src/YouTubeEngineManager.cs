/*
 * Runs an external chat-engine process with redirected output and forwards each non-empty stdout
 * and stderr line through events. Start first calls Stop, then on a thread-pool task checks the
 * file, launches the process and polls every 100 ms until the process exits or the run's token is
 * cancelled. Stop cancels that token and also kills the process tree directly. Both share
 * _engineProcess. A run clears it and raises OnExited only while it is still the current process
 * and was not cancelled, so a replaced or stopped run ends quietly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BelleNo
{
    public class YouTubeEngineManager
    {
        /// <summary>
        /// These events fire on the background task or the process's output-reader threads, not on
        /// the thread that called Start.
        /// </summary>
        public event Action<string>? OnDataReceived;
        public event Action<string>? OnErrorReceived;
        public event Action? OnExited;
        public event Action<string>? OnInternalError;
        public event Action<string, AppConstants.LogType>? OnLogRequest;

        private Process? _engineProcess;
        private CancellationTokenSource? _cts;

        public void Start(string fileName, string arguments)
        {
            // Stopping first cancels the previous run's token and kills its process before a new
            // one is stored.
            Stop();

            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            Task.Run(() =>
            {
                // Only names ending in ".exe" (case-sensitive) are checked for existence. Any
                // other name goes straight to Process.Start, whose failure is reported by the
                // catch below.
                if (fileName.EndsWith(".exe") && !File.Exists(fileName))
                {
                    OnInternalError?.Invoke("ENGINE_NOT_FOUND");
                    return;
                }

                var startInfo = new ProcessStartInfo
                {
                    FileName = fileName,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    StandardOutputEncoding = Encoding.UTF8
                };

                var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
                // The process is stored before it starts, so a Stop issued during launch can still
                // find it.
                _engineProcess = process;

                process.OutputDataReceived += (s, ev) => { if (!string.IsNullOrEmpty(ev.Data)) OnDataReceived?.Invoke(ev.Data); };
                process.ErrorDataReceived += (s, ev) => { if (!string.IsNullOrEmpty(ev.Data)) OnErrorReceived?.Invoke(ev.Data); };

                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    // A failed start is reported, and the process is released and cleared like
                    // an ended run.
                    if (_engineProcess == process) _engineProcess = null;
                    process.Dispose();
                    OnLogRequest?.Invoke(string.Format(AppMessages.ErrorEngineLaunch, "YouTube", ex.Message), AppConstants.LogType.Error);
                    OnInternalError?.Invoke(ex.Message);
                    return;
                }
                OnLogRequest?.Invoke(string.Format(AppMessages.LogEngineStarted, "YouTube"), AppConstants.LogType.Success);
                // Asynchronous reading begins only after a successful start; the line handlers
                // were attached beforehand.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                try
                {
                    while (true)
                    {
                        // Polling instead of blocking on exit lets a cancellation reach Kill
                        // within about 100 ms.
                        if (process.HasExited) break;
                        if (token.IsCancellationRequested)
                        {
                            if (process.HasExited) break;
                            // Kill(true) ends the whole process tree, including any child
                            // processes, not just the direct process.
                            process.Kill(true);
                            break;
                        }
                        Thread.Sleep(100);
                    }
                }
                catch (Exception) { }
                finally
                {
                    // Waits up to 2 seconds for the killed process to finish before disposing it;
                    // errors are ignored because disposal follows regardless.
                    try { if (!process.HasExited) process.WaitForExit(2000); } catch { }
                    process.Dispose();

                    // If a newer Start has replaced _engineProcess, this run leaves it alone.
                    // OnExited then fires only when the process ended without a cancellation.
                    if (_engineProcess == process)
                    {
                        _engineProcess = null;
                        if (!token.IsCancellationRequested)
                        {
                            OnExited?.Invoke();
                        }
                    }
                }
            }, token);
        }

        public void Stop()
        {
            _cts?.Cancel();
            // Kills directly as well as cancelling, so shutdown does not wait for the polling
            // loop. The run's task may clear or dispose the process meanwhile, or may not have
            // started it yet, so it is read once and checked inside the try.
            var process = _engineProcess;
            if (process != null)
            {
                try
                {
                    if (!process.HasExited)
                    {
                        process.Kill(true);
                        // This is logged only when a live process was actually killed.
                        OnLogRequest?.Invoke(string.Format(AppMessages.LogEngineStopped, "YouTube"), AppConstants.LogType.Success);
                    }
                }
                catch (Exception) { }
            }
            _engineProcess = null;
            // The source is disposed after cancelling, and the next Start creates a fresh one.
            _cts?.Dispose();
            _cts = null;
        }
    }
}
