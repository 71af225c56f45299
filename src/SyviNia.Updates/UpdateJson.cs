using System.Text.Json.Serialization;

namespace SyviNia.Updates;

/// <summary>
/// AOT-safe JSON serialization context for the update feature.
/// </summary>
[JsonSourceGenerationOptions(PropertyNameCaseInsensitive = true)]
[JsonSerializable(typeof(SignedEnvelope))]
[JsonSerializable(typeof(ReleasePayload))]
internal sealed partial class UpdateJson : JsonSerializerContext
{
}
