/*
 * Four internal string constants, each in its own static class, form prefix and suffix pairs for
 * license keys and vector keys.
 */
namespace BelleNo.Security;

internal static class LicenseKeyPrefix
{
    internal const string Value = "BELVAVIA-CH_";
}

internal static class LicenseKeySuffix
{
    internal const string Value = "CHAT-OVERLAY";
}

internal static class VectorKeyPrefix
{
    internal const string Value = "BELLENO_";
}

internal static class VectorKeySuffix
{
    internal const string Value = "VECTOR_KEY";
}
