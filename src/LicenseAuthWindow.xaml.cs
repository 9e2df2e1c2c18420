/*
 * Posts the trimmed key to the licence server's "auth" path and stores the licence only when a
 * successful reply names a non-empty licensee. Network failures, timeouts and unreadable JSON are
 * reported as no answer. Any other reply counts as a refusal, and the dialog stays open for
 * another try.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace BelleNo
{
    /// <summary>
    /// ライセンスキーをライセンスサーバーに送り、受け入れられたライセンスだけを保存するダイアログ。
    /// The server answers an accepted key with {"licensedTo": ..., "expiry": ... or null}; any other
    /// answer is a refusal.
    /// </summary>
    public partial class LicenseAuthWindow : Window
    {
        private readonly UserDatabase _database;

        public LicenseAuthWindow(UserDatabase db)
        {
            InitializeComponent();
            _database = db;
            TextLicenseKey.Focus();
        }

        private async void Authenticate_Click(object sender, RoutedEventArgs e)
        {
            string key = TextLicenseKey.Text.Trim();
            if (key.Length == 0)
            {
                MessageBox.Show(this, AppMessages.DialogLicenseKeyEmpty, AppMessages.DialogInputErrorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Disabled while the request is awaited so a second click can't start another one;
            // finally turns it back on whichever way the request ends.
            BtnAuthenticate.IsEnabled = false;
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                // The relative "auth" resolves against the base URL, whose trailing slash keeps
                // its path; the body is sent as {"key": ...}.
                using var response = await client.PostAsJsonAsync(new Uri(new Uri(AppConstants.LicenseServerUrl), "auth"), new { key });
                var answer = response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<LicenseAnswer>() : null;
                if (answer?.LicensedTo is { Length: > 0 } licensee)
                {
                    // Setting DialogResult closes the dialog and reports true to the caller.
                    _database.SaveLicense(key, licensee, answer.Expiry);
                    DialogResult = true;
                    return;
                }
                MessageBox.Show(this, AppMessages.DialogLicenseRefused, AppMessages.DialogErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException)
            {
                MessageBox.Show(this, string.Format(AppMessages.DialogLicenseNoAnswer, ex.Message), AppMessages.DialogErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                BtnAuthenticate.IsEnabled = true;
            }
        }

        private sealed record LicenseAnswer(string? LicensedTo, DateTime? Expiry);
    }
}
