/*
 * Edits one author's nickname: it shows the author name, and FriendlyName keeps the starting value
 * unless OK stores the trimmed text and closes with true.
 */
using System.Windows;

namespace BelleNo
{
    /// <summary>
    /// 投稿者のニックネームを編集するダイアログ。OK で FriendlyName を確定する。
    /// </summary>
    public partial class UserNicknameWindow : Window
    {
        public string FriendlyName { get; private set; }

        public UserNicknameWindow(string authorName, string friendlyName)
        {
            InitializeComponent();
            FriendlyName = friendlyName;
            TxtAuthorName.Text = authorName;
            TextFriendlyName.Text = friendlyName;
            TextFriendlyName.Focus();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed, so a blank entry gives an empty name, which ShownName treats as no
            // nickname.
            FriendlyName = TextFriendlyName.Text.Trim();
            DialogResult = true;
        }
    }
}
