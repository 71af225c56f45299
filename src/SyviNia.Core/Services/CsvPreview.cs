namespace SyviNia.Core.Services;

/// <summary>
/// Raw preview of a CSV file: the detected headers and a small sample of rows.
/// </summary>
public sealed record CsvPreview(
    IReadOnlyList<string> Headers,
    IReadOnlyList<IReadOnlyList<string>> SampleRows);
