namespace SyviNia.Core.Services;

/// <summary>One outgoing message, with an optional file attached.</summary>
public sealed record EmailMessage
{
    public required string ToAddress { get; init; }

    public string? ToName { get; init; }

    public required string Subject { get; init; }

    public required string Body { get; init; }

    /// <summary>A file to attach, read when the message is built.</summary>
    public string? AttachmentPath { get; init; }
}
