using System.Globalization;

namespace SyviNia.Core;

/// <summary>
/// Canonical formatting helpers. The app is hard-wired to US formats so that
/// statements render the same way regardless of the host machine's locale.
/// </summary>
public static class UsFormats
{
    /// <summary>
    /// The cached en-US culture is shared by every helper below, so output never follows the
    /// machine's locale.
    /// </summary>
    public static CultureInfo Culture { get; } = CultureInfo.GetCultureInfo("en-US");

    /// <summary>
    /// Custom patterns use the culture only for month names, e.g. MediumDate renders March 5, 2024
    /// as "Mar 5, 2024".
    /// </summary>
    public const string ShortDate = "MM/dd/yyyy";
    public const string MediumDate = "MMM d, yyyy";
    public const string DayAndMonth = "MMM d";
    public const string MonthAndYear = "MMMM yyyy";
    public const string MonthAbbreviation = "MMM";
    public const string ShortMonthAndYear = "MMM yyyy";

    public static string Medium(this DateOnly date) => date.ToString(MediumDate, Culture);
    public static string Short(this DateOnly date) => date.ToString(ShortDate, Culture);
    public static string DayMonth(this DateOnly date) => date.ToString(DayAndMonth, Culture);
    public static string MonthYear(this DateOnly date) => date.ToString(MonthAndYear, Culture);
    public static string MonthAbbreviated(this DateOnly date) => date.ToString(MonthAbbreviation, Culture);
    public static string ShortMonthYear(this DateOnly date) => date.ToString(ShortMonthAndYear, Culture);
    /// <summary>
    /// Year-month-day sorts chronologically as plain text and uses no slashes, which file names
    /// cannot hold.
    /// </summary>
    public static string ForFileName(this DateOnly date) => date.ToString("yyyy-MM-dd", Culture);
}
