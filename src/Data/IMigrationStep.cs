using Microsoft.Data.Sqlite;

namespace BelleNo.Data;

/// <summary>スキーマを 1 バージョン分更新するマイグレーション手順。</summary>
public interface IMigrationStep
{
    /// <summary>適用後のスキーマバージョン。</summary>
    int TargetVersion { get; }

    /// <summary>指定されたトランザクション内でマイグレーションを適用する。</summary>
    void Apply(SqliteConnection connection, SqliteTransaction transaction);
}
