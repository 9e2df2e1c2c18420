/*
 * Runs the overlay: it starts the engine process for a video ID, turns each JSON line the engine
 * prints into a ChatItem, and shows chats and log rows in a ListBox capped at MaxChatCount. Engine
 * callbacks arrive off the UI thread, so list and text changes are posted through
 * Dispatcher.BeginInvoke. Chat authors are looked up in UserDatabase for a nickname before display
 * and speech. The speech programs started here are kept as Process objects so that closing the
 * window can kill them.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace BelleNo
{
    /// <summary>
    /// The overlay: connects to a live chat through the engine, shows chats and log rows, reads chats
    /// aloud, and starts or stops the speech programs.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Files are resolved beside the executable, not in the working directory.
        /// </summary>
        private static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string SettingsPath = Path.Combine(BaseDir, AppConstants.SettingsFileName);
        private static readonly CultureInfo Japanese = CultureInfo.GetCultureInfo("ja-JP");

        /// <summary>
        /// Replaced when the window loads and when the settings dialog is cancelled; speech reads
        /// it from the engine thread through a local copy.
        /// </summary>
        private AppSettings _settings = new AppSettings();
        private readonly UserDatabase _database = new UserDatabase(Path.Combine(BaseDir, AppConstants.DatabaseFileName));
        private readonly BouyomiChanClient _bouyomiClient = new BouyomiChanClient();
        private readonly YouTubeEngineManager _engine = new YouTubeEngineManager();
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so UpdateClock can set the header text
        /// directly.
        /// </summary>
        private readonly DispatcherTimer _clock = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private Process? _bouyomiProcess;
        private Process? _voicevoxProcess;
        private bool _connected;

        public MainWindow()
        {
            InitializeComponent();

            _engine.OnLogRequest += AddSystemLog;
            _engine.OnDataReceived += HandleEngineLine;
            _engine.OnErrorReceived += line => AddSystemLog(line, AppConstants.LogType.Error);
            _engine.OnInternalError += error =>
            {
                // Only ENGINE_NOT_FOUND gets its own message, but every internal error resets the
                // button to Connect.
                if (error == "ENGINE_NOT_FOUND") AddSystemLog(AppMessages.ErrorYoutubeEngineNotFound, AppConstants.LogType.Error);
                // SetConnected changes the button, so it is posted to the UI thread.
                Dispatcher.BeginInvoke(() => SetConnected(false));
            };
            _engine.OnExited += () =>
            {
                AddSystemLog(string.Format(AppMessages.LogEngineUnexpectedExit, "YouTube"), AppConstants.LogType.Error);
                Dispatcher.BeginInvoke(() => SetConnected(false));
            };
            _clock.Tick += (s, e) => UpdateClock();
        }

        /// <summary>
        /// Gives other code the same database instance that HandleEngineLine reads nicknames from.
        /// </summary>
        public UserDatabase GetDatabase() => _database;

        /// <summary>
        /// Adds a log row to the chat list; callers may be on any thread.
        /// </summary>
        public void AddSystemLog(string message, AppConstants.LogType type)
        {
            // The log kind maps to a row type (Success shows as Status); the item is built on the
            // calling thread and only the list change is posted.
            var item = new ChatItem
            {
                Type = type switch
                {
                    AppConstants.LogType.Error => ChatItem.ChatMsgType.Error,
                    AppConstants.LogType.Success => ChatItem.ChatMsgType.Status,
                    _ => ChatItem.ChatMsgType.Info
                },
                LogMessage = message
            };
            Dispatcher.BeginInvoke(() => AddItem(item));
        }

        // ------------------------------------------------------------------
        // --- 起動・終了 ---
        // ------------------------------------------------------------------
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Settings are loaded before anything reads them; SetConnected(false) sets the
            // button's starting text.
            _settings = LoadSettings();
            SetConnected(false);
            ApplyDisplaySettings();
            UpdateClock();
            _clock.Start();

            // Bouyomi-chan is started on a worker thread and awaited, so its start finishes before
            // VOICEVOX is started on the UI thread.
            if (_settings.BouyomiEnable) await StartBouyomiChan();
            if (_settings.VoicevoxEnable) StartVoicevox();
        }

        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            // The speech client is disposed last, after the program it talks to has been stopped.
            _clock.Stop();
            _engine.Stop();
            StopBouyomiChan();
            StopVoicevox();
            _bouyomiClient.Dispose();
        }

        private AppSettings LoadSettings()
        {
            // A missing file yields defaults with an info log; a file that fails to parse, or
            // holds JSON null, shows a warning and also yields defaults.
            if (!File.Exists(SettingsPath))
            {
                AddSystemLog(AppMessages.LogSettingsNotFound, AppConstants.LogType.Info);
                return new AppSettings();
            }
            try
            {
                var settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath)) ?? throw new JsonException();
                AddSystemLog(AppMessages.LogSettingsFound, AppConstants.LogType.Success);
                return settings;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(AppMessages.ErrorSettingsLoad, ex.Message), AppMessages.DialogLoadErrorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return new AppSettings();
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets the live settings object, so the clone taken first is what a cancel
            // restores; OnSettingsChanged lets the dialog redraw the overlay while it is open.
            var backup = _settings.Clone();
            var window = new SettingWindow(_settings, _bouyomiClient) { Owner = this };
            window.OnSettingsChanged = ApplyDisplaySettings;

            if (window.ShowDialog() == true)
            {
                try
                {
                    // Only an accepted dialog writes the file, indented; if the write fails it is
                    // logged and the in-memory settings stay in use.
                    File.WriteAllText(SettingsPath, JsonSerializer.Serialize(_settings, new JsonSerializerOptions { WriteIndented = true }));
                    AddSystemLog(AppMessages.LogSettingsSaved, AppConstants.LogType.Success);
                }
                catch (Exception ex)
                {
                    AddSystemLog(string.Format(AppMessages.ErrorSettingsSave, ex.Message), AppConstants.LogType.Error);
                }
            }
            else
            {
                // Swaps back to the clone and redraws so the overlay matches the restored values.
                _settings = backup;
                ApplyDisplaySettings();
            }
        }

        // ------------------------------------------------------------------
        // --- 外部プログラム（棒読みちゃん・VOICEVOX） ---
        // ------------------------------------------------------------------
        public async Task StartBouyomiChan()
        {
            // The path is read on the UI thread before the hand-off; StartProgram logs through
            // AddSystemLog, which may be called from any thread.
            string path = _settings.BouyomiPath;
            _bouyomiProcess = await Task.Run(() => StartProgram(path, AppMessages.LogBouyomiAutoStarted, AppMessages.ErrorBouyomiStart));
        }

        /// <summary>
        /// ref lets StopProgram clear the field after it disposes the process.
        /// </summary>
        public void StopBouyomiChan() =>
            StopProgram(ref _bouyomiProcess, AppMessages.LogBouyomiStopped, AppMessages.ErrorBouyomiStop);

        public void StartVoicevox() =>
            _voicevoxProcess = StartProgram(_settings.VoicevoxPath, string.Format(AppMessages.LogAutoStart, AppMessages.DisplayNameVoicevox), AppMessages.ErrorVoicevoxStart);

        public void StopVoicevox() =>
            StopProgram(ref _voicevoxProcess, string.Format(AppMessages.LogProcessStopped, AppMessages.DisplayNameVoicevox), AppMessages.ErrorVoicevoxStop);

        private Process? StartProgram(string path, string startedLog, string errorFormat)
        {
            try
            {
                // Shell execute lets the path be any file the shell can open; the working
                // directory is the program's own folder, or empty when the path has none.
                var process = Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, WorkingDirectory = Path.GetDirectoryName(path) ?? "" });
                AddSystemLog(startedLog, AppConstants.LogType.Success);
                return process;
            }
            catch (Exception ex)
            {
                AddSystemLog(string.Format(errorFormat, ex.Message), AppConstants.LogType.Error);
                return null;
            }
        }

        /// <summary>Kills a program that this app started; one it did not start is left alone.</summary>
        private void StopProgram(ref Process? process, string stoppedLog, string errorFormat)
        {
            // Null means nothing was started here or it was already stopped, so nothing is logged.
            if (process is null) return;
            try
            {
                // Kill(true) also ends the program's child processes; a program that has already
                // exited is only logged as stopped.
                if (!process.HasExited) process.Kill(true);
                AddSystemLog(stoppedLog, AppConstants.LogType.Success);
            }
            catch (Exception ex)
            {
                AddSystemLog(string.Format(errorFormat, ex.Message), AppConstants.LogType.Error);
            }
            finally
            {
                // Runs even after a failed kill, so the field is always cleared and a later stop
                // call does nothing.
                process.Dispose();
                process = null;
            }
        }

        // ------------------------------------------------------------------
        // --- 接続・チャット受信 ---
        // ------------------------------------------------------------------
        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            if (_connected)
            {
                _engine.Stop();
                AddSystemLog(AppMessages.LogConnectEnded, AppConstants.LogType.Info);
                SetConnected(false);
                return;
            }

            string videoId = TextVideoId.Text.Trim();
            if (videoId.Length == 0)
            {
                AddSystemLog(AppMessages.ErrorYoutubeVideoIdEmpty, AppConstants.LogType.Error);
                return;
            }
            // Quoted so the ID reaches the engine as one argument.
            _engine.Start(Path.Combine(BaseDir, AppConstants.YouTubeEngineFileName), $"\"{videoId}\"");
            AddSystemLog(AppMessages.LogConnectStarted, AppConstants.LogType.Info);
            // The button switches to Disconnect at once; an engine exit or internal error switches
            // it back through the constructor's handlers.
            SetConnected(true);
        }

        /// <summary>
        /// One engine JSON line, on the engine's output thread.
        /// </summary>
        private void HandleEngineLine(string line)
        {
            ChatItem? item;
            try
            {
                // Deserialize returns null for a line holding JSON null, and that line is dropped
                // without a log.
                item = JsonSerializer.Deserialize<ChatItem>(line);
            }
            catch (JsonException ex)
            {
                AddSystemLog(string.Format(AppMessages.LogDataParsingError, ex.Message), AppConstants.LogType.Error);
                return;
            }
            if (item is null) return;

            switch (item.Type)
            {
                case ChatItem.ChatMsgType.Chat:
                    // The same key that ChatUiHelper.ShowNicknameDialog saves under.
                    string friendlyName = _database.GetFriendlyName(item.StreamPlatform.ToString(), item.RowAuthorName);
                    // An empty result means no nickname is stored, so the item keeps its
                    // FriendlyName from the engine.
                    if (friendlyName.Length > 0) item.FriendlyName = friendlyName;
                    // The database lookup runs on the engine thread; only the list change goes to
                    // the UI thread, and speech is sent from the engine thread.
                    Dispatcher.BeginInvoke(() => AddItem(item));
                    SpeakChat(item);
                    break;
                case ChatItem.ChatMsgType.Stats:
                    // Stats lines update the header counters and add no row.
                    Dispatcher.BeginInvoke(() =>
                    {
                        TxtViewerCount.Text = item.ViewerCount;
                        TxtLikeCount.Text = item.LikeCount;
                    });
                    break;
                default:
                    // Every other type is shown as a log row built from its LogMessage.
                    Dispatcher.BeginInvoke(() => AddItem(item));
                    break;
            }
        }

        private void SpeakChat(ChatItem item)
        {
            // Reads _settings once, so a swap on the UI thread during this call can't mix values
            // from two settings objects.
            var settings = _settings;
            if (!settings.BouyomiEnable || string.IsNullOrEmpty(item.RowMessage)) return;
            try
            {
                // With the default format "{0}さん、{1}", the name Taro and the message hi give
                // "Taroさん、hi"; a format with {2} throws FormatException, which is logged.
                string text = string.Format(settings.BouyomiFormat, ShownName(item), item.RowMessage);
                // Cut to BouyomiMaxLength UTF-16 characters: with 50, a 70-character text keeps
                // its first 50.
                if (text.Length > settings.BouyomiMaxLength) text = text.Substring(0, settings.BouyomiMaxLength);
                _bouyomiClient.Speak(text, settings.BouyomiSpeed, settings.BouyomiPitch, settings.BouyomiVolume, settings.BouyomiVoiceName);
            }
            catch (FormatException ex)
            {
                AddSystemLog(string.Format(AppMessages.ErrorBouyomiSpeech, ex.Message), AppConstants.LogType.Error);
            }
        }

        /// <summary>
        /// Opens the chat's details in a small window that closes when it loses focus, unless its Tag
        /// is true (the nickname dialog is open).
        /// </summary>
        private void OpenDetails(ChatItem item)
        {
            // The flag on the item stops a second click from opening a second window for the same
            // chat.
            if (item.IsDetailOpening) return;
            item.IsDetailOpening = true;

            var window = new Window
            {
                Owner = this,
                Title = ShownName(item),
                Content = new ChatEventDetailsWindow(item),
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 480,
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // Closing the window also deactivates it; the flag stops Deactivated from calling
            // Close on a window that is already closing.
            bool closing = false;
            window.Closing += (s, e) => closing = true;
            window.Deactivated += (s, e) => { if (!closing && window.Tag is not true) window.Close(); };
            // Reset on close so the same chat can be opened again.
            window.Closed += (s, e) => item.IsDetailOpening = false;
            window.Show();
        }

        // ------------------------------------------------------------------
        // --- 表示 ---
        // ------------------------------------------------------------------
        private void SetConnected(bool connected)
        {
            _connected = connected;
            BtnConnect.Content = connected ? AppMessages.UiBtnDisconnect : AppMessages.UiBtnConnect;
        }

        private void UpdateClock()
        {
            var now = DateTime.Now;
            // "ddd" gives the abbreviated day name in Japanese; "HH" is the 24-hour hour.
            TxtDate.Text = now.ToString("yyyy/MM/dd (ddd)", Japanese);
            TxtClock.Text = now.ToString("HH:mm:ss", Japanese);
        }

        /// <summary>
        /// The overlay's redraw: applies the display settings to the header and the list, and
        /// rebuilds every row.
        /// </summary>
        private void ApplyDisplaySettings()
        {
            // Cloned so setting Opacity works on a copy whatever state the converted brush is in;
            // ChatOpacity 6 gives 0.6, on top of the colour's own alpha.
            var background = ((Brush)new BrushConverter().ConvertFromString(_settings.ChatBgColor)!).Clone();
            background.Opacity = _settings.ChatOpacity / 10.0;
            background.Freeze();
            ChatList.Background = background;
            TxtDate.Visibility = _settings.ShowHeaderDate ? Visibility.Visible : Visibility.Collapsed;
            TxtClock.Visibility = _settings.ShowHeaderClock ? Visibility.Visible : Visibility.Collapsed;

            // Rows carry their ChatItem in Tag, so the list is rebuilt from the items; TakeLast
            // also applies a lowered limit, so 500 rows with a new MaxChatCount of 300 keep the
            // newest 300.
            var items = ChatList.Items.Cast<ListBoxItem>().Select(row => (ChatItem)row.Tag).TakeLast(_settings.MaxChatCount).ToList();
            ChatList.Items.Clear();
            foreach (var item in items) ChatList.Items.Add(BuildRow(item));
        }

        private ListBoxItem BuildRow(ChatItem item)
        {
            // Font, size and line height are read from settings each time a row is built, so
            // existing rows change only when rebuilt; LineHeight "1.5" at size 16 gives 24.
            var text = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                FontFamily = new FontFamily(_settings.ChatFont),
                FontSize = _settings.ChatFontSize,
                LineHeight = _settings.ChatFontSize * double.Parse(_settings.LineHeight, CultureInfo.InvariantCulture),
                Foreground = _settings.YouTubeMessageBrushColor
            };
            var row = new ListBoxItem { Content = text, Tag = item };

            // Log rows are plain text, red for errors and grey otherwise, and get no click
            // handler.
            if (item.Type != ChatItem.ChatMsgType.Chat)
            {
                text.Text = item.LogMessage;
                text.Foreground = item.Type == ChatItem.ChatMsgType.Error ? Brushes.IndianRed : Brushes.LightGray;
                return row;
            }

            // "s64" draws the icon at 64 pixels.
            if (Uri.TryCreate(item.RowAuthorImageUrl, UriKind.Absolute, out var iconUri) && int.TryParse(_settings.YouTubeIconSize.Substring(1), out int iconSize))
            {
                // The icon is an inline image sized from the option; a URL that isn't absolute, or
                // an option without a number after its first letter, leaves the icon out.
                var icon = new Image { Source = new BitmapImage(iconUri), Width = iconSize, Height = iconSize, Margin = new Thickness(0, 0, 4, 0) };
                text.Inlines.Add(new InlineUIContainer(icon) { BaselineAlignment = BaselineAlignment.Center });
            }
            // Row order: icon, time, name in bold with the user colour, amount if any, then the
            // message.
            if (_settings.ShowTimestamp) text.Inlines.Add(new Run(item.RowDateTime + " "));
            text.Inlines.Add(new Run(ShownName(item) + " ") { Foreground = _settings.YouTubeGeneralUserBrushColor, FontWeight = FontWeights.Bold });
            if (!string.IsNullOrEmpty(item.RowAmountString)) text.Inlines.Add(new Run(item.RowAmountString + " ") { FontWeight = FontWeights.Bold });
            text.Inlines.Add(new Run(item.RowMessage));

            row.PreviewMouseLeftButtonUp += (s, e) => OpenDetails(item);
            return row;
        }

        private void AddItem(ChatItem item)
        {
            var row = BuildRow(item);
            // After adding, the oldest rows are removed until the count is within MaxChatCount,
            // then the new row is scrolled into view.
            ChatList.Items.Add(row);
            while (ChatList.Items.Count > _settings.MaxChatCount) ChatList.Items.RemoveAt(0);
            ChatList.ScrollIntoView(row);
        }

        /// <summary>
        /// A null or empty nickname falls back to the author's name from the chat.
        /// </summary>
        private static string ShownName(ChatItem item) =>
            string.IsNullOrEmpty(item.FriendlyName) ? item.RowAuthorName : item.FriendlyName;
    }
}
