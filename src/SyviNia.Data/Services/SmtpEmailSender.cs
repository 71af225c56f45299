/*
 * Sends plain-text mail over SMTP using connection settings that are read afresh from the app
 * settings store on every call. SendAsync loads the settings, refuses to continue unless they are
 * usable, builds a MIME message with BuildMessageAsync, then connects, optionally authenticates,
 * sends and disconnects. IsConfiguredAsync uses the same settings read, so callers can check
 * before sending. No connection or settings snapshot is kept between calls.
 */
using System.Globalization;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Services;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace SyviNia.Data.Services;

/// <summary>
/// Sends mail through an SMTP server, with the connection details kept in
/// <see cref="IAppSettingsService" />.
/// </summary>
public sealed class SmtpEmailSender : IEmailSender
{
    private readonly IAppSettingsService _settings;

    public SmtpEmailSender(IAppSettingsService settings)
    {
        _settings = settings;
    }

    public async Task<bool> IsConfiguredAsync(CancellationToken cancellationToken = default)
        => (await ReadSettingsAsync(cancellationToken)).IsUsable;

    public async Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        // Settings are re-read on every send, so edits made in Settings apply to the next mail
        // without a restart.
        var smtp = await ReadSettingsAsync(cancellationToken);
        if (!smtp.IsUsable)
            throw new InvalidOperationException(
                "No mail server is configured. Add one in Settings before sending.");

        var mail = await BuildMessageAsync(message, smtp, cancellationToken);

        // The client is created per send and disposed in the finally block, even when connecting,
        // authenticating or sending throws; in that case the QUIT disconnect is skipped.
        var client = new SmtpClient();
        try
        {
            // UseSsl true means an implicit TLS connection from the start; false means MailKit's
            // StartTls mode, which upgrades a plain connection and fails if the server does not
            // offer STARTTLS.
            await client.ConnectAsync(smtp.Host, smtp.Port,
                smtp.UseSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls,
                cancellationToken);

            // Authentication happens only when a username is set; a missing password is sent as an
            // empty string.
            if (!string.IsNullOrWhiteSpace(smtp.Username))
                await client.AuthenticateAsync(smtp.Username, smtp.Password ?? string.Empty, cancellationToken);

            await client.SendAsync(mail, cancellationToken);
            await client.DisconnectAsync(quit: true, cancellationToken);
        }
        finally
        {
            client.Dispose();
        }
    }

    /// <summary>
    /// Builds the MIME message for a mail.
    /// </summary>
    internal static async Task<MimeMessage> BuildMessageAsync(
        EmailMessage message, SmtpSettings smtp, CancellationToken cancellationToken = default)
    {
        var mail = new MimeMessage();
        // When no display name is set, the address itself is used as the name, for both sender and
        // recipient.
        mail.From.Add(new MailboxAddress(
            string.IsNullOrWhiteSpace(smtp.FromName) ? smtp.FromAddress : smtp.FromName,
            smtp.FromAddress));
        mail.To.Add(new MailboxAddress(
            string.IsNullOrWhiteSpace(message.ToName) ? message.ToAddress : message.ToName,
            message.ToAddress));
        mail.Subject = message.Subject;

        var builder = new BodyBuilder { TextBody = message.Body };
        // The attachment is read from the given file path, so a missing or unreadable file fails
        // here, before any connection is opened.
        if (!string.IsNullOrWhiteSpace(message.AttachmentPath))
            await builder.Attachments.AddAsync(message.AttachmentPath, cancellationToken);

        mail.Body = builder.ToMessageBody();
        return mail;
    }

    private async Task<SmtpSettings> ReadSettingsAsync(CancellationToken cancellationToken)
    {
        var host = await _settings.GetAsync("smtp.host", cancellationToken);
        var port = await _settings.GetAsync("smtp.port", cancellationToken);
        return new SmtpSettings
        {
            Host = host ?? string.Empty,
            Port = int.TryParse(port, CultureInfo.InvariantCulture, out var parsedPort) ? parsedPort : 587,
            UseSsl = await _settings.GetBoolAsync("smtp.useSsl", cancellationToken: cancellationToken),
            Username = await _settings.GetAsync("smtp.username", cancellationToken),
            Password = await _settings.GetAsync("smtp.password", cancellationToken),
            FromAddress = await _settings.GetAsync("smtp.fromAddress", cancellationToken) ?? string.Empty,
            FromName = await _settings.GetAsync("smtp.fromName", cancellationToken),
        };
    }
}
