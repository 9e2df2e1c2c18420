/*
 * Holds the user-visible, log and debug texts as constants, grouped by name prefix (Error, Log,
 * Status, Debug, Ui, Dialog, History, Voice, Display, License). Callers either pass a text to
 * string.Format with as many arguments as its highest {n} placeholder, or concatenate detail onto
 * the texts that end in a colon. The class holds only text and does no formatting or checking
 * itself.
 */
namespace BelleNo
{
    public static class AppMessages
    {
        /// <summary>
        /// Both placeholders are {0}, so string.Format needs only one argument and writes it into
        /// both places.
        /// </summary>
        public const string ErrorFileNotFound = "{0}が見つかりません。：{0}";
        /// <summary>
        /// Single-{0} texts like this need at least one argument; string.Format throws a
        /// FormatException if called with none.
        /// </summary>
        public const string ErrorBouyomiStart = "棒読みちゃんの起動に失敗しました。({0})";
        public const string ErrorBouyomiSend = "棒読みちゃん送信エラー: {0}";
        public const string ErrorBouyomiStop = "棒読みちゃんの終了エラー: {0}";
        public const string ErrorBouyomiSpeech = "読み上げ制御エラー: {0}";
        /// <summary>
        /// The embedded newline splits the message into two lines: the error detail first, then the
        /// notice that defaults will be used.
        /// </summary>
        public const string ErrorSettingsLoad = "設定の読込エラー: {0}\n設定情報が壊れてます。初期値で起動します。";
        public const string ErrorSettingsSave = "設定の保存に失敗しました: {0}";
        public const string ErrorInitError = "初期化中にエラーが発生しました: {0}";
        /// <summary>
        /// {0} is the engine name and {1} the error detail.
        /// </summary>
        public const string ErrorEngineLaunch = "{0} 接続エンジンの起動に失敗しました: {1}";
        public const string ErrorDatabase = "データベース処理エラー: {0}";
        public const string ErrorManualLaunch = "マニュアルの起動に失敗しました: {0}";
        /// <summary>
        /// This text is in English, unlike most of the class, and takes the error detail as {0}.
        /// </summary>
        public const string ErrorStopEngineError = "StopEngine error: {0}";
        /// <summary>
        /// This text has no placeholder, so callers append the error text by concatenation rather
        /// than string.Format.
        /// </summary>
        public const string ErrorLaunchErrorPrefix = "起動エラー：";
        public const string ErrorGeneralProcess = "エラーが発生しました：\n{0}";
        public const string ErrorYoutubeVideoIdEmpty = "Youtube 接続エンジンに渡すビデオIDが空です。";
        public const string ErrorYoutubeEngineNotFound = "Youtube 接続エンジンが存在しません。";
        public const string ErrorBouyomiFetchVoiceList = "棒読みちゃんの声質リスト取得に失敗しました。";
        public const string ErrorVoicevoxStart = "VOICEVOX の起動に失敗しました: {0}";
        public const string ErrorVoicevoxStop = "VOICEVOX の終了中にエラーが発生しました: {0}";
        public const string ErrorImageLoad = "Image load error: {0} - {1}";
        /// <summary>
        /// This text ends with a colon and space but has no placeholder, so the detail has to be
        /// concatenated onto it.
        /// </summary>
        public const string ErrorOnSave = "保存中にエラーが発生しました: ";
        public const string ErrorProcessFailed = "キャンセル時のプロセス更新に失敗しました: {0}";
        public const string LogSettingsNotFound = "設定情報が存在しません。初期値で起動します。";
        public const string LogSettingsFound = "設定情報を読み込みました。";
        public const string LogWaitPlugin = "{0} を自動起動します...。";
        public const string LogBouyomiVoiceNotFound = "声質リストを取得中...。";
        public const string LogBouyomiReady = "声質リストの準備が完了しました。";
        public const string LogInitComplete = "すべての準備が完了しました。";
        public const string LogErrorPrefix = "エラー：";
        public const string LogBouyomiAutoStarted = "棒読みちゃんを自動起動しました。";
        public const string LogBouyomiStopped = "棒読みちゃんを終了しました。";
        /// <summary>
        /// YouTubeEngineManager formats this with "YouTube" once the engine process has started.
        /// The next text is used by its Stop, and only when Stop actually kills a running process.
        /// </summary>
        public const string LogEngineStarted = "{0} 接続エンジンを起動しました。";
        public const string LogEngineStopped = "{0} 接続エンジンを停止しました。";
        public const string LogConnectStarted = "接続を開始しました。";
        public const string LogConnectEnded = "接続を終了しました。";
        public const string LogConnectCancelled = "YouTube 接続エンジンの起動がキャンセルされました。";
        /// <summary>
        /// These two diagnostic texts are English and each take one detail argument.
        /// </summary>
        public const string LogDataParsingError = "Data Parsing Error: {0}";
        public const string LogLoopError = "Loop Error: {0}";
        public const string LogAutoStart = "{0} を自動起動しました。";
        public const string LogProcessStopped = "{0} を終了しました。";
        public const string LogBouyomiNotStarted = "棒読みちゃんが起動していないため、送信をスキップしました。";
        public const string LogBouyomiSkipMessage = "メッセージが空のため、棒読みちゃんへの送信をスキップしました。";
        public const string LogBouyomiListLoaded = "棒読みちゃんのリストを取得し、UIを有効化しました。";
        public const string LogBouyomiListRetrying = "棒読みちゃんリスト取得待ちリトライ中...: {0}";
        public const string LogProcessStoppedWithChildren = "{0} とその関連プロセスを停止しました。";
        public const string LogSettingsSaved = "設定を保存しました。";
        public const string LogBouyomiVoiceListError = "棒読みちゃん声リスト取得エラー：{0}";
        public const string LogBouyomiVoiceListCancelled = "棒読みちゃんの声質リスト取得がキャンセルされました。";
        /// <summary>
        /// {0} takes the attempt count and {1} the failure detail.
        /// </summary>
        public const string LogBouyomiVoiceListRetry = "声質リスト取得失敗 ({0}回目): {1}";
        public const string LogImageLoadFailedFull = "Image Load Failed: {0} - {1}";
        public const string LogVideoIdInvalid = "指定されたライブIDが無効、または、ライブ配信が終了しています。";
        public const string LogLiveEnded = "{0} ライブ配信が終了しています。";
        public const string LogEngineUnexpectedExit = "{0} 接続エンジンが予期せず終了しました。";
        /// <summary>
        /// This text needs two arguments, {0} and {1}.
        /// </summary>
        public const string LogLiveEndedDetected = "{0} 配信が終了。{1}";
        public const string LogExternalProcessDetected = "{0} が既に起動してます。それを使用します（連動終了はしません）。";
        public const string LogResyncWithOriginalFormat = "{0} を元の構成で再同期します。";
        public const string LogStopAppLaunchedBySettingsFormat = "設定画面で起動された {0} を停止します。";
        public const string StatusBouyomiDisabled = "連携が無効です";
        public const string StatusBouyomiLoading = "取得中...";
        public const string VoiceNameUnknown = "Unknown";
        public const string DebugSpeechTaskError = "[Speech Task Error] {0}";
        /// <summary>
        /// {0} takes the image URL and {1} the display size, separated by a vertical bar in the
        /// output.
        /// </summary>
        public const string DebugImageUrl = "[Image Debug] URL: {0} | Display Size: {1}";
        public const string DebugProcessKillError = "Process Kill Error: {0}";
        /// <summary>
        /// This and the next text each need two arguments: {0} for the target and {1} for the error
        /// detail.
        /// </summary>
        public const string DebugStartError = "Start Error ({0}): {1}";
        public const string DebugStopError = "Stop Error ({0}): {1}";
        public const string DebugSkipDialogResult = "DialogResultのセットをスキップし、直接閉じます。";
        public const string StatusLoading = "読み込み中...";
        public const string UiBtnConnect = "接続";
        public const string UiBtnDisconnect = "切断";
        public const string UiCpuError = "計不可";
        public const string UiDefaultUserName = "UnknownUser";
        public const string DialogTitleSelectBouyomi = "棒読みちゃん本体 (BouyomiChan.exe) を選択してください";
        /// <summary>
        /// File-dialog filter syntax: label|pattern pairs joined by |. The first pair limits the
        /// dialog to .exe files and the second shows every file.
        /// </summary>
        public const string DialogFilterExe = "実行ファイル (*.exe)|*.exe|すべてのファイル (*.*)|*.*";
        public const string DialogTitleSelectVoicevox = "VOICEVOXの実行ファイル(run.exe等)を選択してください";
        public const string DialogInputErrorTitle = "入力エラー";
        public const string DialogConfirmTitle = "確認";
        public const string DialogErrorTitle = "エラー";
        public const string DialogLoadErrorTitle = "読み込みエラー";
        public const string DialogBouyomiNoPath = "棒読みちゃんが「有効」になっていますが、実行ファイルのパスが設定されていません。\n「参照」ボタンから BouyomiChan.exe を選択するか、不要な場合はチェックを外してください。";
        /// <summary>
        /// The 500-character limit appears here only as text; this class enforces nothing.
        /// </summary>
        public const string DialogPathTooLong = "パスが長すぎます（500文字以内）。";
        public const string DialogPathNotFound = "指定されたパスにファイルが見つかりません。";
        public const string DialogNotExeFile = "実行ファイル(.exe)を選択してください。";
        public const string DialogResourceNotFound = "リソースが見つかりません: {0}";
        public const string DialogVoicevoxPathInvalid = "VOICEVOXのパスが正しくありません。";
        public const string DialogLicenseKeyEmpty = "ライセンスキーを入力してください。";
        public const string DialogLicenseRefused = "ライセンスキーが認証されませんでした。";
        public const string DialogLicenseNoAnswer = "ライセンスサーバーに接続できませんでした: {0}";
        /// <summary>
        /// {0} takes the version string and {1} the date; both are needed.
        /// </summary>
        public const string HistoryHeaderFormat = "◆ 【Ver {0}】 ({1})";
        public const string HistoryAuthorFormat = "更新者: {0}";
        public const string HistoryUnknownVersion = "0.0.0";
        public const string HistoryUnknownDate = "-";
        public const string HistoryDefaultAuthor = "サンプル制作室";
        public const string VoiceNameDefault = "デフォルト";
        public const string VoiceNameUnset = "未設定";
        /// <summary>
        /// The prefix ends with a space so a voice name can be appended directly after it.
        /// </summary>
        public const string VoiceNameSapiPrefix = "Windows: ";
        public const string DisplayNameBouyomi = "棒読みちゃん";
        public const string DisplayNameVoicevox = "VOICEVOX";
        public const string DisplayNameUnknown = "Unknown";
        /// <summary>
        /// {0} is the whole days left and {1} the rest of the trial as a TimeSpan.
        /// </summary>
        public const string LicenseTrialRemaining = "試用期間中：残り {0}日 {1:hh\\:mm\\:ss}";
        public const string LicenseTrialEnded = "試用期間が終了しました。ライセンス認証を行ってください。";
        public const string LicenseExpired = "ライセンスの有効期限が切れました。";
    }
}
