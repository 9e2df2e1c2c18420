/*
 * Models one chat event deserialized from JSON. A few top-level fields map to settable properties,
 * while the source payload is kept whole in RowData, and each Row* property other than RowData
 * reads a path inside it on every access. Path lookups go through GetTargetElement, which returns
 * null for any missing or non-object step. GetStringFromRowData and GetBoolFromRowData turn a null
 * result into an empty string or false. RowMessageEx splits the message array into text and emoji
 * MessageParts, and FriendlyName caches its payload value until it is set from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelleNo
{
    public class ChatItem
    {
        /// <summary>
        /// Top-level keys of the event JSON. The author and rowData keys further down instead name
        /// fields inside rowData.
        /// </summary>
        private const string DefaultChatItemStreamPlatform = "streamPlatform";
        /// <summary>
        /// The attribute names a constant declared further down; const members can be used anywhere
        /// in the class, so their order does not matter. RowData is kept as a raw JsonElement. When
        /// the JSON has no rowData it stays default (Undefined), and every lookup treats that as no
        /// data.
        /// </summary>
        [JsonPropertyName(DefaultChatItemRowData)]
        public JsonElement RowData { get; set; } = default;
        private const string DefaultChatItemType = "type";
        private const string DefaultChatItemLogMessage = "logMessage";
        private const string DefaultChatItemRowData = "rowData";
        private const string DefaultChatItemTime = "time";
        private const string DefaultChatItemViewerCount = "viewer_count";
        private const string DefaultChatItemLikeCount = "like_count";
        private const string DefaultChatItemIsMembershipGift = "isMembershipGift";
        private const string DefaultChatItemGiftCount = "giftCount";
        private const string DefaultChatItemIsMembershipItem = "isMembershipItem";
        [JsonPropertyName(DefaultChatItemIsMembershipGift)]
        public bool IsMembershipGift { get; set; } = false;
        [JsonPropertyName(DefaultChatItemGiftCount)]
        public bool GiftCount { get; set; } = false;
        [JsonPropertyName(DefaultChatItemIsMembershipItem)]
        public bool IsMembershipItem { get; set; } = false;
        /// <summary>
        /// Excluded from JSON, so these three flags start false and only code can set them.
        /// </summary>
        [JsonIgnore]
        public bool IsMembershipRedeem { get; set; } = false;
        [JsonIgnore]
        public bool IsMembershipJoin { get; set; } = false;
        [JsonIgnore]
        public bool IsMembershipRenewal { get; set; } = false;
        /// <summary>
        /// Parent key for every RowAuthor* lookup.
        /// </summary>
        private const string DefaultChatItemRowAuthor = "author";
        [JsonIgnore]
        public string RowAuthorBadgeUrl => GetStringFromRowData(DefaultChatItemRowAuthor, DefaultChatItemRowAuthorBadgeUrl);
        private const string DefaultChatItemRowAuthorBadgeUrl = "badgeUrl";
        [JsonIgnore]
        public string RowAuthorType => GetStringFromRowData(DefaultChatItemRowAuthor, DefaultChatItemRowAuthorType);
        private const string DefaultChatItemRowAuthorType = "type";
        [JsonIgnore]
        public bool RowAuthorIsVerified => GetBoolFromRowData(DefaultChatItemRowAuthor, DefaultChatItemRowAuthorIsVerified);
        private const string DefaultChatItemRowAuthorIsVerified = "isVerified";
        [JsonIgnore]
        public bool RowAuthorIsChatOwner => GetBoolFromRowData(DefaultChatItemRowAuthor, DefaultChatItemRowAuthorIsChatOwner);
        private const string DefaultChatItemRowAuthorIsChatOwner = "isChatOwner";
        [JsonIgnore]
        public bool RowAuthorIsChatSponsor => GetBoolFromRowData(DefaultChatItemRowAuthor, DefaultChatItemRowAuthorIsChatSponsor);
        private const string DefaultChatItemRowAuthorIsChatSponsor = "isChatSponsor";
        [JsonIgnore]
        public bool RowAuthorIsChatModerator => GetBoolFromRowData(DefaultChatItemRowAuthor, DefaultChatItemRowAuthorIsChatModerator);
        private const string DefaultChatItemRowAuthorIsChatModerator = "isChatModerator";
        [JsonIgnore]
        public string RowAuthorChannelId => GetStringFromRowData(DefaultChatItemRowAuthor, DefaultChatItemRowAuthorChannelId);
        private const string DefaultChatItemRowAuthorChannelId = "channelId";
        [JsonIgnore]
        public string RowAuthorChannelUrl => GetStringFromRowData(DefaultChatItemRowAuthor, DefaultChatItemRowAuthorChannelUrl);
        private const string DefaultChatItemRowAuthorChannelUrl = "channelUrl";
        [JsonIgnore]
        public string RowAuthorName => GetStringFromRowData(DefaultChatItemRowAuthor, DefaultChatItemRowAuthorName);
        private const string DefaultChatItemRowAuthorName = "name";
        [JsonIgnore]
        public string RowAuthorImageUrl => GetStringFromRowData(DefaultChatItemRowAuthor, DefaultChatItemRowAuthorImageUrl);
        private const string DefaultChatItemRowAuthorImageUrl = "imageUrl";
        [JsonIgnore]
        public string RowType => GetStringFromRowData(DefaultChatItemRowType);
        private const string DefaultChatItemRowType = "type";
        [JsonIgnore]
        public string RowId => GetStringFromRowData(DefaultChatItemRowId);
        private const string DefaultChatItemRowId = "id";
        [JsonIgnore]
        public string RowTimeStamp => GetStringFromRowData(DefaultChatItemRowTimeStamp);
        [JsonIgnore]
        public string RowElapsedTime => GetStringFromRowData(DefaultChatItemRowElapsedTime);
        [JsonIgnore]
        public string RowDateTime => GetStringFromRowData(DefaultChatItemRowDateTime);
        /// <summary>
        /// Plain message text; the structured form with emoji is RowMessageEx.
        /// </summary>
        [JsonIgnore]
        public string RowMessage => GetStringFromRowData(DefaultChatItemRowMessage);
        private const string DefaultChatItemRowContent = "content";
        private const string DefaultChatItemRowTimeStamp = "timestamp";
        private const string DefaultChatItemRowElapsedTime = "elapsedTime";
        private const string DefaultChatItemRowDateTime = "datetime";
        private const string DefaultChatItemRowMessage = "message";
        private const string DefaultChatItemRowMessageEx = "messageEx";
        private const string DefaultChatItemRowMessageExId = "id";
        private const string DefaultChatItemRowMessageExUrl = "url";
        private const string DefaultChatItemRowMessageExTxt = "txt";
        private const string DefaultChatItemRowAmountValue = "amountValue";
        private const string DefaultChatItemRowAmountString = "amountString";
        private const string DefaultChatItemRowCurrency = "currency";
        private const string DefaultChatItemRowBgColor = "bgColor";
        /// <summary>ユーザーが設定したニックネーム（視聴者リストから注入される）</summary>
        [JsonIgnore]
        private string _friendlyName;

        /// <summary>アイテムの排他制御用フラグ</summary>
        [JsonIgnore]
        public bool IsDetailOpening { get; set; } = false;

        /// <summary>
        /// A null backing field means "not loaded yet". The first get reads friendlyName from the
        /// top of rowData and stores it, even when the result is an empty string, so later gets
        /// skip the lookup. Setting null makes the next get read the payload again; any other value
        /// overrides it.
        /// </summary>
        public string FriendlyName
        {
            get
            {
                if (_friendlyName == null)
                    _friendlyName = GetStringFromRowData(DefaultChatItemFriendlyName);

                return _friendlyName;
            }
            set
            {
                // 外部（userViewPage経由など）からセットされた場合に呼び出し
                _friendlyName = value;
            }
        }
        private const string DefaultChatItemFriendlyName = "friendlyName";
        [JsonIgnore]
        public List<MessagePart> RowMessageEx
        {
            // Builds a new list on every access from rowData.messageEx; a missing or non-array
            // value gives an empty list. Example: ["hi", {"type":"text","content":"yo"},
            // {"id":"e1","txt":"x","url":"u"}] yields text "hi", text "yo" and one emoji part.
            // Array items that are neither strings nor objects are skipped.
            get
            {
                var parts = new List<MessagePart>();
                var target = GetTargetElement(DefaultChatItemRowMessageEx);

                if (target != null)
                {
                    var element = target.Value;

                    if (element.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var item in element.EnumerateArray())
                        {
                            if (item.ValueKind == JsonValueKind.String)
                            {
                                // Bare strings become text parts directly, with variation
                                // selectors removed.
                                parts.Add(new MessagePart { Type = MessagePart.TypeText, Content = CleanText(item.GetString() ?? "") });
                            }
                            else if (item.ValueKind == JsonValueKind.Object)
                            {
                                // Only an object whose type equals the text type value counts as
                                // text. An object with any other type, or with no type, goes to
                                // the emoji branch.
                                bool isTextObject = false;

                                // typeプロパティを持ち、かつそれが "text" である場合を判定
                                if (item.TryGetProperty(DefaultChatItemRowType, out var typeProp))
                                {
                                    if (typeProp.GetString() == MessagePart.TypeText)
                                    {
                                        isTextObject = true;
                                    }
                                }

                                if (isTextObject)
                                {
                                    // テキストオブジェクトの場合は content を抽出
                                    string content = item.TryGetProperty(DefaultChatItemRowContent, out var c) ? CleanText(c.GetString() ?? "") : "";
                                    // A text object without content still adds a part, with empty
                                    // content.
                                    parts.Add(new MessagePart { Type = MessagePart.TypeText, Content = content });
                                }
                                else
                                {
                                    // それ以外（typeプロパティなしなど）は絵文字情報として処理
                                    var emoji = JsonSerializer.Deserialize<ChatEmojiItem>(item.GetRawText());
                                    // The whole object is re-read as a ChatEmojiItem, so only its
                                    // id, txt and url keys are used, and any missing key stays an
                                    // empty string.
                                    if (emoji != null)
                                    {
                                        parts.Add(new MessagePart
                                        {
                                            Type = MessagePart.TypeEmoji,
                                            Id = emoji.Id,
                                            Content = CleanText(emoji.Txt),
                                            Url = emoji.Url
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                return parts;
            }
        }

        [JsonIgnore]
        public string RowAmountValue => GetStringFromRowData(DefaultChatItemRowAmountValue);
        [JsonIgnore]
        public string RowAmountString => GetStringFromRowData(DefaultChatItemRowAmountString);
        [JsonIgnore]
        public string RowCurrency => GetStringFromRowData(DefaultChatItemRowCurrency);
        [JsonIgnore]
        public string RowBgColor => GetStringFromRowData(DefaultChatItemRowBgColor);
        /// <summary>
        /// Any non-empty amountString marks a paid message. A non-string amountString also counts,
        /// since its raw JSON text is non-empty.
        /// </summary>
        [JsonIgnore]
        public bool IsSuperChat => !string.IsNullOrEmpty(GetStringFromRowData(DefaultChatItemRowAmountString));
        /// <summary>
        /// rowDataから指定したパスのJsonElementを安全に抽出する
        /// </summary>
        private JsonElement? GetTargetElement(params string[] propertyNames)
        {
            // Default RowData is Undefined and has no properties to search, so both it and JSON
            // null give no result.
            if (RowData.ValueKind == JsonValueKind.Undefined || RowData.ValueKind == JsonValueKind.Null)
                return null;

            // Example: ("author","name") steps into author, then name. If author is missing the
            // result is null rather than an exception, and passing no names returns RowData
            // itself.
            var current = RowData;
            foreach (var name in propertyNames)
            {
                // Only objects are searched; an intermediate value such as author given as null
                // or a string ends the path, since TryGetProperty would throw on it.
                if (current.ValueKind == JsonValueKind.Object && current.TryGetProperty(name, out var next))
                {
                    current = next;
                }
                else
                {
                    return null;
                }
            }
            // Returns the element even when it is JSON null; the callers decide how to treat that.
            return current;
        }

        /// <summary>
        /// YouTube等の生データ（rowData）から文字列を取り出す詳細実装
        /// スーパーチャット（amountString）やチャット本体（content）を抽出
        /// </summary>
        private string GetStringFromRowData(params string[] propertyNames)
        {
            // Example: an amountValue of 500 is a JSON number, so it comes back as the text "500".
            var target = GetTargetElement(propertyNames);
            // Missing paths and JSON null both read as an empty string.
            if (target == null || target.Value.ValueKind == JsonValueKind.Null) return string.Empty;

            // 文字列ならそのまま、null は空文字、それ以外ならJSON形式で返す
            return target.Value.ValueKind == JsonValueKind.String
                ? target.Value.GetString() ?? string.Empty
                : target.Value.GetRawText();
        }

        /// <summary>
        /// 指定したパスの値を bool として安全に取得する
        /// </summary>
        private bool GetBoolFromRowData(params string[] propertyNames)
        {
            // String values parse case-insensitively, so "True" and "true" both give true. Numbers
            // such as 1 give false.
            var target = GetTargetElement(propertyNames);
            if (target == null) return false;

            // JSONの型に応じて適切に変換
            return target.Value.ValueKind switch
            {
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.String => bool.TryParse(target.Value.GetString(), out var b) && b,
                _ => false
            };
        }

        /// <summary>
        /// Removes each UTF-16 unit from U+FE00 to U+FE0F. For example, a symbol followed by U+FE0F
        /// keeps only the symbol, and all other characters pass through unchanged.
        /// </summary>
        private string CleanText(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;
            // 異体字セレクタを除去
            return new string(input.Where(c => c < 0xFE00 || c > 0xFE0F).ToArray());
        }

        private const string DefaultChatMsgTypeInfo = "info";
        private const string DefaultChatMsgTypeStatus = "status";
        private const string DefaultChatMsgTypeError = "error";
        private const string DefaultChatMsgTypeWarning = "warning";
        private const string DefaultChatMsgTypeChat = "chat";
        private const string DefaultChatMsgTypeStats = "stats";
        /// <summary>
        /// New items count as chat messages unless the JSON's type says otherwise.
        /// </summary>
        private const ChatMsgType DefaultChatMsgType = ChatMsgType.Chat;

        [JsonConverter(typeof(JsonStringEnumConverter))]// JSON変換専用
        public enum ChatMsgType
        {
            [JsonPropertyName(DefaultChatMsgTypeInfo)] Info,
            [JsonPropertyName(DefaultChatMsgTypeStatus)] Status,
            [JsonPropertyName(DefaultChatMsgTypeError)] Error,
            [JsonPropertyName(DefaultChatMsgTypeWarning)] Warning,
            [JsonPropertyName(DefaultChatMsgTypeChat)] Chat,
            [JsonPropertyName(DefaultChatMsgTypeStats)] Stats,
            [JsonPropertyName(DefaultChatMsgTypeError)] Debug
        }

        /// <summary>
        /// Keeps this default when the JSON has no streamPlatform. ChatUiHelper passes the enum's
        /// name string to the database as the platform key.
        /// </summary>
        [JsonPropertyName(DefaultChatItemStreamPlatform)]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public StreamPlatform StreamPlatform { get; set; } = StreamPlatform.YouTube;

        [JsonPropertyName(DefaultChatItemType)]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ChatMsgType Type { get; set; } = DefaultChatMsgType;

        [JsonPropertyName(DefaultChatItemLogMessage)]
        public string LogMessage { get; set; } = "";

        [JsonPropertyName(DefaultChatItemViewerCount)]
        public string ViewerCount { get; set; } = "0/0"; // "current/max"

        [JsonPropertyName(DefaultChatItemLikeCount)]
        public string LikeCount { get; set; } = "0";

        [JsonPropertyName(DefaultChatItemTime)]
        public string TimeStamp { get; set; } = "";

        /// <summary>
        /// Not part of the JSON; it starts empty and only code sets it.
        /// </summary>
        [JsonIgnore]
        public string VisitIconUrl { get; set; } = "";
    }
}
