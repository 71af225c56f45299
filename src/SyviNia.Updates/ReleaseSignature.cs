using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace SyviNia.Updates;

/// <summary>
/// Verifies a release manifest's Ed25519 signature against the public key compiled into this build.
///
/// Raw 32-byte key and 64-byte signature — no PEM, no DER.
/// </summary>
public sealed class ReleaseSignature
{
    /// <summary>Base64 of the 32-byte Ed25519 public key.</summary>
    public const string SyviNiaPublicKey = "kzNirmcOgeI0aAV3h4IoHljfNrB+Yf895U4MladD134=";

    private const int Ed25519PublicKeyLength = 32;

    private readonly byte[] _publicKey;

    /// <param name="publicKeyBase64">
    /// Base64 of the 32-byte Ed25519 public key. Null or malformed input yields an instance that refuses
    /// every signature.
    /// </param>
    public ReleaseSignature(string? publicKeyBase64)
    {
        // Decoding failures are absorbed here so construction never throws; CanVerify then reports
        // false.
        _publicKey = Decode(publicKeyBase64);
    }

    /// <summary>Uses the public half compiled into this build.</summary>
    public ReleaseSignature() : this(SyviNiaPublicKey)
    {
    }

    /// <summary>False when the public key is missing or not 32 bytes long.</summary>
    public bool CanVerify => _publicKey.Length == Ed25519PublicKeyLength;

    /// <param name="payload">The exact UTF-8 bytes of the signed payload, not a re-serialization.</param>
    /// <param name="signatureBase64">The base64 signature.</param>
    public bool Verify(byte[] payload, string signatureBase64)
    {
        // A wrong-length key would make the key parameters constructor throw, so it is rejected
        // before any crypto work.
        if (!CanVerify || string.IsNullOrWhiteSpace(signatureBase64))
        {
            return false;
        }

        try
        {
            // Malformed base64 throws FormatException, caught below and turned into false.
            var signature = Convert.FromBase64String(signatureBase64);
            var verifier = new Ed25519Signer();
            // false selects verification mode; offset 0 reads the 32 key bytes from the start of
            // the array.
            verifier.Init(false, new Ed25519PublicKeyParameters(_publicKey, 0));
            verifier.BlockUpdate(payload, 0, payload.Length);
            // A signature that is not 64 bytes yields false here rather than an exception.
            return verifier.VerifySignature(signature);
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns an empty array, never null, for missing or undecodable input, so CanVerify can test
    /// Length alone.
    /// </summary>
    private static byte[] Decode(string? base64)
    {
        if (string.IsNullOrWhiteSpace(base64))
        {
            return [];
        }

        try
        {
            return Convert.FromBase64String(base64);
        }
        catch (FormatException)
        {
            return [];
        }
    }
}
