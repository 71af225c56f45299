namespace SyviNia.Updates
{
    using global::System.Text.Json.Serialization;

    /// <summary>
    /// AOT-safe JSON serialization context for the update feature.
    /// </summary>
    [JsonSourceGenerationOptions(PropertyNameCaseInsensitive = true)]
    [JsonSerializable(typeof(SignedEnvelope))]
    [JsonSerializable(typeof(ReleasePayload))]
    internal sealed partial class UpdateJson : JsonSerializerContext
    {
    }
}
