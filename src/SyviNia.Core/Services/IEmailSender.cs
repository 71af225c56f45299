/*
 * Asynchronous email contract: a boolean configuration check and a send of one EmailMessage.
 */
namespace SyviNia.Core.Services;

public interface IEmailSender
{
    Task<bool> IsConfiguredAsync(CancellationToken cancellationToken = default);

    Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default);
}
