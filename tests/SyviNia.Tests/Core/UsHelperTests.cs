using SyviNia.Core.Filtering;
using SyviNia.Core.Models;

namespace SyviNia.Tests.Core;

public sealed class UsHelperTests
{
    [Fact]
    public void Zip_tax_id_and_state_rules()
    {
        // An empty ZIP is valid, and so is ZIP+4. Four digits are not.
        Assert.True(UsAddress.IsValidZip(""));
        Assert.True(UsAddress.IsValidZip("53703-1234"));
        Assert.False(UsAddress.IsValidZip("5370"));

        // A missing tax ID is valid.
        Assert.True(UsTaxId.IsValid(null, TaxIdKind.Ein));
        // Text in SSN grouping is not a valid EIN.
        Assert.False(UsTaxId.IsValid("123-45-6789", TaxIdKind.Ein));
        Assert.Equal("123-45-6789", UsTaxId.Format("123456789", TaxIdKind.Ssn));
        // Whitespace formats to null.
        Assert.Null(UsTaxId.Format("  ", TaxIdKind.Ssn));

        // Find also matches the full name, ignoring case.
        Assert.Equal("WI", UsStates.Find("wisconsin")?.Code);
        Assert.Null(UsStates.Find("Atlantis"));
        Assert.True(UsStates.HasNoStatewideSalesTax("OR"));
        Assert.Equal(7.25m, UsStates.BaseSalesTaxRate("CA"));
        Assert.Equal("1 Main St" + Environment.NewLine + "Madison, WI 53703", UsAddress.Format("1 Main St", "Madison", "Wisconsin", "53703"));

        Assert.Equal("Line 27a — Other expenses", ScheduleCLines.Describe(ScheduleCLine.OtherExpenses));
        Assert.Equal("Not reported on Schedule C", ScheduleCLines.Describe(ScheduleCLine.None));
    }

    [Fact]
    public void Filter_resolves_presets_keeps_uncategorised_and_sorts()
    {
        var today = new DateOnly(2026, 3, 14);
        // LastMonth, seen from mid-March, is the whole of February, which has 28 days in a
        // non-leap year.
        Assert.Equal((new DateOnly(2026, 2, 1), new DateOnly(2026, 2, 28)), DateRange.Resolve(DateRangePreset.LastMonth, today));
        // AllTime has no bound at either end.
        Assert.Equal((null, null), DateRange.Resolve(DateRangePreset.AllTime, today));

        var food = new Category { Id = 4, Name = "Food" };
        Transaction[] all =
        [
            new() { Id = 1, Date = today, Description = "Lunch", Amount = 12m, Type = EntryType.Expense, CategoryId = 4, Category = food },
            new() { Id = 2, Date = today.AddDays(-1), Description = "Fee", Amount = 3m, Type = EntryType.Expense },
            new() { Id = 3, Date = today.AddDays(-2), Description = "Coffee", Amount = 40m, Type = EntryType.Expense },
        ];

        var uncategorised = new TransactionFilter { UncategorisedOnly = true, Sort = TransactionSort.LargestFirst };
        Assert.True(uncategorised.IsNarrowing);
        // Only the two uncategorised entries are kept, largest first: 40, then 3.
        Assert.Equal([3, 2], uncategorised.Apply(all).Select(t => t.Id));
        // Search ignores case and also matches the category name.
        Assert.Equal([1], new TransactionFilter { Search = "FOOD" }.Apply(all).Select(t => t.Id));
        // A sort alone does not narrow the list.
        Assert.False(new TransactionFilter { Sort = TransactionSort.OldestFirst }.IsNarrowing);
        // All three are expenses, so net is -(12 + 3 + 40), which is -55.
        Assert.Equal(-55m, FilteredTotals.Of(all).Net);
    }
}
