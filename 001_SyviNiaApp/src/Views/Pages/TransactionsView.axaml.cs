using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using SyviNia.App.ViewModels.Pages;

namespace SyviNia.App.Views.Pages;

public partial class TransactionsView : UserControl
{
    public TransactionsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Opens a file picker for a bank CSV and hands the chosen stream to the ViewModel.
    /// </summary>
    private async void OnImportClicked(object? sender, RoutedEventArgs e)
    {
        // Without a TopLevel the control has no window, so there is no StorageProvider to open.
        if (DataContext is not TransactionsViewModel viewModel
            || TopLevel.GetTopLevel(this) is not { } topLevel)
        {
            return;
        }

        var picks = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Choose a bank CSV export",
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType("CSV files") { Patterns = ["*.csv", "*.CSV"], MimeTypes = ["text/csv"] }],
        });

        // Cancelling the picker yields an empty list.
        if (picks.Count == 0)
        {
            return;
        }

        // The stream is disposed when StartImportAsync returns, so the import must finish reading
        // it before then.
        await using var stream = await picks[0].OpenReadAsync();
        await viewModel.StartImportAsync(picks[0].Name, stream);
    }
}
