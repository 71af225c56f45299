namespace SyviNia.Core.Models;

/// <summary>A US state, district or territory: its USPS code and its name.</summary>
public sealed record UsState(string Code, string Name)
{
    public override string ToString() => Name;
}

/// <summary>The states, DC and the territories, with their statewide base sales-tax rates.</summary>
public static class UsStates
{
    // Statewide base rates in percent, from the published state rate tables; local rates add to them.
    private static readonly (string Code, string Name, decimal Rate)[] Table =
    [
        ("AL", "Alabama", 4m), ("AK", "Alaska", 0m), ("AZ", "Arizona", 5.6m), ("AR", "Arkansas", 6.5m),
        ("CA", "California", 7.25m), ("CO", "Colorado", 2.9m), ("CT", "Connecticut", 6.35m), ("DE", "Delaware", 0m),
        ("DC", "District of Columbia", 6m), ("FL", "Florida", 6m), ("GA", "Georgia", 4m), ("HI", "Hawaii", 4m),
        ("ID", "Idaho", 6m), ("IL", "Illinois", 6.25m), ("IN", "Indiana", 7m), ("IA", "Iowa", 6m),
        ("KS", "Kansas", 6.5m), ("KY", "Kentucky", 6m), ("LA", "Louisiana", 5m), ("ME", "Maine", 5.5m),
        ("MD", "Maryland", 6m), ("MA", "Massachusetts", 6.25m), ("MI", "Michigan", 6m), ("MN", "Minnesota", 6.875m),
        ("MS", "Mississippi", 7m), ("MO", "Missouri", 4.225m), ("MT", "Montana", 0m), ("NE", "Nebraska", 5.5m),
        ("NV", "Nevada", 6.85m), ("NH", "New Hampshire", 0m), ("NJ", "New Jersey", 6.625m), ("NM", "New Mexico", 4.875m),
        ("NY", "New York", 4m), ("NC", "North Carolina", 4.75m), ("ND", "North Dakota", 5m), ("OH", "Ohio", 5.75m),
        ("OK", "Oklahoma", 4.5m), ("OR", "Oregon", 0m), ("PA", "Pennsylvania", 6m), ("RI", "Rhode Island", 7m),
        ("SC", "South Carolina", 6m), ("SD", "South Dakota", 4.2m), ("TN", "Tennessee", 7m), ("TX", "Texas", 6.25m),
        ("UT", "Utah", 6.1m), ("VT", "Vermont", 6m), ("VA", "Virginia", 5.3m), ("WA", "Washington", 6.5m),
        ("WV", "West Virginia", 6m), ("WI", "Wisconsin", 5m), ("WY", "Wyoming", 4m),
        ("AS", "American Samoa", 0m), ("GU", "Guam", 0m), ("MP", "Northern Mariana Islands", 0m),
        ("PR", "Puerto Rico", 10.5m), ("VI", "U.S. Virgin Islands", 0m),
    ];

    public static IReadOnlyList<UsState> All { get; } = [.. Table.Select(row => new UsState(row.Code, row.Name))];

    /// <summary>The state named by its USPS code or its full name, in any case; null for none.</summary>
    public static UsState? Find(string? codeOrName)
    {
        if (string.IsNullOrWhiteSpace(codeOrName))
        {
            return null;
        }

        var key = codeOrName.Trim();
        return All.FirstOrDefault(state =>
            string.Equals(state.Code, key, StringComparison.OrdinalIgnoreCase)
            || string.Equals(state.Name, key, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The statewide base sales-tax rate in percent, or null for an unknown state.</summary>
    public static decimal? BaseSalesTaxRate(string? codeOrName) =>
        Find(codeOrName) is { } state ? Table.First(row => row.Code == state.Code).Rate : null;

    /// <summary>True for a place that levies no statewide sales tax (Alaska, Delaware, Montana, New Hampshire, Oregon…).</summary>
    public static bool HasNoStatewideSalesTax(string? codeOrName) => BaseSalesTaxRate(codeOrName) == 0m;
}
