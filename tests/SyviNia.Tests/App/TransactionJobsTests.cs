/*
 * Exercises the Transactions page view model: typing, validating, editing and deleting entries,
 * narrowing the list with filters and exporting what is shown, and importing bank statements from
 * CSV text. Each test opens fresh books and resolves the page from the service provider. Saves
 * started with Execute are not awaited, so the tests poll with Eventually until the page settles.
 * StartImportAsync leaves an import view model on the page, which moves from choosing columns to a
 * preview and then commits or cancels.
 */
using System.Text;
using SyviNia.App.Composition;
using SyviNia.App.ViewModels;
using SyviNia.App.ViewModels.Pages;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Filtering;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.Tests.App;

/// <summary>The Transactions page: entries by hand, the filters and export, and a bank statement import.</summary>
public sealed class TransactionJobsTests
{
    /// <summary>
    /// Encodes the text as UTF-8 into a new stream positioned at 0, as an opened file would be.
    /// </summary>
    private static MemoryStream Csv(string text) => new(Encoding.UTF8.GetBytes(text));

    [Fact]
    public async Task An_entry_is_typed_checked_edited_and_deleted()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        var page = books.Get<TransactionsViewModel>();
        await page.LoadAsync();
        Assert.True(page.IsEmpty);

        await page.NewTransactionCommand.ExecuteAsync(null);
        var editor = page.Editor!;
        editor.FilterDescription = "Adobe Creative Cloud";
        // An empty, a non-numeric and a negative amount each set AmountError and keep the form
        // from saving.
        foreach (var bad in new[] { "", "abc", "-5" })
        {
            editor.FilterAmountText = bad;
            Assert.NotNull(editor.AmountError);
            Assert.False(editor.IsFormValid);
        }

        editor.FilterAmountText = "54.99";
        // With no date chosen, a new entry is saved with the clock's today, as checked below.
        editor.FilterDate = null;
        editor.SelectedCategoryFilter = editor.FilterCategories.Single(category => category.Name == "Software and supplies");
        editor.SaveCommand.Execute(null);
        await Eventually.TrueAsync(() => page.Editor is null && page.Rows.Count == 1);
        Assert.Equal(("Software and supplies", "-$54.99", false), (page.Rows[0].CategoryName, page.Rows[0].Amount, page.Rows[0].IsIncome));
        Assert.Equal(books.Get<IClock>().Today, page.Rows[0].Model.Date);

        // Editing loads the stored values back into the form, with the amount as text in the typed
        // 54.99 form.
        await page.EditCommand.ExecuteAsync(page.Rows[0]);
        Assert.Equal(("Adobe Creative Cloud", "54.99", EntryType.Expense), (page.Editor!.FilterDescription, page.Editor.FilterAmountText, page.Editor.SelectedTransactionTypeFilter));
        // Switching to income clears the expense category, so the saved income row shows as
        // uncategorised.
        page.Editor.SelectedTransactionTypeFilter = EntryType.Income;
        page.Editor.FilterDate = new DateTime(2026, 3, 9);
        Assert.Null(page.Editor.SelectedCategoryFilter);
        page.Editor.SaveCommand.Execute(null);
        await Eventually.TrueAsync(() => page.Editor is null && page.Rows.Count == 1 && page.Rows[0].IsIncome);
        Assert.Equal("Uncategorised", page.Rows[0].CategoryName);
        await page.EditCommand.ExecuteAsync(page.Rows[0]);
        // Clearing the date while editing keeps the stored date instead of taking today, unlike
        // the new entry above.
        page.Editor!.FilterDate = null;
        page.Editor.SaveCommand.Execute(null);
        await Eventually.TrueAsync(() => page.Editor is null);
        Assert.Equal(new DateOnly(2026, 3, 9), (await books.Get<ITransactionService>().GetAllAsync()).Single().Date);

        page.RequestDeleteCommand.Execute(page.Rows[0]);
        Assert.Equal("Delete \"Adobe Creative Cloud\"? This cannot be undone.", page.DeleteConfirmationText);
        await page.ConfirmDeleteCommand.ExecuteAsync(null);
        Assert.True(page.IsEmpty);

