/*
 * Describes one emoji entry read from a chat message's JSON. ChatItem.RowMessageEx deserializes
 * each non-text object into this type and copies its id, text and URL into a MessagePart.
 */
using System.Text.Json.Serialization;

namespace BelleNo
{
    /// <summary>
    /// YouTubeからの絵文字出力春情報　絵文字に適応される
    /// </summary>
    public class ChatEmojiItem
    {
        public const string DefaultChatEmojiItemId = "id";
        public const string DefaultChatEmojiItemTxt = "txt";
        public const string DefaultChatEmojiItemUrl = "url";

        [JsonPropertyName(DefaultChatEmojiItemId)]
        public string Id { get; set; } = string.Empty;

        [JsonPropertyName(DefaultChatEmojiItemTxt)]
        public string Txt { get; set; } = string.Empty;

        [JsonPropertyName(DefaultChatEmojiItemUrl)]
        public string Url { get; set; } = string.Empty;
    }
}
