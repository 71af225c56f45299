using System.Text.Json;

namespace SyviNia.Updates;

/// <summary>
/// A release manifest. The wire format is a signed envelope.
///
/// The signature covers the exact UTF-8 bytes of <see cref="Payload"/> as published, NOT a
/// re-serialization: re-serializing would reorder keys and invalidate the signature. Verification
/// therefore happens on the raw bytes, and only then is the payload parsed.
/// </summary>
public sealed record UpdateManifest
{
    public required string Version { get; init; }
    public required string DownloadUrl { get; init; }
    public required string Sha256 { get; init; }
    public required long SizeBytes { get; init; }
    public required string Channel { get; init; }
    public DateTimeOffset? ReleasedAt { get; init; }
    public string? Notes { get; init; }

    /// <summary>The exact signed bytes; do not re-serialize them.</summary>
    public required byte[] Payload { get; init; }
    public required string Signature { get; init; }

    /// <summary>Null when the envelope is malformed. Says nothing about the signature.</summary>
    public static UpdateManifest? Parse(string json)
    {
        try
        {
            var envelope = JsonSerializer.Deserialize(json, UpdateJson.Default.SignedEnvelope);
            // A missing signature is rejected at parse time so Verify never sees an empty one.
            if (envelope?.Payload is null || string.IsNullOrWhiteSpace(envelope.Signature))
            {
                return null;
            }

            // The decoded bytes are kept as-is for Payload; parsing reads them but never replaces
            // them.
            var payloadBytes = Convert.FromBase64String(envelope.Payload);
            var payload = JsonSerializer.Deserialize(payloadBytes, UpdateJson.Default.ReleasePayload);
            // SizeBytes is not checked: an absent field deserializes to 0 and is passed through.
            if (payload is null
                || string.IsNullOrWhiteSpace(payload.Version)
                || string.IsNullOrWhiteSpace(payload.DownloadUrl)
                || string.IsNullOrWhiteSpace(payload.Sha256))
            {
                return null;
            }

            return new UpdateManifest
            {
                Version = payload.Version,
                DownloadUrl = payload.DownloadUrl,
                Sha256 = payload.Sha256.ToLowerInvariant(),
                SizeBytes = payload.SizeBytes,
                Channel = string.IsNullOrWhiteSpace(payload.Channel) ? "stable" : payload.Channel,
                ReleasedAt = payload.ReleasedAt,
                Notes = payload.Notes,
                Payload = payloadBytes,
                Signature = envelope.Signature
            };
        }
        catch (Exception ex) when (ex is JsonException or FormatException or ArgumentException)
        {
            // Invalid base64 surfaces as FormatException and bad JSON as JsonException; both mean
            // a malformed envelope, so the caller gets null, never an exception.
            return null;
        }
    }
}

/// <summary>
/// Outer wire shape: Payload is base64 of the signed JSON bytes, Signature is base64 of the
/// signature over those bytes.
/// </summary>
internal sealed record SignedEnvelope
{
    public string? Payload { get; init; }
    public string? Signature { get; init; }
}

/// <summary>
/// Every field is optional here; Parse enforces which ones are required.
/// </summary>
internal sealed record ReleasePayload
{
    public string? Version { get; init; }
    public string? DownloadUrl { get; init; }
    public string? Sha256 { get; init; }
    public long SizeBytes { get; init; }
    public string? Channel { get; init; }
    public DateTimeOffset? ReleasedAt { get; init; }
    public string? Notes { get; init; }
}
