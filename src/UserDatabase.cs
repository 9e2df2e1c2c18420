/*
 * Keeps nicknames and the licence row in one SQLite file, opening a new connection for each call.
 * The constructor runs Migrate before any other method can run, so queries can rely on the tables
 * and the licence row with id 1. Nicknames are keyed by platform and author name. Licence state is
 * worked out on each read from the stored key, expiry and trial start, all compared in UTC.
 */
using System;
using System.Globalization;
using System.Linq;
using BelleNo.Data;
using Microsoft.Data.Sqlite;

namespace BelleNo
{
    /// <summary>
    /// Viewers' nicknames and the licence or trial state, kept in one SQLite file whose schema is
    /// brought up to date when the database is opened.
    /// </summary>
    public class UserDatabase
    {
        /// <summary>
        /// Applied in TargetVersion order; a schema change is a new step with the next version
        /// listed here.
        /// </summary>
        private static readonly IMigrationStep[] Migrations = { new InitialSchemaMigration() };

        private readonly string _connectionString;

        public UserDatabase(string path)
        {
            _connectionString = new SqliteConnectionStringBuilder { DataSource = path }.ToString();
            Migrate();
        }

        private SqliteConnection Open()
        {
            var connection = new SqliteConnection(_connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Applies, each in its own transaction, every step above PRAGMA user_version.
        /// </summary>
        private void Migrate()
        {
            using var connection = Open();
            using var read = connection.CreateCommand();
            read.CommandText = "PRAGMA user_version";
            // user_version is 0 in a new file, so every step runs; SQLite returns it as a 64-bit
            // integer, hence the long cast.
            long version = (long)read.ExecuteScalar()!;

            foreach (var step in Migrations.OrderBy(s => s.TargetVersion).Where(s => s.TargetVersion > version))
            {
                // A step and its version bump commit together; if the step throws, disposing the
                // uncommitted transaction rolls it back and the version stays at the last
                // committed step.
                using var transaction = connection.BeginTransaction();
                step.Apply(connection, transaction);
                using var write = connection.CreateCommand();
                write.Transaction = transaction;
                // PRAGMA takes no parameters; the version is an int from the step itself.
                write.CommandText = $"PRAGMA user_version = {step.TargetVersion}";
                write.ExecuteNonQuery();
                transaction.Commit();
            }
        }

        public void UpdateFriendlyName(string platform, string authorName, string friendlyName)
        {
            using var connection = Open();
            using var command = connection.CreateCommand();
            // INSERT OR REPLACE overwrites the row with the same platform and author name, so
            // saving twice leaves one nickname.
            command.CommandText = "INSERT OR REPLACE INTO nickname (platform, author_name, friendly_name) VALUES ($platform, $author, $friendly)";
            command.Parameters.AddWithValue("$platform", platform);
            command.Parameters.AddWithValue("$author", authorName);
            command.Parameters.AddWithValue("$friendly", friendlyName);
            command.ExecuteNonQuery();
        }

        public string GetFriendlyName(string platform, string authorName)
        {
            using var connection = Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT friendly_name FROM nickname WHERE platform = $platform AND author_name = $author";
            command.Parameters.AddWithValue("$platform", platform);
            command.Parameters.AddWithValue("$author", authorName);
            // No row gives an empty string, which callers treat as no nickname.
            return command.ExecuteScalar() as string ?? string.Empty;
        }

        /// <summary>
        /// A stored licence is Licensed until its expiry (none means no end); without one the trial
        /// runs for AppConstants.TrialDays from the row's trial start. licensedTo is the text to show.
        /// </summary>
        public LicenseStatus GetLicenseStatus(out DateTime? expiryDate, out string licensedTo)
        {
            using var connection = Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT license_key, licensed_to, expiry, trial_start FROM license WHERE id = 1";
            using var reader = command.ExecuteReader();
            reader.Read();
            DateTime now = DateTime.UtcNow;

            // A non-empty key means a licence was saved; its expiry, if any, decides between
            // Licensed and Expired.
            if (!reader.IsDBNull(0) && reader.GetString(0).Length > 0)
            {
                // SaveLicense stores UTC text, and ParseUtc reads it back as UTC, so the
                // comparison with UtcNow needs no time-zone step.
                expiryDate = reader.IsDBNull(2) ? null : ParseUtc(reader.GetString(2));
                if (expiryDate is null || expiryDate > now)
                {
                    licensedTo = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
                    return LicenseStatus.Licensed;
                }
                licensedTo = AppMessages.LicenseExpired;
                return LicenseStatus.Expired;
            }

            // trial_start comes from SQLite's CURRENT_TIMESTAMP, which is UTC text; a trial
            // starting at 09:00 with TrialDays 14 ends at 09:00 fourteen days later.
            DateTime trialEnd = ParseUtc(reader.GetString(3)).AddDays(AppConstants.TrialDays);
            expiryDate = trialEnd;
            if (now < trialEnd)
            {
                TimeSpan remaining = trialEnd - now;
                // Both the whole days and the full TimeSpan go to the message: with 3 days 5 hours
                // left it gets 3 and 3.05:00:00.
                licensedTo = string.Format(AppMessages.LicenseTrialRemaining, remaining.Days, remaining);
                return LicenseStatus.Trialing;
            }
            // Expired covers both an ended trial and an expired licence; only the message text
            // differs.
            licensedTo = AppMessages.LicenseTrialEnded;
            return LicenseStatus.Expired;
        }

        /// <summary>
        /// Stores a licence that the licence server accepted.
        /// </summary>
        public void SaveLicense(string key, string licensedTo, DateTime? expiry)
        {
            using var connection = Open();
            using var command = connection.CreateCommand();
            command.CommandText = "UPDATE license SET license_key = $key, licensed_to = $to, expiry = $expiry WHERE id = 1";
            command.Parameters.AddWithValue("$key", key);
            command.Parameters.AddWithValue("$to", licensedTo);
            // A null expiry is stored as NULL, which GetLicenseStatus reads as no end; a Local or
            // Unspecified value is taken as local time and converted to UTC.
            command.Parameters.AddWithValue("$expiry", expiry is null ? DBNull.Value : expiry.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Text without a zone is taken as UTC, and the result has Kind Utc.
        /// </summary>
        private static DateTime ParseUtc(string text) =>
            DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
    }
}
