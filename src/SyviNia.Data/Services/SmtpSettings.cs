namespace SyviNia.Data.Services;

/// <summary>The mail server connection SmtpEmailSender reads from the settings.</summary>
public sealed record SmtpSettings
{
    public string Host { get; init; } = string.Empty;

    public int Port { get; init; } = 587;

    /// <summary>Encrypted from the first byte; otherwise STARTTLS.</summary>
    public bool UseSsl { get; init; }

    public string? Username { get; init; }

    public string? Password { get; init; }

    public string FromAddress { get; init; } = string.Empty;

    public string? FromName { get; init; }

    /// <summary>A host, a port and a from address are the least a message can be sent with.</summary>
    public bool IsUsable => !string.IsNullOrWhiteSpace(Host) && Port is > 0 and <= 65535 && !string.IsNullOrWhiteSpace(FromAddress);
}
