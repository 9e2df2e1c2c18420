/*
 * One piece of a chat message, either text or an emoji, as built by ChatItem.RowMessageEx. Text
 * parts use Content; emoji parts also carry Id and Url.
 */
using System;
using System.Text.Json.Serialization;

namespace BelleNo
{
    //メッセージ構成単位 テキスト or 絵文字
    public class MessagePart
    {
        /// <summary>
        /// Null properties are left out when serializing, so a text part writes no Url or Id.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Content { get; set; }//テキストの場合
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Url { get; set; }//絵文字の場合
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Id { get; set; }//絵文字の場合
        public const string TypeText = "text";
        public const string TypeEmoji = "emoji";
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Type { get; set; } = TypeText;
    }
}
