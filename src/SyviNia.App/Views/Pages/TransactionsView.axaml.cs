/*
 * Backs the transactions page. The constructor wires a bubbling wheel handler and installs
 * code-built templates for transaction rows and the editor host. The import button opens a
 * single-file CSV picker and passes the opened stream and file name to the page view model. Wheel
 * input over the page is redirected into horizontal scrolling of the history scroll viewer. Each
 * row is a five-column grid bound to its row view model, with edit and delete buttons whose
 * commands belong to the page view model and whose parameter is the row itself.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CompiledAvaloniaXaml;
using SyviNia.App.Controls;
using SyviNia.App.ViewModels;
using SyviNia.App.ViewModels.Pages;

namespace SyviNia.App.Views.Pages;

public partial class TransactionsView : UserControl
{
    public TransactionsView()
    {
        InitializeComponent();
        // Registered for the bubble phase without handledEventsToo, so a child control that marks
        // a wheel event handled keeps it from reaching this handler.
        AddHandler(PointerWheelChangedEvent, OnPointerWheelChanged, RoutingStrategies.Bubble);
        // The row and the editor are built in code (RowTemplate, EditorForm).
        TransactionRows.ItemTemplate = new FuncDataTemplate<TransactionRowViewModel>((_, _) => RowTemplate.Build(XamlServices.Root));
        EditorHost.ContentTemplate = new FuncDataTemplate<TransactionEditorViewModel>((_, _) => EditorForm.Build(XamlServices.Root));
    }

    /// <summary>
    /// Opens a file picker for a bank CSV and hands the chosen stream to the ViewModel.
    /// </summary>
    private async void OnImportClicked(object? sender, RoutedEventArgs e)
    {
        // The import needs both the page view model and a top-level window for its storage
        // provider; if either is missing, the click does nothing.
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

        // A cancelled picker yields an empty list, so nothing is imported.
        if (picks.Count == 0)
        {
            return;
        }

        // await using keeps the stream open for the whole StartImportAsync call and disposes it
        // afterwards, so the view model must finish reading before its task completes.
        await using var stream = await picks[0].OpenReadAsync();
        await viewModel.StartImportAsync(picks[0].Name, stream);
    }

    private void OnPointerWheelChanged(object? sender, PointerWheelEventArgs args)
    {
        if (DataContext is TransactionsViewModel viewModel && TransactionsHistoryScrollViewer is not null)
        {
            // Vertical wheel movement becomes horizontal scrolling with Y pinned to 0: offset X =
            // 200 and delta Y = 1 give X = 199, while delta Y = -1 gives X = 201. Marking the
            // event handled stops it bubbling further.
            TransactionsHistoryScrollViewer.Offset =
                new Vector(TransactionsHistoryScrollViewer.Offset.X - args.Delta.Y, 0);
            args.Handled = true;
        }
    }

    private static class RowTemplate
    {
        public static Control Build(IServiceProvider serviceProvider)
        {
            var rowBorder = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1)
            };
            // Bound to a resource observable rather than looked up once, so the separator brush
            // follows resource or theme changes after the row is attached.
            rowBorder.Bind(Border.BorderBrushProperty, rowBorder.GetResourceObservable("SeparatorBrush"));

            // Columns hold date, description, category, amount and actions. Only the description
            // column is star-sized, so it absorbs any width change while the others stay aligned
            // across rows.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(110, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(190, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(150, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(86, GridUnitType.Pixel))
                }
            };
            rowBorder.Child = grid;

            var dateText = new TextBlock();
            Grid.SetColumn(dateText, 0);
            dateText.Classes.Add("td");
            dateText.Classes.Add("muted");
            dateText.Bind(TextBlock.TextProperty, new Binding("Date"));
            grid.Children.Add(dateText);

            var descriptionText = new TextBlock
            {
                FontWeight = FontWeight.Medium,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(descriptionText, 1);
            descriptionText.Classes.Add("td");
            descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
            grid.Children.Add(descriptionText);

            var categoryCell = new Border
            {
                Padding = new Thickness(16, 8, 16, 8)
            };
            Grid.SetColumn(categoryCell, 2);
            var categoryPill = new Border();
            categoryPill.Classes.Add("pill");
            var categoryText = new TextBlock();
            categoryText.Bind(TextBlock.TextProperty, new Binding("CategoryName"));
            categoryPill.Child = categoryText;
            categoryCell.Child = categoryPill;
            grid.Children.Add(categoryCell);

            var amountText = new TextBlock();
            Grid.SetColumn(amountText, 3);
            amountText.Classes.Add("td");
            amountText.Classes.Add("amount");
            // Adds the positive class while IsIncome is true, letting styles tell income amounts
            // apart from other amounts.
            amountText.BindClass("positive", new Binding("IsIncome"), null!);
            amountText.Bind(TextBlock.TextProperty, new Binding("Amount"));
            grid.Children.Add(amountText);

            var actionsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 2,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(actionsPanel, 4);
            grid.Children.Add(actionsPanel);

            var editButton = new Button();
            editButton.Classes.Add("iconAction");
            ToolTip.SetTip(editButton, "Edit");
            // The edit command belongs to TransactionsViewModel, not to the row view model, so the
            // helper is given the command's name and a selector for it.
            editButton.Bind(Button.CommandProperty, XamlIlHelpers.ListCommand<TransactionsViewModel>("EditCommand", page => page.EditCommand));
            // An empty Binding passes the row's own data context as the command parameter, which
            // tells the page command which transaction to act on.
            editButton.Bind(Button.CommandParameterProperty, new Binding());
            editButton.Content = new LucideIcon
            {
                IconKey = "IconEditGeometry",
                Size = 17
            };
            actionsPanel.Children.Add(editButton);

            var deleteButton = new Button();
            deleteButton.Classes.Add("iconAction");
            deleteButton.Classes.Add("danger");
            ToolTip.SetTip(deleteButton, "Delete");
            // Follows the same pattern as edit, but targets RequestDeleteCommand, and the extra
            // danger class styles the button apart.
            deleteButton.Bind(Button.CommandProperty, XamlIlHelpers.ListCommand<TransactionsViewModel>("RequestDeleteCommand", page => page.RequestDeleteCommand));
            deleteButton.Bind(Button.CommandParameterProperty, new Binding());
            deleteButton.Content = new LucideIcon
            {
                IconKey = "IconDeleteGeometry",
                Size = 17
            };
            actionsPanel.Children.Add(deleteButton);

            // The outer border is the template root, so its bottom edge separates consecutive
            // rows.
            return rowBorder;
        }
    }
}
