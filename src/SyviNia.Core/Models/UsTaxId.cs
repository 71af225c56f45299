namespace SyviNia.Core.Models;

/// <summary>The kinds of US tax identification number a sole proprietor files under.</summary>
public enum TaxIdKind
{
    /// <summary>Employer Identification Number, shaped 12-3456789.</summary>
    Ein,

    /// <summary>Social Security Number, shaped 123-45-6789.</summary>
    Ssn,
}

/// <summary>Naming, shaping and checking US tax identification numbers.</summary>
public static class UsTaxId
{
    public static string Describe(TaxIdKind kind) => kind == TaxIdKind.Ssn ? "SSN" : "EIN";

    public static string PlaceholderFor(TaxIdKind kind) => kind == TaxIdKind.Ssn ? "123-45-6789" : "12-3456789";

    /// <summary>A blank number is valid, since the field is optional; otherwise nine digits, dashed as the kind is or not at all.</summary>
    public static bool IsValid(string? number, TaxIdKind kind)
    {
        if (string.IsNullOrWhiteSpace(number))
        {
            return true;
        }

        var text = number.Trim();
        var digits = Digits(text);
        return digits.Length == 9 && (text == digits || text == Dash(digits, kind));
    }

    /// <summary>The number in its kind's usual shape; a blank number gives null, and one that is not nine digits stays as typed.</summary>
    public static string? Format(string? number, TaxIdKind kind)
    {
        if (string.IsNullOrWhiteSpace(number))
        {
            return null;
        }

        var digits = Digits(number);
        return digits.Length == 9 ? Dash(digits, kind) : number.Trim();
    }

    private static string Digits(string text) => new([.. text.Where(char.IsAsciiDigit)]);

    private static string Dash(string digits, TaxIdKind kind) => kind == TaxIdKind.Ssn
        ? $"{digits[..3]}-{digits[3..5]}-{digits[5..]}"
        : $"{digits[..2]}-{digits[2..]}";
}
