namespace BelleNo
{
    /// <summary>
    /// Values shared across the app: log kinds, option lists, file names and the trial and licence settings.
    /// </summary>
    public static class AppConstants
    {
        /// <summary>ログの種類。</summary>
        public enum LogType
        {
            Info,
            Success,
            Error
        }

        /// <summary>読み上げの最大文字数の選択肢。</summary>
        public static readonly int[] BouyomiMaxLengthOptions = { 30, 50, 100, 200 };

        /// <summary>YouTube 接続エンジンの実行ファイル名（exe と同じフォルダ）。</summary>
        public const string YouTubeEngineFileName = "YouTubeEngine.exe";

        /// <summary>ニックネームとライセンス情報を保存するデータベースのファイル名（exe と同じフォルダ）。</summary>
        public const string DatabaseFileName = "userdata.db";

        /// <summary>設定ファイル名（exe と同じフォルダ）。</summary>
        public const string SettingsFileName = "settings.json";

        /// <summary>試用期間の日数。</summary>
        public const int TrialDays = 14;

        /// <summary>ライセンスサーバーのアドレス（このマシン上）。</summary>
        public const string LicenseServerUrl = "http://localhost:50090/";
    }
}
