/*
 * Six author kinds numbered 0 to 5, where Normal (0) is the enum's default value.
 */
namespace BelleNo;

/// <summary>コメント投稿者の種別。</summary>
public enum AuthorRole
{
    Normal = 0,
    Owner = 1,
    Moderator = 2,
    Member = 3,
    System = 4,
    Error = 5,
}