        // A save the books refuse, here of an entry deleted meanwhile, is reported and keeps the form.
        var transactions = books.Get<ITransactionService>();
        await transactions.AddAsync(new Transaction { Date = new DateOnly(2026, 3, 9), Description = "Coffee", Amount = 4.5m, Type = EntryType.Expense });
        await page.LoadAsync();
        await page.EditCommand.ExecuteAsync(page.Rows[0]);
        // The form is open on an entry that the service then deletes, so the save has nothing to
        // update.
        await transactions.DeleteAsync(page.Rows[0].Model.Id);
        page.Editor!.SaveCommand.Execute(null);
        await Eventually.TrueAsync(() => page.ErrorMessage is not null);
        // The failure appears as an error message, and the editor stays open with what was typed.
        Assert.StartsWith("The transaction could not be saved.", page.ErrorMessage);
        Assert.NotNull(page.Editor);
    }

    [Fact]
    public async Task Filters_narrow_count_total_and_export_the_rows_shown()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        // Two entries are dated today and one two years back, so a this-year range holds two of
        // the three.
        var today = books.Get<IClock>().Today;
        var transactions = books.Get<ITransactionService>();
        var rent = (await books.Get<ICategoryService>().GetAllAsync()).Single(c => c.Name == "Rent");
        await transactions.AddAsync(new Transaction { Date = today, Description = "Client payment", Amount = 1000m, Type = EntryType.Income });
        await transactions.AddAsync(new Transaction { Date = today, Description = "Office rent", Amount = 400m, Type = EntryType.Expense, CategoryId = rent.Id });
        await transactions.AddAsync(new Transaction { Date = today.AddYears(-2), Description = "Old coffee", Amount = 5m, Type = EntryType.Expense });
        var page = books.Get<TransactionsViewModel>();
        await page.LoadAsync();

        // For this year, 1,000 in and 400 out leave a net of 600.
        page.Range = RangeOption.All.Single(option => option.Preset == DateRangePreset.ThisYear);
        Assert.Equal(("2 of 3 transactions", "$1,000.00", "$400.00", "$600.00"),
            (page.FilteredCountLabel, page.FilteredIncomeDisplay, page.FilteredExpensesDisplay, page.FilteredNetDisplay));
        // Uncategorised within this year leaves only the client payment, because the old coffee is
        // outside the range.
        page.SelectedCategory = CategoryOption.Uncategorised;
        Assert.Equal("Client payment", page.Rows.Single().Description);
        // Adding the expense type to the uncategorised filter leaves nothing, which the page flags
        // as filtered to nothing.
        page.SelectedType = TypeOption.All.Single(option => option.Type == EntryType.Expense);
        Assert.True(page.IsFilteredToNothing);

        page.ClearFiltersCommand.Execute(null);
        page.Sort = SortOption.All.Single(option => option.Sort == TransactionSort.LargestFirst);
        // Every description contains an e, so the search keeps all three rows, ordered 1,000, then
        // 400, then 5.
        page.SearchText = "e";
        await page.ExportCsvCommand.ExecuteAsync(null);
        // StatusMessage holds the path after " to ". The file's first line is a header, and column
        // 1 is the description.
        var lines = await File.ReadAllLinesAsync(page.StatusMessage!.Split(" to ")[1]);
        Assert.Equal(["Client payment", "Office rent", "Old coffee"], lines.Skip(1).Select(line => line.Split(',')[1]));

        // A custom range from three years back to one year back holds only the two-year-old entry.
        page.Range = RangeOption.All.Single(option => option.Preset == DateRangePreset.Custom);
        page.SelectedCustomFrom = today.AddYears(-3).ToDateTime(TimeOnly.MinValue);
        page.SelectedCustomTo = today.AddYears(-1).ToDateTime(TimeOnly.MinValue);
        Assert.Equal("Old coffee", page.Rows.Single().Description);
    }

    [Fact]
    public async Task A_statement_with_a_signed_amount_previews_its_bad_row_and_imports_as_one_batch()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        var page = books.Get<TransactionsViewModel>();
        await page.LoadAsync();

        await page.StartImportAsync("checking.csv", Csv("Date,Description,Amount\n2026-11-02,Client pay,1500.00\nyesterday,Coffee,-4.50\n2026-11-03,Hosting,-20.00\n"));
        var import = page.Import!;
        Assert.Equal(ImportStep.ChooseColumns, import.Step);
        Assert.Equal(("Date", "Description", "Amount", false), (import.DateColumn?.Header, import.DescriptionColumn?.Header, import.AmountColumn?.Header, import.HasSeparateDebitCredit));

        import.BuildPreviewCommand.Execute(null);
        // Only the two readable rows are previewed; the bad row becomes a problem with its line
        // number.
        Assert.Equal(2, import.PreviewRows.Count);
        var problem = Assert.Single(import.Problems);
        Assert.Equal((3, "Could not read the date \"yesterday\"."), (problem.LineNumber, problem.Reason));
        import.BackToColumnsCommand.Execute(null);
        // Going back to columns keeps the import open, so a label can be set and the preview
        // rebuilt.
        Assert.Equal(ImportStep.ChooseColumns, import.Step);

        import.BankAccountLabel = "Business checking";
        import.BuildPreviewCommand.Execute(null);
        // Commit saves the two previewed rows as one batch, and the page shows them once the
        // import closes.
        await import.CommitCommand.ExecuteAsync(null);
        await Eventually.TrueAsync(() => page.Import is null && page.Rows.Count == 2);
        Assert.Equal("Imported from Business checking", page.LatestImportLabel);
        Assert.All(page.Rows, row => Assert.Equal(TransactionSource.BankImport, row.Model.Source));
        // The batch stored for this import holds both transactions.
        Assert.Equal(2, (await books.Get<ICsvImportBatchService>().GetAsync(page.LatestImport!.Id))!.Transactions.Count);
    }

    [Fact]
    public async Task Debit_and_credit_columns_are_guessed_and_a_file_without_a_header_is_refused()
    {
        await using var books = await Books.OpenAsync(ServiceRegistration.BuildServiceProvider);
        var page = books.Get<TransactionsViewModel>();
        await page.LoadAsync();

        // The headers name separate money-out and money-in columns; the credit is quoted because
        // of its thousands comma, and the debit is in parentheses.
        await page.StartImportAsync("card.csv", Csv("Posted,Payee,Money out,Money in\n11/02/2026,Invoice 1001,,\"1,234.56\"\n11/03/2026,Refund,(42.10),\n"));
        Assert.True(page.Import!.HasSeparateDebitCredit);
        page.Import.BuildPreviewCommand.Execute(null);
        // Money in becomes a positive amount, and the parenthesised money out becomes a negative
        // one.
        Assert.Equal(["+$1,234.56", "-$42.10"], page.Import.PreviewRows.Select(row => row.Amount));
        // Cancelling discards the import and saves nothing.
        page.Import.CancelCommand.Execute(null);
        Assert.Null(page.Import);
        Assert.Empty(await books.Get<ITransactionService>().GetAllAsync());

        // An empty file still opens an import, which carries the error message.
        await page.StartImportAsync("empty.csv", Csv(""));
        Assert.Equal("That file has no header row SyviNia could read.", page.Import!.ErrorMessage);
    }
}
