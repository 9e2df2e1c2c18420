/*
 * Tests UserDatabase against a fresh SQLite file for each test, named with a new GUID in the temp
 * folder; constructing UserDatabase creates the file and starts the trial. Scalar opens its own
 * connection to read or change rows directly, for example to move trial_start into the past, and
 * Dispose deletes the file after each test.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace BelleNo.Tests;

public class UserDatabaseTests : IDisposable
{
    private readonly string _path = Path.Combine(Path.GetTempPath(), $"bellen-{Guid.NewGuid():N}.db");

    public void Dispose()
    {
        // Pooled connections can still hold the file open, and File.Delete would then fail.
        SqliteConnection.ClearAllPools();
        File.Delete(_path);
    }

    [Fact]
    public void NewFileIsTrialingForTheTrialLength()
    {
        var db = new UserDatabase(_path);

        var status = db.GetLicenseStatus(out DateTime? expiry, out string text);

        Assert.Equal(LicenseStatus.Trialing, status);
        // The window is one minute wide because the trial start is stamped just before this check
        // runs.
        Assert.InRange(expiry!.Value, DateTime.UtcNow.AddDays(AppConstants.TrialDays).AddMinutes(-1), DateTime.UtcNow.AddDays(AppConstants.TrialDays));
        // This prefix assumes a 14-day trial: a few seconds after creation, the remaining time
        // reads 13 days 23:5x.
        Assert.StartsWith("試用期間中：残り 13日 23:5", text);
    }

    [Fact]
    public void NicknameIsKeptAcrossReopening()
    {
        var db = new UserDatabase(_path);
        db.UpdateFriendlyName("YouTube", "たろう", "タロさん");
        // The second update for the same platform and name replaces the first nickname.
        db.UpdateFriendlyName("YouTube", "たろう", "たろちゃん");

        var reopened = new UserDatabase(_path);

        Assert.Equal("たろちゃん", reopened.GetFriendlyName("YouTube", "たろう"));
        // The key is platform plus name, so the same name on another platform, or an unknown name,
        // gives "".
        Assert.Equal("", reopened.GetFriendlyName("Twitch", "たろう"));
        Assert.Equal("", reopened.GetFriendlyName("YouTube", "はなこ"));
        // The reopened file carries schema version 1 in user_version.
        Assert.Equal(1L, Scalar("PRAGMA user_version"));
    }

    [Fact]
    public void TrialMovedBackIsExpired()
    {
        var db = new UserDatabase(_path);
        // Moving trial_start back 15 days takes it past the 14-day trial, so the status is Expired
        // and the expiry lies in the past.
        Scalar("UPDATE license SET trial_start = datetime('now', '-15 days')");

        Assert.Equal(LicenseStatus.Expired, db.GetLicenseStatus(out DateTime? expiry, out string text));
        Assert.True(expiry < DateTime.UtcNow);
        Assert.Equal(AppMessages.LicenseTrialEnded, text);
    }

    [Fact]
    public void SavedLicenseIsLicensedUntilItsExpiry()
    {
        var db = new UserDatabase(_path);
        Scalar("UPDATE license SET trial_start = datetime('now', '-15 days')");

        // A saved licence outranks the ended trial: with a future expiry the status is Licensed,
        // and the text carries the licensee name.
        db.SaveLicense("KEY-1", "山田太郎", DateTime.UtcNow.AddDays(30));
        Assert.Equal(LicenseStatus.Licensed, db.GetLicenseStatus(out _, out string licensee));
        Assert.Equal("山田太郎", licensee);

        // A null expiry means the licence has no end date: it stays Licensed and the expiry comes
        // out null.
        db.SaveLicense("KEY-1", "山田太郎", null);
        Assert.Equal(LicenseStatus.Licensed, db.GetLicenseStatus(out DateTime? none, out _));
        Assert.Null(none);

        // A past expiry gives Expired with LicenseExpired, not the trial-ended message.
        db.SaveLicense("KEY-1", "山田太郎", DateTime.UtcNow.AddDays(-1));
        Assert.Equal(LicenseStatus.Expired, db.GetLicenseStatus(out _, out string text));
        Assert.Equal(AppMessages.LicenseExpired, text);
    }

    private object? Scalar(string sql)
    {
        using var connection = new SqliteConnection($"Data Source={_path}");
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        return command.ExecuteScalar();
    }
}
