/*
 * The view model walks a bank statement CSV import through three steps. LoadFileAsync buffers the
 * upload, fills Columns from the header row and guesses a mapping. BuildPreview parses with the
 * user's mapping and shows a capped sample of rows and problems. CommitAsync parses again, saves
 * an import batch, stamps every transaction with the batch id and stores them. Step gates
 * CanCommit, and the Cancelled and Imported events tell the owner when the dialog has finished.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyviNia.App.Services;
using SyviNia.Core.Abstractions;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.App.ViewModels;

/// <summary>A column from the file's header row that the user can assign.</summary>
public sealed record ColumnChoice(int Index, string Header)
{
    /// <summary>
    /// Index is zero-based, so a blank header at index 2 is shown as "Column 3".
    /// </summary>
    public string Display => string.IsNullOrWhiteSpace(Header) ? $"Column {Index + 1}" : Header;
}

/// <summary>
/// Drives bank statement import. The bytes are read once when the program opens the file, so every
/// later step can re-parse the same data without anything having to keep the file handle open.
/// </summary>
public sealed partial class CsvImportViewModel : ViewModelBase
{
    /// <summary>
    /// Caps only what is shown in PreviewRows and Problems; parsing and committing still cover
    /// every row.
    /// </summary>
    private const int PreviewLimit = 50;

    private readonly ICsvBankStatementReader _reader;
    private readonly ITransactionService _transactions;
    private readonly ICsvImportBatchService _batches;
    private readonly CurrencyFormatter _currency;
    private readonly IClock _clock;
    /// <summary>
    /// Starts empty so Stream() has an array to wrap even before a file is loaded.
    /// </summary>
    private byte[] _fileBytes = [];
    /// <summary>
    /// A plain field rather than an observable one, so BuildPreview raises PreviewSummary by hand
    /// after changing it.
    /// </summary>
    private int _skippedCount;

    public CsvImportViewModel(
        ICsvBankStatementReader reader,
        ITransactionService transactions,
        ICsvImportBatchService batches,
        CurrencyFormatter currency,
        IClock clock)
    {
        _reader = reader;
        _transactions = transactions;
        _batches = batches;
        _currency = currency;
        _clock = clock;
    }

    public event EventHandler? Cancelled;
    public event EventHandler<CsvImportBatch>? Imported;

    [ObservableProperty] private string fileName = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanCommit))]
    private ImportStep step = ImportStep.ChooseFile;

    [ObservableProperty] private string bankAccountLabel = string.Empty;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(UsesSignedAmount))]
    private bool hasSeparateDebitCredit;

    [ObservableProperty] private ColumnChoice? dateColumn;
    [ObservableProperty] private ColumnChoice? descriptionColumn;
    [ObservableProperty] private ColumnChoice? amountColumn;
    [ObservableProperty] private ColumnChoice? debitColumn;
    [ObservableProperty] private ColumnChoice? creditColumn;
    [ObservableProperty] private bool positiveMeansIncome = true;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanCommit)), NotifyPropertyChangedFor(nameof(PreviewSummary)), NotifyPropertyChangedFor(nameof(HasProblems))]
    private int parsedCount;

    [ObservableProperty] private string? errorMessage;

    public ObservableCollection<ColumnChoice> Columns { get; } = [];
    public ObservableCollection<TransactionRowViewModel> PreviewRows { get; } = [];
    public ObservableCollection<CsvRowProblem> Problems { get; } = [];

    /// <summary>The amount-only mapping uses a signed amount where the income flag decides the direction.</summary>
    public bool UsesSignedAmount => !HasSeparateDebitCredit;

    /// <summary>
    /// Problems is a collection whose changes do not notify this property, so BuildPreview raises
    /// HasProblems explicitly.
    /// </summary>
    public bool HasProblems => Problems.Count > 0;

    public bool CanCommit => Step == ImportStep.Preview && ParsedCount > 0;

    public string PreviewSummary
    {
        get
        {
            var summary = $"{ParsedCount} transactions ready to import.";
            return _skippedCount > 0 ? $"{summary} {_skippedCount} rows could not be read and will be skipped." : summary;
        }
    }

    /// <summary>Reads the chosen file. Called by the shell once the user has picked one.</summary>
    public async Task LoadFileAsync(string path, Stream contents, CancellationToken cancellationToken = default)
    {
        FileName = Path.GetFileName(path);

        using var buffer = new MemoryStream();
        await contents.CopyToAsync(buffer, cancellationToken);
        // The input stream is read to the end once here; every later parse works from this array.
        _fileBytes = buffer.ToArray();

        // Only the headers of the preview are used here; the sample rows are not kept.
        var preview = _reader.Preview(Stream(), sampleRows: 5);

        Columns.Clear();
        for (var index = 0; index < preview.Headers.Count; index++)
        {
            Columns.Add(new ColumnChoice(index, preview.Headers[index]));
        }

        // On a file without headers the step stays at ChooseFile, although FileName and the bytes
        // have already been replaced.
        if (Columns.Count == 0)
        {
            ErrorMessage = "That file has no header row SyviNia could read.";
            return;
        }

        ErrorMessage = null;
        // Must follow filling Columns, because Match searches that collection.
        GuessMapping();
        Step = ImportStep.ChooseColumns;
    }

    [RelayCommand]
    private void BuildPreview()
    {
        var mapping = BuildMapping();
        if (mapping is null)
        {
            ErrorMessage = HasSeparateDebitCredit
                ? "Choose the date, description, and at least one money column."
                : "Choose the date, description, and amount columns.";
            return;
        }

        ErrorMessage = null;
        // Parses the whole file with the mapping as it stands, replacing any earlier preview.
        var result = _reader.Parse(Stream(), mapping);

        PreviewRows.Clear();
        foreach (var transaction in result.Transactions.Take(PreviewLimit))
        {
            PreviewRows.Add(new TransactionRowViewModel(transaction, _currency));
        }

        Problems.Clear();
        // Problems.Count never exceeds PreviewLimit, while the summary counts every unreadable
        // row: 120 of them list 50 and are reported as 120.
        _skippedCount = result.Problems.Count;
        foreach (var problem in result.Problems.Take(PreviewLimit))
        {
            Problems.Add(problem);
        }

        // If the count equals the previous one the setter raises nothing, which is why HasProblems
        // and PreviewSummary are raised again below.
        ParsedCount = result.Transactions.Count;
        // Moving to Preview also notifies CanCommit, which needs both this step and at least one
        // parsed transaction.
        Step = ImportStep.Preview;
        OnPropertyChanged(nameof(HasProblems));
        OnPropertyChanged(nameof(PreviewSummary));
    }

    [RelayCommand]
    private void BackToColumns() => Step = ImportStep.ChooseColumns;

    [RelayCommand]
    private async Task CommitAsync(CancellationToken cancellationToken)
    {
        // Guards against the command running outside the Preview step or with nothing parsed.
        if (!CanCommit)
        {
            return;
        }

        var mapping = BuildMapping();
        if (mapping is null)
        {
            return;
        }

        // Parses again from the bytes instead of reusing the preview, so the mapping current at
        // commit time is the one imported.
        var result = _reader.Parse(Stream(), mapping);

        // The batch is saved first so that its Id exists before the transactions reference it;
        // RowCount counts parsed transactions only, not skipped rows.
        var batch = await _batches.AddAsync(new CsvImportBatch
        {
            SourceFileName = FileName,
            BankAccountLabel = string.IsNullOrWhiteSpace(BankAccountLabel) ? null : BankAccountLabel.Trim(),
            RowCount = result.Transactions.Count,
            ImportedAt = _clock.Now
        }, cancellationToken);

        foreach (var transaction in result.Transactions)
        {
            transaction.ImportBatchId = batch.Id;
        }

        await _transactions.AddRangeAsync(result.Transactions, cancellationToken);
        // Raised only after both saves have completed; an exception from either save stops the
        // method before this point.
        Imported?.Invoke(this, batch);
    }

    [RelayCommand]
    private void Cancel() => Cancelled?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Each call returns a new stream positioned at zero, so separate parses never share a read
    /// position.
    /// </summary>
    private MemoryStream Stream() => new(_fileBytes, writable: false);

    /// <summary>
    /// Returns null when a required column is missing. In debit/credit mode one of the two money
    /// columns is enough. In amount mode any chosen debit or credit columns are left out and the
    /// income flag is carried instead.
    /// </summary>
    private CsvColumnMapping? BuildMapping()
    {
        if (DateColumn is null || DescriptionColumn is null)
        {
            return null;
        }

        if (HasSeparateDebitCredit)
        {
            if (DebitColumn is null && CreditColumn is null)
            {
                return null;
            }

            return new CsvColumnMapping
            {
                DateColumn = DateColumn.Index,
                DescriptionColumn = DescriptionColumn.Index,
                DebitColumn = DebitColumn?.Index,
                CreditColumn = CreditColumn?.Index
            };
        }

        if (AmountColumn is null)
        {
            return null;
        }

        return new CsvColumnMapping
        {
            DateColumn = DateColumn.Index,
            DescriptionColumn = DescriptionColumn.Index,
            AmountColumn = AmountColumn.Index,
            PositiveMeansIncome = PositiveMeansIncome
        };
    }

    /// <summary>
    /// Guesses the mapping from the header names so the two-step import is usually a single click.
    /// Banks call the same column a dozen different things, so this only pre-selects columns.
    /// The user sees every choice before anything is imported.
    /// </summary>
    private void GuessMapping()
    {
        DateColumn = Match("date", "posted", "transaction date", "booking");
        DescriptionColumn = Match("description", "details", "memo", "narrative", "payee", "reference", "name");
        AmountColumn = Match("amount", "value", "sum");
        DebitColumn = Match("debit", "money out", "withdrawal", "paid out", "outgoing");
        CreditColumn = Match("credit", "money in", "deposit", "paid in", "incoming");
        // Separate columns are chosen only when no amount header matched. Headers "Date, Details,
        // Paid out, Paid in" give date 0, description 1, debit 2, credit 3 and no amount, so this
        // becomes true.
        HasSeparateDebitCredit = AmountColumn is null && (DebitColumn is not null || CreditColumn is not null);

        // Fallbacks: the date goes to the first column and the description to the second; a
        // one-column file puts both on column 0.
        DateColumn ??= Columns.FirstOrDefault();
        DescriptionColumn ??= Columns.Skip(1).FirstOrDefault() ?? Columns.FirstOrDefault();
    }

    /// <summary>
    /// Case-insensitive substring match. The first column in header order wins, not the first
    /// candidate, so "Transaction Date" matches through "date".
    /// </summary>
    private ColumnChoice? Match(params string[] candidates)
        => Columns.FirstOrDefault(column =>
            candidates.Any(candidate => column.Header.Contains(candidate, StringComparison.OrdinalIgnoreCase)));
}
