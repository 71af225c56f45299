/*
 * Formats decimals as US-culture currency, with a "$" or "USD " prefix or an explicit sign, or as
 * plain two-decimal text; all currency variants build on one cloned format.
 */
using System.Globalization;

namespace SyviNia.Core;

public static class Money
{
    public const string CurrencyCode = "USD";

    public static string Format(decimal amount)
        => amount.ToString("C", FormatFor(useIsoCode: false));

    public static string FormatWithCode(decimal amount)
        => amount.ToString("C", FormatFor(useIsoCode: true));

    public static string FormatSigned(decimal signedAmount)
    {
        var prefix = signedAmount < 0 ? "-" : "+";
        var info = FormatFor(useIsoCode: false);
        // Abs keeps the format's own negative pattern out, so -12.5 gives "-$12.50" and zero gets
        // "+".
        return prefix + Math.Abs(signedAmount).ToString("C", info);
    }

    public static string FormatPlain(decimal amount)
        => amount.ToString("0.00", UsFormats.Culture);

    public static NumberFormatInfo FormatFor(bool useIsoCode)
    {
        // Cloned because the shared culture's format is read-only, and the copy can take a new
        // symbol.
        var info = (NumberFormatInfo)UsFormats.Culture.NumberFormat.Clone();
        info.CurrencySymbol = useIsoCode ? "USD " : "$";
        info.CurrencyDecimalDigits = 2;
        return info;
    }
}
