using SyviNia.Core;

namespace SyviNia.App.Services;

/// <summary>How the views show money: US dollars, through Core's <see cref="Money"/>.</summary>
public sealed class CurrencyFormatter
{
    public string Format(decimal amount) => Money.Format(amount);

    /// <summary>With its sign, e.g. "+$12.50" or "-$12.50".</summary>
    public string FormatSigned(decimal amount) => Money.FormatSigned(amount);
}
