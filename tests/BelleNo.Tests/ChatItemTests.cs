/*
 * Checks how engine JSON lines are read into ChatItem with System.Text.Json: a full chat line, the
 * mixed element shapes of messageEx, absent and null fields, and a stats line. Each test parses
 * one literal and reads the values back only through ChatItem's flattened accessors, such as
 * RowAuthorName and RowMessageEx, which pull them out of the nested rowData and author objects.
 */
using System.Text.Json;
using Xunit;

namespace BelleNo.Tests;

public class ChatItemTests
{
    [Fact]
    public void EngineChatLineGivesAuthorMessageAndSuperChat()
    {
        // This is the fullest chat line. A non-empty amountString here goes with IsSuperChat true;
        // the lines below that have no amountString, or a null one, give false.
        var item = JsonSerializer.Deserialize<ChatItem>("""
            {"type":"chat","streamPlatform":"YouTube","rowData":{
              "author":{"name":"たろう","imageUrl":"https://img/1.jpg","channelUrl":"https://yt/ch/1","isChatModerator":true},
              "message":"応援してます","amountString":"￥1,000","bgColor":"4294953512","datetime":"2026/12/14 20:00:05"}}
            """)!;

        Assert.Equal(ChatItem.ChatMsgType.Chat, item.Type);
        Assert.Equal(StreamPlatform.YouTube, item.StreamPlatform);
        Assert.Equal("たろう", item.RowAuthorName);
        Assert.Equal("https://img/1.jpg", item.RowAuthorImageUrl);
        Assert.Equal("https://yt/ch/1", item.RowAuthorChannelUrl);
        Assert.True(item.RowAuthorIsChatModerator);
        Assert.Equal("応援してます", item.RowMessage);
        Assert.Equal("￥1,000", item.RowAmountString);
        // bgColor comes back as the same decimal string that was sent, not as a converted colour.
        Assert.Equal("4294953512", item.RowBgColor);
        Assert.Equal("2026/12/14 20:00:05", item.RowDateTime);
        Assert.True(item.IsSuperChat);
    }

    [Fact]
    public void MessageExReadsStringsTextObjectsAndEmoji()
    {
        // messageEx mixes three element shapes: a bare string, a text object with type and
        // content, and an emoji object with id, txt and url but no type field.
        var item = JsonSerializer.Deserialize<ChatItem>("""
            {"type":"chat","rowData":{"messageEx":[
              "はい\uFE0F",
              {"type":"text","content":"こんにちは"},
              {"id":"e1","txt":":heart:\uFE0F","url":"https://img/heart.png"}]}}
            """)!;

        var parts = item.RowMessageEx;

        Assert.Equal(3, parts.Count);
        Assert.Equal((MessagePart.TypeText, "はい"), (parts[0].Type, parts[0].Content));
        Assert.Equal((MessagePart.TypeText, "こんにちは"), (parts[1].Type, parts[1].Content));
        // The element with id and url is classed as an emoji, and its txt becomes Content.
        Assert.Equal(MessagePart.TypeEmoji, parts[2].Type);
        Assert.Equal(("e1", ":heart:", "https://img/heart.png"), (parts[2].Id, parts[2].Content, parts[2].Url));
    }

    [Fact]
    public void MissingRowDataOrPathGivesEmptyValues()
    {
        // One line has no rowData at all; the other has rowData but no author object inside it.
        var bare = JsonSerializer.Deserialize<ChatItem>("""{"type":"info","logMessage":"接続しました"}""")!;
        var partial = JsonSerializer.Deserialize<ChatItem>("""{"type":"chat","rowData":{"message":"やあ"}}""")!;

        Assert.Equal(ChatItem.ChatMsgType.Info, bare.Type);
        Assert.Equal("接続しました", bare.LogMessage);
        // Missing paths give "" and an empty list rather than null, so callers can read them
        // without null checks.
        Assert.Equal("", bare.RowAuthorName);
        Assert.Equal("", bare.RowMessage);
        Assert.Empty(bare.RowMessageEx);
        Assert.False(bare.IsSuperChat);
        Assert.Equal("", partial.RowAuthorName);
        Assert.False(partial.RowAuthorIsChatOwner);
        Assert.False(partial.IsSuperChat);
        Assert.Equal("", partial.FriendlyName);
    }

    [Fact]
    public void NullFieldsGiveEmptyValues()
    {
        // Explicit JSON nulls are a different case from absent keys, and they must also give ""
        // and false.
        var item = JsonSerializer.Deserialize<ChatItem>("""
            {"type":"chat","rowData":{"author":null,"message":"やあ","amountString":null,"bgColor":null}}
            """)!;

        Assert.Equal("", item.RowAmountString);
        Assert.False(item.IsSuperChat);
        Assert.Equal("", item.RowBgColor);
        Assert.Equal("", item.RowAuthorName);
        Assert.False(item.RowAuthorIsChatOwner);
    }

    [Fact]
    public void StatsLineGivesCounts()
    {
        // Stats counts sit at the top level, not under rowData, and viewer_count stays the raw
        // "120/135" string without being split.
        var item = JsonSerializer.Deserialize<ChatItem>("""{"type":"stats","viewer_count":"120/135","like_count":"42"}""")!;

        Assert.Equal(ChatItem.ChatMsgType.Stats, item.Type);
        Assert.Equal("120/135", item.ViewerCount);
        Assert.Equal("42", item.LikeCount);
    }
}
