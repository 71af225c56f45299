/*
 * Maps each Schedule C expense line to the form's printed line number and label, using one ordered
 * table that also supplies the list of expense lines. Describe combines the two lookups into list
 * text and handles None before any lookup.
 */
namespace SyviNia.Core.Models;

/// <summary>The form's line numbers and labels for each <see cref="ScheduleCLine"/>.</summary>
public static class ScheduleCLines
{
    /// <summary>
    /// Each entry names a different line, and the table's order sets the order of ExpenseLines.
    /// Numbers are strings because some, like "20a", carry a letter.
    /// </summary>
    private static readonly (ScheduleCLine Line, string Number, string Label)[] Lines =
    [
        (ScheduleCLine.Advertising, "8", "Advertising"),
        (ScheduleCLine.CarAndTruck, "9", "Car and truck expenses"),
        (ScheduleCLine.CommissionsAndFees, "10", "Commissions and fees"),
        (ScheduleCLine.Contract, "11", "Contract labor"),
        (ScheduleCLine.Insurance, "15", "Insurance (other than health)"),
        (ScheduleCLine.LegalAndProfessionalServices, "17", "Legal and professional services"),
        (ScheduleCLine.OfficeExpense, "18", "Office expense"),
        (ScheduleCLine.RentVehiclesMachinery, "20a", "Rent or lease: vehicles, machinery, equipment"),
        (ScheduleCLine.RentOtherBusinessProperty, "20b", "Rent or lease: other business property"),
        (ScheduleCLine.Repairs, "21", "Repairs and maintenance"),
        (ScheduleCLine.Supplies, "22", "Supplies"),
        (ScheduleCLine.Taxes, "23", "Taxes and licenses"),
        (ScheduleCLine.TravelAndMeals, "24a", "Travel"),
        (ScheduleCLine.MealsExpensedAt50Percent, "24b", "Deductible meals"),
        (ScheduleCLine.OtherExpenses, "27a", "Other expenses"),
    ];

    /// <summary>Every expense line, in the form's order.</summary>
    public static IReadOnlyList<ScheduleCLine> ExpenseLines { get; } = [.. Lines.Select(line => line.Line)];

    /// <summary>
    /// A line not in the table, such as None, makes FirstOrDefault return the default tuple, whose
    /// Number is null, so the result is an empty string.
    /// </summary>
    public static string Number(ScheduleCLine line) => Lines.FirstOrDefault(entry => entry.Line == line).Number ?? string.Empty;

    /// <summary>
    /// The same fallback applies here: a line not in the table, such as None, reads as "Not
    /// reported".
    /// </summary>
    public static string Label(ScheduleCLine line) => Lines.FirstOrDefault(entry => entry.Line == line).Label ?? "Not reported";

    /// <summary>How a line reads in a list, e.g. "Line 22 — Supplies"; None reads as not reported.</summary>
    public static string Describe(ScheduleCLine line) =>
        line == ScheduleCLine.None ? "Not reported on Schedule C" : $"Line {Number(line)} — {Label(line)}";
}
