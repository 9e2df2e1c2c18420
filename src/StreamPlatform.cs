/*
 * Platforms numbered 0 to 5, where None (0) is the enum's default value.
 */
namespace BelleNo;

/// <summary>配信プラットフォーム。</summary>
public enum StreamPlatform
{
    None = 0,
    YouTube = 1,
    Twitch = 2,
    TwitCasting = 3,
    NicoNico = 4,
    Other = 5,
}
