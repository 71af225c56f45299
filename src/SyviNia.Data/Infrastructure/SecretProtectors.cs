/*
 * Two ISecretProtector implementations. The Windows one encrypts UTF-8 text with DPAPI under the
 * current user's account and carries the ciphertext as Base64. The other reports IsSupported as
 * false and throws PlatformNotSupportedException from both methods, so a caller has to check
 * IsSupported first.
 */
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using SyviNia.Core.Abstractions;

namespace SyviNia.Data.Infrastructure;

/// <summary>Windows DPAPI, for the current user.</summary>
[SupportedOSPlatform("windows")]
public sealed class DpapiSecretProtector : ISecretProtector
{
    public bool IsSupported => true;

    public string Protect(string plainText) =>
        Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser));

    /// <summary>
    /// Only Base64 from Protect under the same Windows user decrypts. Malformed Base64 throws
    /// FormatException, and data DPAPI cannot open throws CryptographicException.
    /// </summary>
    public string Unprotect(string protectedText) =>
        Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedText), null, DataProtectionScope.CurrentUser));
}

/// <summary>A platform with no secure store: it protects nothing, so no secret is stored there.</summary>
public sealed class UnprotectedSecretProtector : ISecretProtector
{
    public bool IsSupported => false;

    public string Protect(string plainText) =>
        throw new PlatformNotSupportedException("This platform has no secure store for secrets.");

    public string Unprotect(string protectedText) =>
        throw new PlatformNotSupportedException("This platform has no secure store for secrets.");
}
