namespace BelleNo
{
    /// <summary>
    /// Who posted a chat line; System and Error mark lines made by the app itself.
    /// </summary>
    public enum AuthorRole
    {
        Normal,
        Owner,
        Moderator,
        Member,
        System,
        Error
    }

    public enum LicenseStatus
    {
        Licensed,
        Trialing,
        Expired,
        NotConnected
    }

    public enum MessagePartType
    {
        Text,
        Emoji,
        Image,
        Url
    }

    /// <summary>
    /// None means no platform has been chosen.
    /// </summary>
    public enum StreamPlatform
    {
        None,
        YouTube,
        Twitch,
        TwitCasting,
        NicoNico,
        Other
    }
}
