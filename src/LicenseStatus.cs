/*
 * Four license states numbered 0 to 3, where Licensed (0) is the default value.
 */
namespace BelleNo;

/// <summary>ライセンスの状態。</summary>
public enum LicenseStatus
{
    Licensed = 0,
    Trialing = 1,
    Expired = 2,
    NotConnected = 3,
}
