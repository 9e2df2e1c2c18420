/*
 * Creates both tables and the single licence row in the caller's transaction, which Migrate
 * commits together with the new user_version.
 */
using Microsoft.Data.Sqlite;

namespace BelleNo.Data;

/// <summary>バージョン 1: ニックネーム表と 1 行だけのライセンス表を作る。</summary>
public sealed class InitialSchemaMigration : IMigrationStep
{
    public int TargetVersion => 1;

    public void Apply(SqliteConnection connection, SqliteTransaction transaction)
    {
        using var command = connection.CreateCommand();
        // Microsoft.Data.Sqlite requires a command to carry the connection's open transaction
        // before it will execute.
        command.Transaction = transaction;
        // trial_start takes its value when the one licence row is inserted here.
        command.CommandText = @"
CREATE TABLE nickname (
    platform TEXT NOT NULL,
    author_name TEXT NOT NULL,
    friendly_name TEXT NOT NULL,
    PRIMARY KEY (platform, author_name)
);
CREATE TABLE license (
    id INTEGER PRIMARY KEY CHECK (id = 1),
    license_key TEXT,
    licensed_to TEXT,
    expiry TEXT,
    trial_start TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP
);
INSERT INTO license (id) VALUES (1);";
        command.ExecuteNonQuery();
    }
}
