/*
 * Edits a shared AppSettings object in place from a settings dialog and reports changes to the
 * owner through OnSettingsChanged, so the overlay can redraw while the window is still open.
 * Control handlers read values from the controls, check combo choices against the option arrays in
 * AppSettings, and start or stop the two engine processes through the owning MainWindow. The
 * voice-name list is filled asynchronously from BouyomiChanClient. Two flags gate the handlers:
 * _isInitialized drops to false during construction and programmatic resets, and _isUpdatingUI
 * rises while code moves a control, so those moves are not written back. The window itself only
 * sets DialogResult, and license status is polled every second while it is shown.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;

namespace BelleNo
{
    /// <summary>
    /// 設定管理ウィンドウのコードビハインドクラスです。
    /// チャット表示、棒読みちゃん連携、VOICEVOX連携、ライセンス認証、ヘルプ等の設定を管理します。
    /// </summary>
    [SupportedOSPlatform("windows7.0")]
    public partial class SettingWindow : Window
    {
        // ------------------------------------------------------------------
        // --- フィールド・プロパティ ---
        // ------------------------------------------------------------------
        private bool _isUpdatingUI = false;
        /// <summary>
        /// Every guarded handler returns early while this is false. Reset methods lower it around
        /// their own control changes so the events those changes raise are ignored, then set it
        /// back to true unconditionally.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// The caller's instance, not a copy, so every write here is visible to the owner at once.
        /// Only the two-argument constructor assigns it.
        /// </summary>
        private AppSettings _settings;
        /// <summary>
        /// Deep copy taken by Clone before any edit is made through this window.
        /// </summary>
        private AppSettings _settingsBackup;
        /// <summary>
        /// Shared by the restart delays in UpdateBouyomiProcess and by voice-list loads. A new
        /// restart cancels and disposes the previous source, which also cancels any load still
        /// using its token.
        /// </summary>
        private CancellationTokenSource? _bouyomiLoadCts;

        /// <summary>
        /// Fetches the voice list and is stopped when the feature is turned off.
        /// </summary>
        private readonly BouyomiChanClient _bouyomiClient;

        /// <summary>
        /// 棒読みちゃんの声色リストを格納するバインディング用コレクション
        /// </summary>
        public ObservableCollection<string> BouyomiVoiceList { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Invoked by NotifySettingsChanged after an accepted change. When null, changes are still
        /// written to _settings but nobody is told.
        /// </summary>
        public Action? OnSettingsChanged { get; set; }

        // ------------------------------------------------------------------
        // --- 初期化・ライフサイクル ---
        // ------------------------------------------------------------------
        /// <summary>
        /// MainWindow から呼び出される専用コンストラクタです。
        /// 設定データとクライアントを直接受け取って UI を初期化します。
        /// </summary>
        public SettingWindow(AppSettings settings, BouyomiChanClient bouyomiClient)
        {
            // InitializeComponent must run first because every line below touches named controls.
            InitializeComponent();

            // Kept as a reference, so edits made later in this window land directly in the
            // caller's settings.
            _settings = settings;
            _bouyomiClient = bouyomiClient;

            // ディープコピーして現在の設定を保存
            _settingsBackup = settings.Clone();

            // コードビハインド内で明示的に DataContext (ViewModel) を割り当てる
            this.DataContext = this._settings;

            // 声質リストの紐付け
            ComboBouyomiVoiceName.ItemsSource = BouyomiVoiceList;

            // 起動時は常に無効化しておき、リスト取得成功後に UI が操作可能になるように厳密にコントロール
            ComboBouyomiVoiceName.IsEnabled = false;

            // Needs ItemsSource assigned above, or it returns without doing anything. Its finally
            // block sets _isInitialized to true, so guarded handlers are live from here.
            // ApplySettingsToUI then mutes them again, but only for its own duration.
            SelectCurrentVoice();

            // Fills every control from _settings. Control events raised by this are muted inside
            // the method.
            ApplySettingsToUI();

            // The list is fetched only when the feature is already enabled. Otherwise the combo
            // keeps an empty list and stays disabled.
            if (_settings.BouyomiEnable)
            {
                // Not awaited, so construction finishes before the list arrives. No cancellation
                // source exists yet, so the fetch runs with CancellationToken.None.
                _ = UpdateVoiceListAsync();
            }
            // Set only after the fire-and-forget fetch has started. The list update itself runs
            // later under _isSyncingVoiceList.
            _isInitialized = true;
        }

        /// <summary>
        /// 呼び出し元指定なしのコンストラクタです。
        /// </summary>
        public SettingWindow()
        {
            // Builds the controls and binds the voice list only. _settings, _bouyomiClient and
            // _isInitialized keep their default values, so handlers that check the flag first
            // return early.
            InitializeComponent();

            // Bound here as well, so SelectCurrentVoice would find the collection if it were
            // called on this path.
            ComboBouyomiVoiceName.ItemsSource = BouyomiVoiceList;
        }

        /// <summary>
        /// ウィンドウロード時にライセンス認証状態チェック
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshes the license display once before the timer exists. At that point the Stop
            // calls inside UpdateLicenseUI do nothing because _trialTimer is still null.
            UpdateLicenseUI();

            // ウィンドウ表示中にトライアル残り時間をリアルタイム更新
            _trialTimer = new DispatcherTimer();
            // One-second ticks let a trial countdown update live. If the status is already
            // Licensed, the first tick after one second stops the timer again.
            _trialTimer.Interval = TimeSpan.FromSeconds(1);
            // Each tick re-reads the status from the owner's database on the UI thread.
            _trialTimer.Tick += (s, ev) => UpdateLicenseUI();
            // Runs until UpdateLicenseUI sees Licensed or Expired, or until the window closes.
            _trialTimer.Start();
        }

        // ------------------------------------------------------------------
        // --- ビュー制御、UI更新、書き込み ---
        // ------------------------------------------------------------------
        /// <summary>
        /// 指定された設定値に基づいて、各UI要素（テキストボックスやチェックボックス等）の表示を更新します。
        /// </summary>
        private void ApplySettingsToUI()
        {
            // The handlers stay muted while the controls are set, so no half-set value is written back.
            bool wasInitialized = _isInitialized;
            // The previous value is saved first so the method can be called from a muted reset
            // without turning the handlers back on.
            _isInitialized = false;
            try
            {
                // Each combo gets its option array before SetComboValue runs, because matching is
                // done against the current Items.
                ComboMaxCount.ItemsSource = AppSettings.MaxCountOptions;
                // SetComboValue raises _isUpdatingUI while it selects, so Combo_SelectionChanged
                // does not validate and write the value back.
                SetComboValue(ComboMaxCount, _settings.MaxChatCount);
                ComboFont.ItemsSource = AppSettings.FontOptions;
                SetComboValue(ComboFont, _settings.ChatFont);
                ComboFontSize.ItemsSource = AppSettings.FontSizeOptions;
                SetComboValue(ComboFontSize, _settings.ChatFontSize);
                ComboLineHeight.ItemsSource = AppSettings.LineHeightOptions;
                SetComboValue(ComboLineHeight, _settings.LineHeight);
                ComboOpacity.ItemsSource = AppSettings.OpacityOptions;
                SetComboValue(ComboOpacity, _settings.ChatOpacity);
                ComboIconSize.ItemsSource = AppSettings.YouTubeIconSizeOptions;
                SetComboValue(ComboIconSize, _settings.YouTubeIconSize);
                ComboBouyomiMaxLength.ItemsSource = AppConstants.BouyomiMaxLengthOptions;
                // The length options come from AppConstants, not AppSettings, matching the array
                // that ValidateInt checks in Combo_SelectionChanged.
                SetComboValue(ComboBouyomiMaxLength, _settings.BouyomiMaxLength);

                CheckShowTimestamp.IsChecked = _settings.ShowTimestamp;
                CheckShowHeaderDate.IsChecked = _settings.ShowHeaderDate;
                CheckShowHeaderClock.IsChecked = _settings.ShowHeaderClock;
                // Setting IsChecked here raises the checkbox events, but they return at the
                // _isInitialized guard, so no process is started or stopped.
                CheckBouyomiEnable.IsChecked = _settings.BouyomiEnable;
                CheckVoicevoxEnable.IsChecked = _settings.VoicevoxEnable;
                TextBouyomiPath.Text = _settings.BouyomiPath;
                TextVoicevoxPath.Text = _settings.VoicevoxPath;
                // Slider values are ints in settings and doubles on the control.
                // Slider_ValueChanged rounds them back when the user moves the slider.
                SliderBouyomiVol.Value = _settings.BouyomiVolume;
                SliderBouyomiSpeed.Value = _settings.BouyomiSpeed;
                SliderBouyomiPitch.Value = _settings.BouyomiPitch;
                TextBouyomiFormat.Text = _settings.BouyomiFormat;
                // Only the border reflects the colour. A string that cannot be parsed leaves the
                // border as it is.
                UpdateColorButtonBorder(_settings.ChatBgColor);
            }
            finally
            {
                // Restores rather than forces true, so an outer reset that lowered the flag keeps
                // it lowered.
                _isInitialized = wasInitialized;
            }
        }

        /// <summary>
        /// 指定された入力文字列が有効な選択肢（整数）リストに含まれるか検証します。含まれない場合はデフォルト値を返します。
        /// </summary>
        /// <param name="input">検証対象の入力文字列</param>
        /// <param name="validOptions">有効な選択肢として許可される整数の配列</param>
        /// <param name="defaultValue">無効な入力時に使用するデフォルト値</param>
        /// <returns>入力が有効な場合は変換された整数値、無効な場合はデフォルト値</returns>
        private int ValidateInt(string input, int[] validOptions, int defaultValue)
        {
            // Both a parse failure and a number outside the list fall back. For example, "500" in
            // the list returns 500, while "abc" or an unlisted "123" returns defaultValue.
            if (int.TryParse(input, out int val))
            {
                // The default value is returned as given, without checking that it is itself in
                // validOptions.
                if (validOptions.Contains(val)) return val;
            }
            return defaultValue;
        }

        /// <summary>
        /// 指定された入力文字列が有効な文字列選択肢リストに含まれるかを検証します。含まれない場合はデフォルト値を返します。
        /// </summary>
        /// <param name="input">検証対象の入力文字列</param>
        /// <param name="validOptions">有効な選択肢として許可される文字列の配列</param>
        /// <param name="defaultValue">無効な入力時に使用するデフォルト値（フォールバック）</param>
        /// <returns>入力が有効な場合は入力文字列、無効な場合はデフォルト値</returns>
        private string ValidateString(string input, string[] validOptions, string defaultValue)
        {
            // Null, empty or whitespace-only input goes straight to the default.
            if (string.IsNullOrWhiteSpace(input)) return defaultValue;
            // The comparison is exact and case-sensitive, so "s64" and "S64" are different values.
            return validOptions.Contains(input) ? input : defaultValue;
        }

        /// <summary>
        /// 指定された実行ファイルパスが存在するかを検証し、存在しない場合は警告メッセージを表示します。
        /// </summary>
        /// <param name="path">検証対象の実行ファイルパス</param>
        /// <param name="displayName">ユーザーに表示する対象の名称（例：「棒読みちゃん」）</param>
        /// <returns>パスが存在する場合は <c>true</c>、存在しない場合は <c>false</c></returns>
        private bool ValidateExePath(string path, string displayName)
        {
            // Surrounding spaces and double quotes are removed first, so a path pasted as
            // "C:\x\a.exe" with quotes is checked without them.
            string cleanPath = path.Trim().Trim('"');
            // Shows a warning and returns false for an empty result or a file that does not exist.
            if (string.IsNullOrWhiteSpace(cleanPath) || !File.Exists(cleanPath))
            {
                MessageBox.Show($"{displayName}: 指定されたパスにファイルが見つかりません。", "入力エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 画面の入力内容を検証して設定データに反映します。
        /// </summary>
        private void UpdateSettingsFromUI()
        {
            // Math.Round uses banker's rounding by default, so a slider value of 2.5 becomes 2 and
            // 3.5 becomes 4. Any slider or format change rewrites all four values at once.
            _settings.BouyomiVolume = (int)Math.Round(SliderBouyomiVol.Value);
            _settings.BouyomiSpeed = (int)Math.Round(SliderBouyomiSpeed.Value);
            _settings.BouyomiPitch = (int)Math.Round(SliderBouyomiPitch.Value);
            // The format text is copied as typed, with no validation.
            _settings.BouyomiFormat = TextBouyomiFormat.Text;
        }

        /// <summary>
        /// 設定値が変更された際にオーバーレイウィンドウへ再描画を依頼するコールバックを実行します。
        /// </summary>
        private void NotifySettingsChanged()
        {
            // The single place where the owner is told about a change, used by every handler that
            // accepts one.
            OnSettingsChanged?.Invoke();
        }

        // ------------------------------------------------------------------
        // --- イベントハンドラ ---
        // ------------------------------------------------------------------
        /// <summary>
        /// チェックボックス状態変更時のイベント（表示設定）
        /// </summary>
        private void Check_Changed(object sender, RoutedEventArgs e)
        {
            // All three display checkboxes share this handler, so each call re-reads all three.
            if (!_isInitialized) return;

            // An indeterminate (null) checkbox counts as checked.
            _settings.ShowTimestamp = CheckShowTimestamp.IsChecked ?? true;
            _settings.ShowHeaderDate = CheckShowHeaderDate.IsChecked ?? true;
            _settings.ShowHeaderClock = CheckShowHeaderClock.IsChecked ?? true;

            NotifySettingsChanged();
        }

        /// <summary>
        /// コンボボックスの選択変更時のイベント
        /// </summary>
        private void Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Checked before _isUpdatingUI, so events raised during construction or a reset are
            // dropped first.
            if (!_isInitialized) return;
            // Raised by SetComboValue, which means the selection was set by code and is already
            // taken from _settings.
            if (_isUpdatingUI) return;

            // AddedItems is empty when a selection is cleared, and nothing is written then.
            if (sender is not ComboBox combo || e.AddedItems.Count <= 0) return;
            // Items are compared through ToString, which matches how SetComboValue finds them.
            string selectedText = e.AddedItems[0]?.ToString() ?? "";

            // Dispatch is by the control's x:Name, so a control renamed in XAML falls through to
            // the final return and is ignored.
            if (combo.Name == "ComboMaxCount")
            {
                // Each branch re-validates against the same option array used to fill that combo
                // and uses a fixed fallback when the value is not listed.
                _settings.MaxChatCount = ValidateInt(selectedText, AppSettings.MaxCountOptions, 500);
            }
            else if (combo.Name == "ComboFont")
            {
                _settings.ChatFont = ValidateString(selectedText, AppSettings.FontOptions, "BIZ UDゴシック");
            }
            else if (combo.Name == "ComboFontSize")
            {
                _settings.ChatFontSize = ValidateInt(selectedText, AppSettings.FontSizeOptions, 16);
            }
            else if (combo.Name == "ComboLineHeight")
            {
                _settings.LineHeight = ValidateString(selectedText, AppSettings.LineHeightOptions, "1.2");
            }
            else if (combo.Name == "ComboOpacity")
            {
                _settings.ChatOpacity = ValidateInt(selectedText, AppSettings.OpacityOptions, 10);
            }
            else if (combo.Name == "ComboIconSize")
            {
                _settings.YouTubeIconSize = ValidateString(selectedText, AppSettings.YouTubeIconSizeOptions, "s64");
            }
            else if (combo.Name == "ComboBouyomiMaxLength")
            {
                _settings.BouyomiMaxLength = ValidateInt(selectedText, AppConstants.BouyomiMaxLengthOptions, 50);
            }
            else return;

            NotifySettingsChanged();
        }

        /// <summary>
        /// 棒読みちゃん有効化チェックボックスの状態変更時のイベント
        /// </summary>
        private async void CheckBouyomi_Changed(object sender, RoutedEventArgs e)
        {
            // Muted during construction and during the reset methods that change this checkbox
            // themselves.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;

            // 処理中はこのチェックボックス自身を無効化（ユーザーの追加操作を防ぐ）
            CheckBox? cb = sender as CheckBox;
            // Disabled while the process restart is awaited, to stop a second toggle from starting
            // an overlapping restart.
            if (cb is not null) cb.IsEnabled = false;

            try
            {
                // UpdateBouyomiProcess reads the checkbox again and writes the same value, so this
                // line and that one always agree.
                _settings.BouyomiEnable = CheckBouyomiEnable.IsChecked ?? false;
                // UpdateBouyomiProcess catches its own exceptions, so the finally block below runs
                // after a normal return.
                await UpdateBouyomiProcess();
            }
            finally
            {
                // Re-enabled here even though UpdateBouyomiProcess also re-enables the same
                // checkbox in its own finally block.
                if (cb is not null) cb.IsEnabled = true;
            }
        }

        /// <summary>
        /// 棒読みちゃんのパス選択ボタンのクリック時のイベント
        /// </summary>
        private async void BrowseBouyomiPath_Click(object sender, RoutedEventArgs e)
        {
            // Guarded like the other handlers, so the browse button does nothing until
            // construction has finished.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;

            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "実行ファイル (*.exe)|*.exe|すべてのファイル (*.*)|*.*",
                Title = "棒読みちゃん本体 (BouyomiChan.exe) を選択してください"
            };
            // ShowDialog returns null or false on cancel, and then nothing changes.
            if (dialog.ShowDialog() == true)
            {
                // The chosen file is checked before anything is stored. On failure the warning has
                // already been shown and the old path stays.
                if (!ValidateExePath(dialog.FileName, "棒読みちゃん")) return;

                TextBouyomiPath.Text = dialog.FileName;
                // Stored directly, not through the Trim in UpdateBouyomiProcess, because a dialog
                // path carries no quotes.
                _settings.BouyomiPath = dialog.FileName;

                // A disabled feature only records the new path. A restart happens only when the
                // box is ticked.
                if (CheckBouyomiEnable.IsChecked == true)
                {
                    await UpdateBouyomiProcess();
                }
            }
        }

        /// <summary>
        /// Rebuilds the voice list on the UI thread. A null list leaves just the leading default
        /// entry.
        /// </summary>
        private void UpdateBouyomiVoiceListUI(List<string>? voices)
        {
            // Invoke is synchronous, so the caller resumes only after the collection and selection
            // have been rebuilt.
            Dispatcher.Invoke(() =>
            {
                // While raised, ComboVoicesName_SelectionChanged ignores the selection changes
                // below, and UpdateBouyomiProcess and UpdateVoiceListAsync return early.
                _isSyncingVoiceList = true;
                try
                {
                    // Read from settings, not from the combo, because clearing the collection also
                    // clears the combo's selection.
                    var selectedVoice = _settings.BouyomiVoiceName;

                    // コレクションを破壊せず中身だけ更新
                    BouyomiVoiceList.Clear();
                    // The default entry is always at index 0, which SelectedIndex = 0 below relies
                    // on.
                    BouyomiVoiceList.Add("デフォルト");
                    if (voices is not null)
                    {
                        foreach (var v in voices) BouyomiVoiceList.Add(v);
                    }

                    // A saved name still in the new list is reselected. An empty name, or one the
                    // engine no longer offers, falls back to index 0 without changing the saved
                    // setting.
                    if (!string.IsNullOrEmpty(selectedVoice) && BouyomiVoiceList.Contains(selectedVoice))
                    {
                        ComboBouyomiVoiceName.SelectedItem = selectedVoice;
                    }
                    else
                    {
                        // The muted handler means this fallback is shown but not written to
                        // _settings.
                        ComboBouyomiVoiceName.SelectedIndex = 0;
                    }
                }
                finally
                {
                    // 有効状態に応じて再度 IsEnabled を同期させてから解除
                    ComboBouyomiVoiceName.IsEnabled = _settings.BouyomiEnable;
                    // Cleared last, after IsEnabled is synced, so the list can be rebuilt again by
                    // a later call.
                    _isSyncingVoiceList = false;
                }
            });
        }

        private async void SyncBouyomiProcessWithUI()
        {
            // Checks _settings for null because the parameterless constructor never assigns it.
            if (!_isInitialized || _settings is null) return;
            if (_isUpdatingUI) return;
            // Awaited here, so exceptions from UpdateBouyomiProcess would surface in this async
            // void method. UpdateBouyomiProcess catches its own exceptions.
            await UpdateBouyomiProcess();
        }

        [SupportedOSPlatform("windows")]
        private async Task UpdateBouyomiProcess()
        {
            // Needs the owning MainWindow to start and stop the process. Without one, the method
            // returns before any setting is written or notified.
            if (Owner is not MainWindow mw) return;

            // A voice-list rebuild in progress blocks a restart.
            if (_isSyncingVoiceList) return;

            bool enable = CheckBouyomiEnable.IsChecked == true;
            _settings.BouyomiEnable = enable;
            // The checkbox stays disabled for the whole restart, which can take four seconds or
            // more.
            CheckBouyomiEnable.IsEnabled = false;

            // The wait cursor applies to the whole application until the finally block clears it.
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Cancelling the previous source ends that call's pending delays with
                // OperationCanceledException. It also ends any voice-list load that shares the
                // token.
                _bouyomiLoadCts?.Cancel();
                _bouyomiLoadCts?.Dispose();
                _bouyomiLoadCts = null;

                if (enable)
                {
                    // A new source exists only on the enable path. Disabling leaves
                    // _bouyomiLoadCts null.
                    _bouyomiLoadCts = new CancellationTokenSource();
                    var token = _bouyomiLoadCts.Token;

                    // Read from the text box, not from settings, so a reset that only cleared the
                    // box still takes effect. The trimmed path is saved even when no file exists
                    // there.
                    string path = TextBouyomiPath.Text.Trim().Trim('"');
                    _settings.BouyomiPath = path;

                    // The process is always stopped before a start, so enabling again performs a
                    // full restart. The fixed delays wait for the old process to exit and the new
                    // one to accept calls.
                    mw.StopBouyomiChan();
                    await Task.Delay(3000, token);

                    // When the file is missing, the engine stays stopped but the combo below is
                    // still enabled.
                    if (File.Exists(path))
                    {
                        await mw.StartBouyomiChan();
                        // Start, one second, then the list fetch. From a tick, the list arrives no
                        // sooner than about four seconds later.
                        await Task.Delay(1000, token);

                        // Uses the token from the source created above, so a newer call cancels
                        // this fetch as well.
                        await UpdateVoiceListAsync();
                    }

                    ComboBouyomiVoiceName.IsEnabled = true;
                }
                else
                {
                    // Null-checked here even though the enable path uses the combo without a
                    // check.
                    if (ComboBouyomiVoiceName is not null)
                    {
                        ComboBouyomiVoiceName.IsEnabled = false;
                    }

                    mw.StopBouyomiChan();
                    // Both the process and the client are stopped when the feature is turned off.
                    _bouyomiClient.Stop();
                }
            }
            catch (OperationCanceledException) { /* キャンセル時は何もしない */ }
            catch (Exception) { /* 例外は呼び出し元へ上げない */ }
            finally
            {
                // Restores the state changed before the try block, including after a cancel or an
                // error.
                CheckBouyomiEnable.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }

            // Runs after the finally block on every path that got past the guards, including
            // cancellation.
            NotifySettingsChanged();
        }

        /// <summary>
        /// Raised only inside UpdateBouyomiVoiceListUI. It is cleared there and again in
        /// UpdateVoiceListAsync.
        /// </summary>
        private bool _isSyncingVoiceList = false;

        private async Task UpdateVoiceListAsync()
        {
            // Skips a fetch while another rebuild is still running.
            if (_isSyncingVoiceList) return;
            try
            {
                // Exceptions from the client are not caught here. They reach the caller:
                // UpdateBouyomiProcess swallows them, and the constructor's discarded task leaves
                // them unobserved.
                var list = await _bouyomiClient.GetVoiceListAsync(_bouyomiLoadCts?.Token ?? CancellationToken.None);
                UpdateBouyomiVoiceListUI(list);
            }
            finally
            {
                // Clears the flag even when the fetch throws, so a failed fetch does not block
                // later restarts.
                _isSyncingVoiceList = false;
            }
        }

        // ------------------------------------------------------------------
        // --- VOICEVOXエンジン連携用 ---
        // ------------------------------------------------------------------
        private void CheckVoicevox_Changed(object sender, RoutedEventArgs e)
        {
            // Guarded like the other checkbox handlers, so resets that lower _isInitialized do not
            // trigger a second process update here.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;

            // Marks the routed event handled so it does not travel further up the element tree.
            e.Handled = true; // WPFチェックをすり抜けさせない

            // Raised so that guarded handlers ignore any control event fired during the
            // synchronous process update below.
            _isUpdatingUI = true;
            CheckVoicevoxEnable.IsEnabled = false;

            try
            {
                // Runs synchronously. The start and stop calls on the owner return before the
                // checkbox is re-enabled.
                UpdateVoicevoxProcess();
            }
            finally
            {
                // The finally block restores both the checkbox and the flag even if the owner's
                // start or stop call throws.
                CheckVoicevoxEnable.IsEnabled = true;
                _isUpdatingUI = false;
            }
        }

        private void BrowseVoicevoxPath_Click(object sender, RoutedEventArgs e)
        {
            // Guarded like the other browse handler, so it does nothing until construction has
            // finished.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;

            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = "実行ファイル (*.exe)|*.exe|すべてのファイル (*.*)|*.*",
                Title = "VOICEVOXの実行ファイル(run.exe等)を選択してください"
            };
            // Unlike the other browse handler, no existence check runs here. UpdateVoicevoxProcess
            // only starts the process when File.Exists succeeds.
            if (dialog.ShowDialog() == true)
            {
                // The path is shown in the box, but UpdateVoicevoxProcess saves it to settings
                // only when the feature is enabled.
                TextVoicevoxPath.Text = dialog.FileName;
                // 通常のプロセス反映処理を呼び出す
                UpdateVoicevoxProcess();
            }
        }

        /// <summary>
        /// Syncs the engine process with the checkbox and path box. Like the other process method,
        /// it requires a MainWindow owner.
        /// </summary>
        private void UpdateVoicevoxProcess()
        {
            // Without a MainWindow owner, nothing is written or notified.
            if (Owner is not MainWindow mw) return;

            bool enable = CheckVoicevoxEnable.IsChecked == true;
            // Written from the checkbox, not passed in, so resets must set IsChecked before
            // calling this.
            _settings.VoicevoxEnable = enable;

            if (enable)
            {
                // Quotes and spaces are removed as in the other path handling. An empty box gives
                // an empty path, which File.Exists rejects.
                string path = TextVoicevoxPath.Text.Trim().Trim('"');
                _settings.VoicevoxPath = path;

                // 開始処理
                mw.StopVoicevox();
                // Stop always comes first, so enabling with a missing file leaves the engine
                // stopped.
                if (File.Exists(path))
                {
                    mw.StartVoicevox();
                }
            }
            else
            {
                // 停止処理
                mw.StopVoicevox();
            }

            // Notifies on both the enable and disable paths.
            NotifySettingsChanged();
        }

        /// <summary>
        /// スライダーの値変更時のイベント
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Also fires when code sets Value after initialization. For example,
            // ResetBouyomiVol_Click sets the slider, this handler rewrites the same value, and the
            // reset then notifies a second time.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            // Reads all three sliders and the format box, not only the control that raised the
            // event.
            UpdateSettingsFromUI();
            NotifySettingsChanged();
        }

        /// <summary>
        /// VOICEVOXパス欄を空に戻し、プロセス状態を更新します。
        /// </summary>
        private void ResetVoicevoxPath_Click(object sender, RoutedEventArgs e)
        {
            // Lowered so that text-change and checkbox events raised by the reset are ignored.
            _isInitialized = false;
            try
            {
                // Cleared in settings before the box, then UpdateVoicevoxProcess reads the empty
                // box and saves the same empty path when enabled.
                _settings.VoicevoxPath = "";
                TextVoicevoxPath.Text = _settings.VoicevoxPath;
                // Not guarded by _isInitialized, so the process update still runs with the flag
                // lowered.
                UpdateVoicevoxProcess();
            }
            finally
            {
                // Set to true unconditionally, not restored to its earlier value.
                _isInitialized = true;
            }
        }

        /// <summary>
        /// テキストボックスの変更時のイベント
        /// </summary>
        private void BouyomiFormat_Changed(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke, so the owner is notified once per edit.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            UpdateSettingsFromUI();
            NotifySettingsChanged();
        }

        /// <summary>
        /// 「保存」ボタンクリック時のイベント
        /// </summary>
        private async void Save_Click(object sender, RoutedEventArgs e)
        {
            // WindowはOK/Cancelの意思表示のみに専念させる
            DialogResult = true;
        }

        /// <summary>
        /// 文字色ボタンの枠線を更新します
        /// </summary>
        private void UpdateColorButtonBorder(string hex)
        {
            // ColorConverter accepts forms such as #AARRGGBB, #RRGGBB and named colours. Anything
            // it cannot parse throws and is caught, leaving the border unchanged.
            try
            {
                var color = (Color)ColorConverter.ConvertFromString(hex);
                BtnPickColor.BorderBrush = new SolidColorBrush(color);
                // A fixed 3-pixel border makes the chosen colour visible on the button.
                BtnPickColor.BorderThickness = new Thickness(3);
            }
            catch { }
        }

        /// <summary>
        /// チャット背景色ボタンのクリック時のイベント
        /// </summary>
        private void ChatBgColor_Click(object sender, RoutedEventArgs e)
        {
            // 現在の設定値から色を取得 (例: "#80000000")
            var currentBrush = new BrushConverter().ConvertFromString(_settings.ChatBgColor) as Brush;
            // A null conversion falls back to a transparent brush.
            if (currentBrush is null) currentBrush = Brushes.Transparent;

            // The picker works in RGB only, and OpenColorPicker notifies after this callback runs.
            OpenColorPicker(currentBrush, (newBrush) =>
            {
                // The picked brush is built with FromRgb, so its alpha is 255. A stored
                // "#80000000" becomes an opaque colour such as "#FF000000" after picking.
                _settings.ChatBgColor = newBrush.ToString()!; // "#AARRGGBB" 形式

                // UIの選択枠線の色も更新
                UpdateColorButtonBorder(_settings.ChatBgColor);
            });
        }

        [SupportedOSPlatform("windows")]
        private async void History_Click(object sender, RoutedEventArgs e)
        {
            // Every matching resource is written to disk on each click before the page is opened.
            try
            {
                await ExportResourcesToLocalFolder("GalbeZa_Manuals"); // マニュアルを一時出力
                // Built from the base directory, the same folder ExportResourcesToLocalFolder
                // writes under.
                var manualPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalbeZa_Manuals", "GalbeZa-ChatOverlay_History.html");
                // A missing file after export opens nothing and shows no message.
                if (File.Exists(manualPath))
                {
                    // UseShellExecute lets the shell open the HTML file with its associated
                    // program instead of trying to run it as an executable.
                    Process.Start(new ProcessStartInfo { FileName = manualPath, UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                // Extraction and launch failures are both reported in one message box with the
                // exception text.
                MessageBox.Show("更新履歴の表示に失敗しました。" + "\n" + ex.Message, "エラー");
            }
        }

        [SupportedOSPlatform("windows")]
        private async void Help_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same extraction as History_Click and opens a different page from the
                // same folder.
                await ExportResourcesToLocalFolder("GalbeZa_Manuals"); // マニュアルを一時出力
                var manualPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GalbeZa_Manuals", "GalbeZa-ChatOverlay_Manual.html");
                if (File.Exists(manualPath))
                {
                    Process.Start(new ProcessStartInfo { FileName = manualPath, UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                // The message and title come from AppMessages, unlike the literal strings in
                // History_Click.
                MessageBox.Show(string.Format(AppMessages.ErrorManualLaunch, ex.Message), AppMessages.DialogErrorTitle);
            }
        }

        /// <summary>
        /// Created in Window_Loaded and stopped by UpdateLicenseUI or OnClosed.
        /// </summary>
        private DispatcherTimer? _trialTimer;

        private void ResetCount_Click(object sender, RoutedEventArgs e)
        {
            // Only the change callback runs. This handler does not alter any settings value.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            // The owner redraws from the settings as they currently stand.
            NotifySettingsChanged();
        }

        private void ResetFont_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            NotifySettingsChanged();
        }

        private void ResetSize_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            NotifySettingsChanged();
        }

        private void ResetLineHeight_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            NotifySettingsChanged();
        }

        /// <summary>
        /// 数値から選択肢リストを検索しフォーマットに合わせて一致項目を設定する共通処理。
        /// ユーザー操作以外の再読み込み・バリデーション処理から呼び出すため、
        /// Combo_SelectionChanged の設定再検証・UI再描画が二重に発火しないよう制御する。
        /// </summary>
        private void SetComboValue(ComboBox combo, object? value)
        {
            // A null combo or value leaves the combo untouched.
            if (combo is null || value is null)
            {
                return;
            }

            // ここから先の UI 更新はプログラムによるものなので、
            // Combo_SelectionChanged 側でこのフラグを見てリバリデーションを抑止する。
            _isUpdatingUI = true;
            try
            {

                // double は小数1桁、それ以外は ToString の結果で比較する
                string targetTitle = (value is double doubleValue) ? doubleValue.ToString("F1") : value.ToString() ?? "";

                // Items may be plain option values or ComboBoxItem instances, and both are
                // compared as text.
                foreach (var item in combo.Items)
                {
                    if (item is null)
                    {
                        continue;
                    }

                    // ContentControl（ComboBoxItemの基底クラス）や文字列の両方を柔軟に吸収
                    string itemText = item is ComboBoxItem comboItem ? comboItem.Content?.ToString() ?? "" : item.ToString() ?? "";

                    if (itemText == targetTitle)
                    {
                        combo.SelectedItem = item;
                        // The first match wins and the search stops. The finally block still
                        // clears the flag.
                        return;
                    }
                }

                // リストにハマるアイテムが見つからなかった場合は、直接テキストをセット
                combo.Text = targetTitle;
            }
            finally
            {
                // Cleared to false rather than restored, so nested use would end an outer caller's
                // mute early.
                _isUpdatingUI = false;
            }
        }

        private void ResetOpacity_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            NotifySettingsChanged();
        }

        private void ResetChatBgColor_Click(object sender, RoutedEventArgs e)
        {
            // Guarded like the other reset handlers, so it does nothing during construction or
            // another reset.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            // Writes the default colour and refreshes the button border.
            _settings.ChatBgColor = "#80000000";

            // The border is refreshed before notifying, so the button and the overlay change
            // together.
            UpdateColorButtonBorder(_settings.ChatBgColor);
            NotifySettingsChanged();
        }

        private void ResetTs_Click(object sender, RoutedEventArgs e)
        {
            // Like the other plain reset handlers, only the change callback runs here.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            NotifySettingsChanged();
        }

        private void ResetIconSize_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            NotifySettingsChanged();
        }

        private void ResetHeaderDate_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            NotifySettingsChanged();
        }

        private void ResetHeaderClock_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            NotifySettingsChanged();
        }

        /// <summary>
        /// 棒読みちゃん有効無効初期値リセット
        /// </summary>
        private async void ResetBouyomiEnable_Click(object sender, RoutedEventArgs e)
        {
            // Lowered so the IsChecked change below does not also run CheckBouyomi_Changed.
            // UpdateBouyomiProcess does not check this flag.
            _isInitialized = false;
            try
            {
                CheckBouyomiEnable.IsChecked = false;
                // Runs the disable path: the combo is disabled and both the process and the client
                // are stopped.
                await UpdateBouyomiProcess();
            }
            finally
            {
                // Raised again only after the awaited process update has finished.
                _isInitialized = true;
            }
        }

        /// <summary>
        /// 棒読みちゃんパス初期値リセット
        /// </summary>
        private async void ResetBouyomiPath_Click(object sender, RoutedEventArgs e)
        {
            _isInitialized = false;
            try
            {
                // UpdateBouyomiProcess reads this empty box. When enabled, it saves the empty
                // path, stops the process, waits three seconds and does not start it.
                TextBouyomiPath.Text = "";
                // All guarded handlers stay muted until this await completes.
                await UpdateBouyomiProcess();
            }
            finally
            {
                _isInitialized = true;
            }
        }

        private void ResetBouyomiVol_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            // A fresh AppSettings supplies the default, so the default value is defined in one
            // place.
            _settings.BouyomiVolume = new AppSettings().BouyomiVolume;
            // Setting the slider raises Slider_ValueChanged, which rewrites the same value and
            // notifies before this handler notifies again.
            SliderBouyomiVol.Value = _settings.BouyomiVolume;
            NotifySettingsChanged();
        }

        private void ResetBouyomiSpeed_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            _settings.BouyomiSpeed = new AppSettings().BouyomiSpeed;
            SliderBouyomiSpeed.Value = _settings.BouyomiSpeed;
            NotifySettingsChanged();
        }

        private void ResetBouyomiPitch_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            _settings.BouyomiPitch = new AppSettings().BouyomiPitch;
            SliderBouyomiPitch.Value = _settings.BouyomiPitch;
            NotifySettingsChanged();
        }

        /// <summary>
        /// SAPI5声質リスト初期値リセット
        /// </summary>
        private void ResetSapiVoices_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            // Resets the saved name and then updates the combo to match.
            _settings.BouyomiVoiceName = new AppSettings().BouyomiVoiceName;
            // SelectCurrentVoice lowers and raises _isInitialized itself, so the voice combo
            // handler ignores the resulting selection change.
            SelectCurrentVoice();
            NotifySettingsChanged();
        }

        private void ResetBouyomiFormat_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            // Only the change callback runs. The format text is not altered here.
            NotifySettingsChanged();
        }

        /// <summary>
        /// ChatOverlay設定（字数、フォント、大きさ、背景、棒読み等）の初期値リセット
        /// </summary>
        private async void ResetAll_Click(object sender, RoutedEventArgs e)
        {
            // Kept false for the whole reset so control events raised by ApplySettingsToUI and the
            // process updates are ignored.
            _isInitialized = false;
            try
            {
                // Defaults are written into the same shared instance, so the owner sees them
                // without a new object.
                _settings.ResetToDefault();
                // Restores the lowered flag at its end instead of turning handlers back on.
                ApplySettingsToUI();

                // 色ボタンの表示も更新
                UpdateColorButtonBorder(_settings.ChatBgColor);

                // VOICEVOX・棒読みちゃんプロセスの起動/停止を同期
                UpdateVoicevoxProcess();
                // Awaited, so the reset lasts through the restart delays. The voice list may be
                // rebuilt during it.
                await UpdateBouyomiProcess();
                // Its finally block sets _isInitialized to true, so handlers are live again before
                // the notification below.
                SelectCurrentVoice();

                // A single notification after all steps, in addition to the ones raised inside the
                // two process updates.
                NotifySettingsChanged(); // 最後に保存と再描画
            }
            finally
            {
                _isInitialized = true;
            }
        }

        private void SubSettings_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// 声色リストの選択が変更されたときのイベント
        /// </summary>
        private void ComboVoicesName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isInitialized) return;
            // Ignores selection changes made while the list is being rebuilt.
            if (_isSyncingVoiceList) return;
            if (_isUpdatingUI) return;

            // 選ばれた文字列（またはnull）を設定データに保存
            string? selectedValue = ComboBouyomiVoiceName.SelectedItem as string;
            if (selectedValue is not null)
            {
                _settings.BouyomiVoiceName = selectedValue;
                NotifySettingsChanged();
            }

            // Reassigns the same collection that is already bound.
            ComboBouyomiVoiceName.ItemsSource = BouyomiVoiceList;

        }

        /// <summary>
        /// 棒読みちゃん文字数リセット
        /// </summary>
        private void ResetBouyomiMaxLength_Click(object sender, SelectionChangedEventArgs e)
        {
            // Only the change callback runs.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            NotifySettingsChanged();
        }

        /// <summary>
        /// A count of 0 or 1 means only the default entry, or nothing, has been loaded, so opening
        /// the dropdown triggers a fetch.
        /// </summary>
        private async void VoiceList_DropDownOpened(object? sender, EventArgs e)
        {
            // 声色リストがデフォルトの1行だけの場合はリストを取得し格納
            if (BouyomiVoiceList.Count <= 1)
            {
                // The pending source is kept, or a new one made, so the next UpdateBouyomiProcess
                // cancels this load together with any restart still waiting on it.
                _bouyomiLoadCts ??= new CancellationTokenSource();
                // Awaited in an async void handler, so exceptions not caught by the refresh would
                // surface on the dispatcher.
                await RefreshBouyomiVoiceListAsync(_bouyomiLoadCts.Token);
            }
        }

        public async Task RefreshBouyomiVoiceListAsync(CancellationToken ct = default)
        {
            // Needs the MainWindow owner for logging and returns silently without one.
            if (Owner is not MainWindow mw) return;

            // 現在選択中の声質を保持
            string currentSelectedVoice = ComboBouyomiVoiceName.Text;
            string path = TextBouyomiPath.Text.Trim().Trim('"');

            // Nothing is fetched when the feature is off or the path box is empty, and the combo
            // is disabled.
            if (CheckBouyomiEnable.IsChecked != true || string.IsNullOrEmpty(path))
            {
                // Invoke keeps the combo update on the UI thread.
                Dispatcher.Invoke(() => ComboBouyomiVoiceName.IsEnabled = false);
                return;
            }

            try
            {
                // ログを出し、読み込み
                mw.AddSystemLog("声質リストを取得中...。", AppConstants.LogType.Info);
                Dispatcher.Invoke(() =>
                {
                    ComboBouyomiVoiceName.IsEnabled = false;
                    ComboBouyomiVoiceName.Text = "読み込み中...";
                });

                // UIスレッドをブロックしないこと！ 2秒待機
                await Task.Delay(2000, ct);

                // The same token also cancels the fetch itself.
                var voices = await _bouyomiClient.GetVoiceListAsync(ct);

                // Rebuilds the list and sets IsEnabled from the saved enable flag.
                UpdateBouyomiVoiceListUI(voices);

                Dispatcher.Invoke(() =>
                {
                    // The earlier selection wins if it is still offered. Otherwise the saved name
                    // is put into Text.
                    if (!string.IsNullOrEmpty(currentSelectedVoice) && ComboBouyomiVoiceName.Items.Contains(currentSelectedVoice))
                    {
                        // 以前選択していた声質が今もリストに含まれていれば再選択して上書き
                        ComboBouyomiVoiceName.SelectedItem = currentSelectedVoice;
                    }
                    else
                    {
                        // 含まれていない場合は、設定データに保存されていた声質を入力する
                        ComboBouyomiVoiceName.Text = _settings.BouyomiVoiceName;
                    }
                });
                // The client returns an empty list when every attempt failed.
                if (voices.Count > 0) mw.AddSystemLog("声質リストの準備が完了しました。", AppConstants.LogType.Success);
                else mw.AddSystemLog(AppMessages.ErrorBouyomiFetchVoiceList, AppConstants.LogType.Error);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged with the Success type, not as an error.
                mw.AddSystemLog("棒読みちゃんの声質リスト取得がキャンセルされました。", AppConstants.LogType.Success);
            }
            catch (Exception ex)
            {
                // After any other failure the error is logged, the saved voice replaces the
                // loading text and the combo is re-enabled, so the user can open it and try again.
                mw.AddSystemLog(string.Format(AppMessages.LogBouyomiVoiceListError, ex.Message), AppConstants.LogType.Error);
                // Restores the saved name and re-enables the combo, so the loading text does not
                // stay.
                Dispatcher.Invoke(() =>
                {
                    ComboBouyomiVoiceName.Text = _settings.BouyomiVoiceName;
                    ComboBouyomiVoiceName.IsEnabled = true;
                });
            }
        }

        /// <summary>
        /// 現在の設定値(BouyomiVoiceName)に合わせて、コンボボックスの選択項目をセットします。
        /// </summary>
        private void SelectCurrentVoice()
        {
            // Returns when ItemsSource is unset or is not the shared collection.
            var collection = ComboBouyomiVoiceName.ItemsSource as ObservableCollection<string>;
            if (collection is null) return;

            // Lowered so ComboVoicesName_SelectionChanged ignores this programmatic change. The
            // finally block then sets the flag to true regardless of its earlier value.
            _isInitialized = false;
            try
            {
                string? savedVoice = _settings.BouyomiVoiceName;
                // A blank saved name maps to the default entry.
                string targetVoice = string.IsNullOrWhiteSpace(savedVoice) ? "デフォルト" : savedVoice;

                // Before the list has loaded, the collection may be empty, so a saved name is
                // shown as text.
                if (collection.Contains(targetVoice))
                {
                    ComboBouyomiVoiceName.SelectedItem = targetVoice;
                }
                else
                {
                    // Shows the name without selecting an item, and the saved setting is left
                    // unchanged.
                    ComboBouyomiVoiceName.Text = targetVoice;
                }
            }
            finally
            {
                _isInitialized = true;
            }
        }

        /// <summary>
        /// VOICEVOXの有効化チェックボックス状態の初期値リセット
        /// </summary>
        private void ResetVoicevoxEnable_Click(object sender, RoutedEventArgs e)
        {
            // Lowered so the IsChecked change below does not also run CheckVoicevox_Changed.
            _isInitialized = false;
            try
            {
                // 1. 設定を初期値に戻す
                _settings.VoicevoxEnable = false;

                // 2. 画面のチェックボックスの状態を同期
                CheckVoicevoxEnable.IsChecked = _settings.VoicevoxEnable;

                // 3. プロセスを初期値に従って更新
                UpdateVoicevoxProcess();
            }
            finally
            {
                // Set to true unconditionally after the process update.
                _isInitialized = true;
            }
        }

        /// <summary>
        /// Looks through the voice combo for an entry containing a fixed keyword.
        /// </summary>
        public bool HasVoicevoxInList()
        {
            // Returns false when the combo has no items.
            if (ComboBouyomiVoiceName is null || ComboBouyomiVoiceName.Items.Count == 0) return false;

            string targetKeyword = "VOICEVOX";

            foreach (var item in ComboBouyomiVoiceName.Items)
            {
                if (item is null) continue;

                // アイテムの文字列を取得（ComboBoxItem の場合は Content を使う）
                string itemText = item is ComboBoxItem comboItem ? comboItem.Content?.ToString() ?? "" : item.ToString() ?? "";

                // 文字列が含まれているかチェック
                if (itemText.Contains(targetKeyword, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 設定画面キャンセル時
        /// </summary>
        private async void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // 設定を破棄して親ウィンドウにCancelを返す
            DialogResult = false;
        }

        private void ComboBouyomiMaxLength_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        // ------------------------------------------------------------------
        // --- YouTube設定関連イベント ---
        // ------------------------------------------------------------------
        private void YouTubeGeneralUserColor_Click(object sender, RoutedEventArgs e)
        {
            // Not guarded by _isInitialized. OpenColorPicker stores the picked brush through the
            // lambda and notifies.
            OpenColorPicker(_settings.YouTubeGeneralUserBrushColor, brush => _settings.YouTubeGeneralUserBrushColor = brush);
        }

        private void ResetYouTubeGeneralUserColor_Click(object sender, RoutedEventArgs e)
        {
            // Guarded like the other reset handlers.
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            // The default comes from a fresh AppSettings, as in the other reset handlers.
            _settings.YouTubeGeneralUserBrushColor = new AppSettings().YouTubeGeneralUserBrushColor;
            NotifySettingsChanged();
        }

        private void OpenColorPicker(Brush? currentBrush, Action<Brush> updateAction)
        {
            // A Windows Forms dialog, disposed by the using block when it closes.
            using (var dialog = new System.Windows.Forms.ColorDialog())
            {
                // 現在の設定色をダイアログの初期値にセット
                if (currentBrush is SolidColorBrush scb)
                {
                    var c = scb.Color;
                    // Only RGB is passed to the dialog, so the current alpha is not shown there.
                    dialog.Color = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
                }
                else
                {
                    // Non-solid or null brushes start the dialog at a fixed dark grey.
                    dialog.Color = System.Drawing.Color.FromArgb(34, 34, 34);
                }

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The result is always fully opaque because it is built with FromRgb.
                    var newBrush = new SolidColorBrush(Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B));
                    // Freezing makes the brush immutable, so it can be stored in settings and used
                    // by other windows without change notifications.
                    newBrush.Freeze();
                    // The setting is stored before the owner is notified, so the redraw sees the
                    // new colour.
                    updateAction(newBrush);
                    // Runs only when the user confirms with OK. Cancelling changes nothing.
                    NotifySettingsChanged();
                }
            }
        }

        private void YouTubeMessageColor_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as the general-user colour, writing a different setting.
            OpenColorPicker(_settings.YouTubeMessageBrushColor, brush => _settings.YouTubeMessageBrushColor = brush);
        }

        private void ResetYouTubeMessageColor_Click(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized) return;
            if (_isUpdatingUI) return;
            // The default comes from a fresh AppSettings.
            _settings.YouTubeMessageBrushColor = new AppSettings().YouTubeMessageBrushColor;
            NotifySettingsChanged();
        }

        private void LicenseAuth_Click(object sender, RoutedEventArgs e)
        {
            // The database comes from the owner, so nothing happens without a MainWindow owner.
            if (Owner is MainWindow mw)
            {
                // Owned by this window, so it stays above the settings dialog.
                var authWin = new LicenseAuthWindow(mw.GetDatabase())
                {
                    Owner = this
                };
                // A successful result refreshes the display at once instead of waiting for the
                // next timer tick.
                if (authWin.ShowDialog() == true)
                {
                    // 認証成功後はライセンス表示を即座に更新する
                    UpdateLicenseUI();
                }
            }
        }

        private void UpdateLicenseUI()
        {
            if (Owner is MainWindow mw)
            {
                // Reads the license status, the expiry date and the licensee text in one call.
                var status = mw.GetDatabase().GetLicenseStatus(out DateTime? expiryDate, out string licensedTo);

                // The licensee text is shown for every status. Only the colour and button state
                // change below.
                LblLicenseStatus.Text = licensedTo;

                // A status not listed here leaves the label colour and the button as they were.
                switch (status)
                {
                    case LicenseStatus.Licensed:
                        // Once licensed, the auth button is dimmed and the timer stops, because
                        // the status will not count down.
                        LblLicenseStatus.Foreground = Brushes.SpringGreen;
                        BtnLicenseAuth.IsEnabled = false;
                        BtnLicenseAuth.Opacity = 0.5;
                        _trialTimer?.Stop();
                        break;
                    case LicenseStatus.Trialing:
                        // While trialing, the timer keeps running so the remaining time updates
                        // every second.
                        LblLicenseStatus.Foreground = Brushes.Gold;
                        BtnLicenseAuth.IsEnabled = true;
                        BtnLicenseAuth.Opacity = 1.0;
                        // タイマーはWindow_Loadedで開始済みのため、二重開始を回避
                        break;
                    case LicenseStatus.Expired:
                        // An expired trial keeps the auth button active, and the timer stops
                        // because nothing else changes.
                        LblLicenseStatus.Foreground = Brushes.IndianRed;
                        BtnLicenseAuth.IsEnabled = true;
                        BtnLicenseAuth.Opacity = 1.0;
                        _trialTimer?.Stop();
                        break;
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // A running DispatcherTimer would keep ticking after close, and its handler would read
            // controls of a closed window.
            _trialTimer?.Stop();
            // The base call runs after the timer is stopped.
            base.OnClosed(e);
        }

        private async Task ExportResourcesToLocalFolder(string targetSubFolderName)
        {
            // Files go under the application's base directory, and the folder is created if
            // missing.
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string targetDir = Path.Combine(baseDir, targetSubFolderName);
            if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);
            // Only resources whose names start with this prefix are extracted.
            string resourcePrefix = "BelleNo.Resources.Html.";

            var assembly = Assembly.GetExecutingAssembly();
            // Every embedded resource name is checked against the prefix.
            var resourceNames = assembly.GetManifestResourceNames();
            foreach (var resourceName in resourceNames)
            {
                if (resourceName.StartsWith(resourcePrefix))
                {
                    // The remaining dotted name becomes the file name. For example,
                    // "BelleNo.Resources.Html.GalbeZa-ChatOverlay_Manual.html" is written as
                    // "GalbeZa-ChatOverlay_Manual.html".
                    string fileName = resourceName.Substring(resourcePrefix.Length);
                    // The file name is the part after the prefix, written into the target folder.
                    string outputFilePath = Path.Combine(targetDir, fileName);
                    using (var stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        // A null stream is skipped without error.
                        if (stream != null)
                        {
                            // FileMode.Create overwrites an existing file, so each call refreshes
                            // the copies on disk.
                            using (var fileStream = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write))
                                await stream.CopyToAsync(fileStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plain data holder whose four string properties default to empty, so none is null after
        /// construction.
        /// </summary>
        public class HistoryLog
        {
            public string Version { get; set; } = "";
            public string Date { get; set; } = "";
            public string Author { get; set; } = "";
            public string Content { get; set; } = "";
        }
    }
}
