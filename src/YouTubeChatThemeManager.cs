/*
 * Turns a chat background colour, given as a decimal ARGB integer string, into a ChatThemeTier
 * with a frozen brush of that colour, text brushes, a priority and a display duration.
 * GetTierByColor parses the string, splits the low 32 bits into alpha, red, green and blue, then
 * compares the full parsed number against fixed sets of values to pick priority 7 down to 1.
 * Priorities 4 to 7 carry durations of 120 to 1800 minutes, and lower tiers get zero. Numbers
 * outside every set get the same styling as priority 1.
 */
using System;
using System.Windows.Media;

namespace BelleNo
{
    /// <summary>
    /// GetTierByColor sets all five properties, so these defaults only apply to instances built
    /// elsewhere.
    /// </summary>
    public class ChatThemeTier
    {
        public TimeSpan Duration { get; set; } = TimeSpan.Zero;
        public int Priority { get; set; }
        public Brush Background { get; set; } = Brushes.RoyalBlue;
        public Brush Foreground { get; set; } = Brushes.White;
        public Brush SecondaryForeground { get; set; } = Brushes.LightCyan;
    }

    /// <summary>
    /// YouTube の bgColor (ARGB Decimal) に基づいて
    /// エクスペリエンス階層、配色テーマ、および表示時間を決定する。
    /// </summary>
    public static class YouTubeChatThemeManager
    {
        private static readonly BrushConverter _bc = new();

        /// <summary>
        /// YouTube ライブ配信時のチャット階層に基づき、適用すべきテーマ一式を返します。
        /// </summary>
        public static ChatThemeTier GetTierByColor(string bgColorDecimal)
        {
            // 文字列から安全に数値をパース
            if (!long.TryParse(bgColorDecimal, out long value)) { value = 4279592384L; }

            // Decimal 整数値を ARGB の各成分に分解して Brush を生成
            uint unsignedValue = (uint)value;
            // Each channel is one byte of the 32-bit value. For example, 4278255360 (0xFF00FF00)
            // gives A=255, R=0, G=255, B=0.
            byte a = (byte)((unsignedValue >> 24) & 255);
            byte r = (byte)((unsignedValue >> 16) & 255);
            byte g = (byte)((unsignedValue >> 8) & 255);
            byte b = (byte)(unsignedValue & 255);

            // Freezing makes the brush immutable, which lets it be shared across WPF threads and
            // renders it more cheaply.
            var currentBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(a, r, g, b));
            currentBrush.Freeze();

            // Decimal 値の完全照合により階層 (Priority) と配色を決定
            if (value == 4293271831L || value == 4291822107L || value == 4293239063L)
            {
                // Matching uses the parsed long, not the uint. A number above 32 bits therefore
                // keeps the same colour channels but matches no set and falls through to the final
                // branch.
                return new ChatThemeTier { Priority = 7, Background = currentBrush, Foreground = Brushes.White, SecondaryForeground = Brushes.MistyRose,Duration = TimeSpan.FromMinutes(1800) };
            }
            else if (value == 4293467747L || value == 4290910299L)
            {
                return new ChatThemeTier { Priority = 6, Background = currentBrush, Foreground = Brushes.White, SecondaryForeground = Brushes.MistyRose,Duration = TimeSpan.FromMinutes(600) };
            }
            else if (value == 4294947584L || value == 4294278144L || value == 4293285376L)
            {
                return new ChatThemeTier { Priority = 5, Background = currentBrush, Foreground = Brushes.Black, SecondaryForeground = Brushes.DarkSlateGray, Duration = TimeSpan.FromMinutes(300) };
            }
            else if (value == 4294953512L)
            {
                return new ChatThemeTier { Priority = 4, Background = currentBrush, Foreground = Brushes.Black, SecondaryForeground = Brushes.DarkSlateGray,Duration = TimeSpan.FromMinutes(120) };
            }
            else if (value == 4280150454L || value == 4281050688L || value == 4279213400L)
            {
                // Tiers 1 to 3 all get a zero duration; only tiers 4 to 7 carry a positive one.
                return new ChatThemeTier { Priority = 3, Background = currentBrush, Foreground = Brushes.Black, SecondaryForeground = Brushes.DarkSlateGray, Duration = TimeSpan.FromMinutes(0) };
            }
            else if (value == 4278248959L)
            {
                return new ChatThemeTier { Priority = 2, Background = currentBrush, Foreground = Brushes.Black, SecondaryForeground = Brushes.DarkSlateGray, Duration = TimeSpan.FromMinutes(0) };
            }
            else if (value == 4279592384L || value == 4278607316L || value == 4282549748L)
            {
                return new ChatThemeTier { Priority = 1, Background = currentBrush, Foreground = Brushes.White, SecondaryForeground = Brushes.LightCyan, Duration = TimeSpan.FromMinutes(0) };
            }
            else
            {
                // These values are identical to the priority-1 branch. Unknown colours, and
                // unparseable text that fell back to a priority-1 value, therefore look the same
                // as priority 1.
                return new ChatThemeTier { Priority = 1, Background = currentBrush, Foreground = Brushes.White, SecondaryForeground = Brushes.LightCyan, Duration = TimeSpan.FromMinutes(0) };
            }
        }
    }
}
