/*
 * Provides two UI actions shared by chat views. One opens an author's channel in the default
 * browser. The other edits an author's nickname in a modal dialog and saves it to the user
 * database.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows;

namespace BelleNo
{
    public static class ChatUiHelper
    {
        /// <summary>
        /// ユーザーのチャンネルページを既定のブラウザで開く
        /// </summary>
        public static void OpenUserChannel(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            // Only absolute http or https URLs reach the shell; a relative path or another scheme
            // such as file: is ignored.
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) return;
            // UseShellExecute lets the OS open the URL with its registered handler; a failure to
            // start is ignored.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
        }

        /// <summary>
        /// ユーザーニックネーム編集ダイアログを表示し、DB保存まで行う
        /// </summary>
        public static void ShowNicknameDialog(ChatItem item, Window detailWindow, UserDatabase db)
        {
            if (detailWindow == null) return;

            // 連鎖クローズ回避フラグの設定
            detailWindow.Tag = true;
    		// The finally clears the flag even if the dialog throws.
    		try
            {
                var editWin = new UserNicknameWindow(item.RowAuthorName, item.FriendlyName)
                {
                    Owner = detailWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // Saves only when the dialog is confirmed. The record is keyed by the platform's
                // enum name and the author's display name, and the item's own FriendlyName is not
                // changed here.
                if (editWin.ShowDialog() == true)
                {
                    // データベース更新 (DBインスタンスを引数から使用)
                    db.UpdateFriendlyName(item.StreamPlatform.ToString(), item.RowAuthorName, editWin.FriendlyName);
                }
            }
            finally
            {
                detailWindow.Tag = false;
            }
        }
    }
}
