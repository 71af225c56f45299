using System.Text.RegularExpressions;

namespace SyviNia.Core.Models;

/// <summary>US mailing-address helpers.</summary>
public static partial class UsAddress
{
    /// <summary>
    /// The address as lines that fit on an invoice: the street, then "City, ST 12345". Empty when
    /// no part is filled in.
    /// </summary>
    public static string Format(string? street, string? city, string? state, string? postalCode)
    {
        var stateCode = UsStates.Find(state)?.Code ?? state?.Trim();
        var cityLine = string.Join(", ", new[] { city?.Trim(), stateCode }.Where(part => !string.IsNullOrWhiteSpace(part)));
        if (!string.IsNullOrWhiteSpace(postalCode))
        {
            cityLine = (cityLine + " " + postalCode.Trim()).Trim();
        }

        return string.Join(Environment.NewLine, new[] { street?.Trim(), cityLine }.Where(line => !string.IsNullOrWhiteSpace(line)));
    }

    /// <summary>Five digits, or nine as 12345-6789. A blank ZIP is valid: the field is optional.</summary>
    public static bool IsValidZip(string? postalCode) =>
        string.IsNullOrWhiteSpace(postalCode) || ZipPattern().IsMatch(postalCode.Trim());

    [GeneratedRegex(@"^\d{5}(-?\d{4})?$")]
    private static partial Regex ZipPattern();
}
