/*
 * Holds every user setting with its default and the fixed option lists a settings screen can
 * offer. The object round-trips through System.Text.Json, and the two Brush properties pass
 * through the nested converter as colour strings. Clone serializes and deserializes the whole
 * object. ResetToDefault copies each public property from a fresh instance, so the defaults live
 * only in the property initializers.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Media;

namespace BelleNo
{
    /// <summary>
    /// Every user setting with its default; kept as JSON beside the exe, the brushes as "#AARRGGBB".
    /// </summary>
    public class AppSettings
    {
        public static readonly int[] MaxCountOptions = { 100, 300, 500, 1000 };
        public static readonly string[] FontOptions = { "BIZ UDゴシック", "メイリオ", "Yu Gothic UI", "MS ゴシック" };
        public static readonly int[] FontSizeOptions = { 12, 14, 16, 18, 20, 24 };
        /// <summary>行の高さは文字サイズに対する倍率。</summary>
        public static readonly string[] LineHeightOptions = { "1.0", "1.2", "1.5", "2.0" };
        /// <summary>不透明度は 10 分の 1 単位（10 で背景色そのまま）。</summary>
        public static readonly int[] OpacityOptions = { 2, 4, 6, 8, 10 };
        public static readonly string[] YouTubeIconSizeOptions = { "s32", "s48", "s64" };

        // --- チャット表示 ---
        public int MaxChatCount { get; set; } = 500;
        public string ChatFont { get; set; } = "BIZ UDゴシック";
        public int ChatFontSize { get; set; } = 16;
        /// <summary>
        /// Kept as text and parsed with the invariant culture when rows are built, so "1.2" at size
        /// 16 gives a line height of 19.2.
        /// </summary>
        public string LineHeight { get; set; } = "1.2";
        public int ChatOpacity { get; set; } = 10;
        /// <summary>
        /// The alpha here and ChatOpacity both act on the list background: with ChatOpacity 10 the
        /// brush Opacity is 1.0, so only the 0x80 alpha thins it.
        /// </summary>
        public string ChatBgColor { get; set; } = "#80000000";
        public bool ShowTimestamp { get; set; } = true;
        public bool ShowHeaderDate { get; set; } = true;
        public bool ShowHeaderClock { get; set; } = true;

        // --- YouTube ---
        public string YouTubeIconSize { get; set; } = "s64";
        [JsonConverter(typeof(BrushJsonConverter))]
        public Brush YouTubeGeneralUserBrushColor { get; set; } = Brushes.White;
        [JsonConverter(typeof(BrushJsonConverter))]
        public Brush YouTubeMessageBrushColor { get; set; } = Brushes.White;

        // --- 棒読みちゃん ---
        public bool BouyomiEnable { get; set; } = false;
        public string BouyomiPath { get; set; } = "";
        public string BouyomiVoiceName { get; set; } = "";
        public int BouyomiMaxLength { get; set; } = 50;
        public int BouyomiVolume { get; set; } = 50;
        public int BouyomiSpeed { get; set; } = 100;
        public int BouyomiPitch { get; set; } = 100;
        /// <summary>読み上げる文章。{0} は表示名、{1} はメッセージ。</summary>
        public string BouyomiFormat { get; set; } = "{0}さん、{1}";

        // --- VOICEVOX ---
        public bool VoicevoxEnable { get; set; } = false;
        public string VoicevoxPath { get; set; } = "";

        /// <summary>
        /// A deep copy by round trip: the brushes come back as new frozen brushes from the
        /// converter, so the copy shares no brush objects with this instance.
        /// </summary>
        public AppSettings Clone() => JsonSerializer.Deserialize<AppSettings>(JsonSerializer.Serialize(this))!;

        public void ResetToDefault()
        {
            var defaults = new AppSettings();
            foreach (var property in typeof(AppSettings).GetProperties())
            {
                // Reflection covers every public property, so a property added to the class is
                // reset without changing this loop; the brushes get the shared, frozen instances
                // from Brushes.
                property.SetValue(this, property.GetValue(defaults));
            }
        }

        private sealed class BrushJsonConverter : JsonConverter<Brush>
        {
            public override Brush Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // BrushConverter parses the "#AARRGGBB" text; freezing makes the brush read-only
                // and usable from threads other than the one that created it.
                var brush = (Brush)new BrushConverter().ConvertFromString(reader.GetString()!)!;
                brush.Freeze();
                return brush;
            }

            /// <summary>
            /// For a SolidColorBrush, ToString gives "#AARRGGBB", the same form Read parses back.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, Brush value, JsonSerializerOptions options) =>
                writer.WriteStringValue(value.ToString());
        }
    }
}
