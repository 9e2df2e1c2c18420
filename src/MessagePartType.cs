/*
 * Four message part kinds, explicitly numbered from Text (0) to Url (3).
 */
namespace BelleNo;

/// <summary>メッセージを構成する部品の種類。</summary>
public enum MessagePartType
{
    Text = 0,
    Emoji = 1,
    Image = 2,
    Url = 3,
}
