/*
 * Builds a details view for one chat item. The constructor picks a colour tier from the item's
 * background colour, then fills one text block with inline elements in a fixed order: icon, name,
 * badge, amount, message, time. The icon links to the author's channel, and the name opens the
 * nickname dialog using the main window's database. Icon, badge, amount and message are left out
 * when their source string is empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace BelleNo
{
    public partial class ChatEventDetailsWindow
    {
        // コンストラクタで対象のアイテムを受け取る
        public ChatEventDetailsWindow(ChatItem item)
        {
            // Must run first, since it creates MainBorder and TxtContent, which the code below
            // fills.
            InitializeComponent();

            // 1. テーマ取得
            ChatThemeTier tier = YouTubeChatThemeManager.GetTierByColor(item.RowBgColor);

            // 2. 背景色の適用
            MainBorder.Background = tier.Background;

            // 3. コンテンツ構築（InlineUIContainerを利用）
            TxtContent.Inlines.Clear();

            // アイコン（アイコンも Inline として追加可能）
            if (!string.IsNullOrEmpty(item.RowAuthorImageUrl))
            {
                // BitmapImage needs an absolute URI here; a relative or malformed URL makes the
                // Uri constructor throw and the window is not created.
                var image = new Image
                {
                    Source = new BitmapImage(new Uri(item.RowAuthorImageUrl)),
                    Width = 20,
                    Height = 20
                };
                // Centring on the baseline lines the 20-pixel icon up with the text around it.
                var container = new InlineUIContainer(image) { BaselineAlignment = BaselineAlignment.Center };
                var iconLink = new Hyperlink(container);
                // OpenUserChannel ignores anything that is not an absolute http or https URL.
                iconLink.Click += (s, e) => ChatUiHelper.OpenUserChannel(item.RowAuthorChannelUrl);
                TxtContent.Inlines.Add(iconLink);
                TxtContent.Inlines.Add(new Run(" "));
            }

            // ユーザー名
            var authorRun = new Run(string.IsNullOrEmpty(item.FriendlyName) ? item.RowAuthorName : item.FriendlyName)
            {
                FontSize = 15.0,
                FontWeight = FontWeights.Bold
            };
            // A null TextDecorations removes the link underline, and the tier foreground replaces
            // the default link colour.
            var nameLink = new Hyperlink(authorRun) { TextDecorations = null, Foreground = tier.Foreground };
            // Does nothing unless the main window is a MainWindow, because the database comes from
            // it; this window becomes the dialog's owner.
            nameLink.Click += (s, e) => {
                // メインウィンドウからDBインスタンスを取得して呼び出し
                if (Application.Current.MainWindow is MainWindow mw)
                {
                    ChatUiHelper.ShowNicknameDialog(item, Window.GetWindow(this), mw.GetDatabase());
                }
            };
            TxtContent.Inlines.Add(nameLink);

            // バッジ（バッジも Inline として追加可能）
            if (!string.IsNullOrEmpty(item.RowAuthorBadgeUrl))
            {
                var badgeIcon = new Image { Source = new BitmapImage(new Uri(item.RowAuthorBadgeUrl)), Width = 18, Height = 18 };
                TxtContent.Inlines.Add(new Run(" "));
                TxtContent.Inlines.Add(new InlineUIContainer(badgeIcon) { BaselineAlignment = BaselineAlignment.Center });
            }

            // 金額
            if (!string.IsNullOrEmpty(item.RowAmountString))
            {
                // The ideographic space separates the amount from the name or badge before it.
                TxtContent.Inlines.Add(new Run($"　{item.RowAmountString}")
                {
                    FontSize = 18.0,
                    Foreground = tier.Foreground,
                    FontWeight = FontWeights.ExtraBold
                });
            }

            // メッセージ
            if (!string.IsNullOrEmpty(item.RowMessage))
            {
                TxtContent.Inlines.Add(new LineBreak());
                TxtContent.Inlines.Add(new Run(item.RowMessage)
                {
                    FontSize = 15.0,
                    Foreground = tier.Foreground
                });
            }

            // 時間
            TxtContent.Inlines.Add(new LineBreak());
            // The time is always appended on its own line, in the tier's secondary colour.
            TxtContent.Inlines.Add(new Run(item.RowDateTime ?? "")
            {
                FontSize = 15.0,
                Foreground = tier.SecondaryForeground
            });
        }
    }
}
