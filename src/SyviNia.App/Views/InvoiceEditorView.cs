/*
 * Builds the invoice editor form in code and makes it the view's content when the view is
 * constructed. The nested EditorForm stacks the sections in screen order: a title, a row of
 * number, date and recurrence fields, client choice, a templated list of line items with an add
 * button, notes beside a totals column, and Save and Cancel buttons. Each shown or edited value
 * reaches the view model only through string-named bindings resolved against the inherited
 * DataContext, so the view keeps no state of its own. BuildLineItemTemplate produces each line
 * item row through a data template. Its remove button takes the command from the editor and passes
 * the row's own item as the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using CompiledAvaloniaXaml;
using SyviNia.App.Controls;
using SyviNia.App.ViewModels;

namespace SyviNia.App.Views;

/// <summary>The invoice editor form, built in code; its DataContext is an InvoiceEditorViewModel.</summary>
public partial class InvoiceEditorView : UserControl
{
    /// <summary>
    /// The form is built once per view instance, before any DataContext exists. Its bindings pick
    /// up values once an InvoiceEditorViewModel is inherited. Each binding names its property as a
    /// string, so renaming a view model property breaks the link silently instead of failing to
    /// compile.
    /// </summary>
    public InvoiceEditorView()
    {
        // The built tree becomes the whole content of the control. XamlServices.Root is passed as
        // the service provider, and Build hands it on to each line item template.
        Content = EditorForm.Build(XamlServices.Root);
    }

    /// <summary>
    /// Holds no fields, so every call to Build returns a fresh, independent control tree.
    /// </summary>
    private static class EditorForm
    {
        /// <summary>
        /// The root StackPanel shows children in the order they are added, with 16 px between them.
        /// Moving a section's Add call therefore moves that section on screen. The root panel is
        /// returned typed as object.
        /// </summary>
        public static object Build(IServiceProvider serviceProvider)
        {
            var root = new StackPanel { Spacing = 16.0 };

            var title = new TextBlock();
            title.Classes.Add("cardLabel");
            // The heading is bound rather than fixed, so the view model supplies its wording.
            title.Bind(TextBlock.TextProperty, new Binding("HeaderText"));
            root.Children.Add(title);

            // Number, dates and recurrence
            var detailsGrid = new Grid();
            // Even columns hold fields and odd 16 px columns are gutters. The star columns share
            // what the four gutters leave. At 1,044 px wide, 980 px is shared over 4.9 stars, so
            // each star is 200 px: Number 160, Issued 200, Due 200, Repeats 240 and the warning
            // column 180. MinWidth stops the first four from shrinking below 90, 120, 120 and 150
            // px.
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(0.8, GridUnitType.Star) { MinWidth = 90.0 });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(16.0, GridUnitType.Pixel));
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star) { MinWidth = 120.0 });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(16.0, GridUnitType.Pixel));
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star) { MinWidth = 120.0 });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(16.0, GridUnitType.Pixel));
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(1.2, GridUnitType.Star) { MinWidth = 150.0 });
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(16.0, GridUnitType.Pixel));
            // This last column has no MinWidth, so it is the one that can shrink furthest when
            // space is tight.
            detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(0.9, GridUnitType.Star));
            root.Children.Add(detailsGrid);

            var numberPanel = new StackPanel();
            // Column indices skip the odd gutter columns. A field set to an odd index would sit
            // inside a gutter.
            Grid.SetColumn(numberPanel, 0);
            var numberLabel = new TextBlock { Text = "Number" };
            numberLabel.Classes.Add("fieldLabel");
            numberPanel.Children.Add(numberLabel);
            var numberBox = new TextBox();
            numberBox.Bind(TextBox.TextProperty, new Binding("Number"));
            numberPanel.Children.Add(numberBox);
            detailsGrid.Children.Add(numberPanel);

            var issuedPanel = new StackPanel();
            Grid.SetColumn(issuedPanel, 2);
            var issuedLabel = new TextBlock { Text = "Issued" };
            issuedLabel.Classes.Add("fieldLabel");
            issuedPanel.Children.Add(issuedLabel);
            var issuedPicker = new CalendarDatePicker();
            issuedPicker.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("SelectedIssueDate"));
            issuedPanel.Children.Add(issuedPicker);
            detailsGrid.Children.Add(issuedPanel);

            var duePanel = new StackPanel();
            Grid.SetColumn(duePanel, 4);
            var dueLabel = new TextBlock { Text = "Due" };
            dueLabel.Classes.Add("fieldLabel");
            duePanel.Children.Add(dueLabel);
            var duePicker = new CalendarDatePicker();
            duePicker.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("SelectedDueDate"));
            duePanel.Children.Add(duePicker);
            detailsGrid.Children.Add(duePanel);

            var repeatsPanel = new StackPanel();
            Grid.SetColumn(repeatsPanel, 6);
            var repeatsLabel = new TextBlock { Text = "Repeats" };
            repeatsLabel.Classes.Add("fieldLabel");
            repeatsPanel.Children.Add(repeatsLabel);
            var repeatsCombo = new ComboBox();
            // The list comes from RecurrenceOptions, and each entry is shown by its Label
            // property. The combo only shows Recurrence as selected when that value is one of the
            // listed items.
            repeatsCombo.Bind(ItemsControl.ItemsSourceProperty, new Binding("RecurrenceOptions"));
            repeatsCombo.Bind(ComboBox.SelectedItemProperty, new Binding("Recurrence"));
            repeatsCombo.DisplayMemberBinding = new Binding("Label");
            repeatsPanel.Children.Add(repeatsCombo);
            detailsGrid.Children.Add(repeatsPanel);

            // Bottom alignment keeps the warning level with the pickers rather than their labels.
            // The 10 px bottom margin lifts it off the row's bottom edge.
            var datePanel = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom };
            Grid.SetColumn(datePanel, 8);
            var dateError = new TextBlock { Margin = new Thickness(0.0, 0.0, 0.0, 10.0) };
            dateError.Classes.Add("fieldHint");
            // The colour is bound through GetResourceObservable, so the brush follows later
            // changes to the DangerBrush resource instead of being read once.
            dateError.Bind(TextBlock.ForegroundProperty, dateError.GetResourceObservable("DangerBrush"));
            dateError.Bind(TextBlock.TextProperty, new Binding("DueDateWarning"));
            // IsNotNullOrEmpty hides the warning when DueDateWarning is null or "". A hidden
            // element takes no layout space, so an empty warning leaves no gap.
            dateError.Bind(Visual.IsVisibleProperty,
                new Binding("DueDateWarning") { Converter = StringConverters.IsNotNullOrEmpty });
            datePanel.Children.Add(dateError);
            detailsGrid.Children.Add(datePanel);

            // Client
            var clientGrid = new Grid();
            // Three equal star columns with 16 px gutters hold the existing-client picker, the
            // new-client name and the email.
            clientGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star));
            clientGrid.ColumnDefinitions.Add(new ColumnDefinition(16.0, GridUnitType.Pixel));
            clientGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star));
            clientGrid.ColumnDefinitions.Add(new ColumnDefinition(16.0, GridUnitType.Pixel));
            clientGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star));
            root.Children.Add(clientGrid);

            var clientPanel = new StackPanel();
            Grid.SetColumn(clientPanel, 0);
            var clientLabel = new TextBlock { Text = "Client" };
            clientLabel.Classes.Add("fieldLabel");
            clientPanel.Children.Add(clientLabel);
            var clientCombo = new ComboBox();
            clientCombo.Bind(ItemsControl.ItemsSourceProperty, new Binding("Clients"));
            clientCombo.Bind(ComboBox.SelectedItemProperty, new Binding("SelectedClient"));
            // The placeholder shows only while SelectedClient has no value.
            clientCombo.PlaceholderText = "Choose a client";
            clientCombo.DisplayMemberBinding = new Binding("Name");
            clientPanel.Children.Add(clientCombo);
            clientGrid.Children.Add(clientPanel);

            var newClientPanel = new StackPanel();
            Grid.SetColumn(newClientPanel, 2);
            var newClientLabel = new TextBlock { Text = "or add a new client" };
            newClientLabel.Classes.Add("fieldLabel");
            newClientPanel.Children.Add(newClientLabel);
            var newClientBox = new TextBox();
            newClientBox.Bind(TextBox.TextProperty, new Binding("NewClientName"));
            newClientBox.PlaceholderText = "Alder & Finch";
            newClientPanel.Children.Add(newClientBox);
            clientGrid.Children.Add(newClientPanel);

            var emailPanel = new StackPanel();
            Grid.SetColumn(emailPanel, 4);
            var emailLabel = new TextBlock { Text = "Their email" };
            emailLabel.Classes.Add("fieldLabel");
            emailPanel.Children.Add(emailLabel);
            var emailBox = new TextBox();
            emailBox.Bind(TextBox.TextProperty, new Binding("NewClientEmail"));
            emailBox.PlaceholderText = "Optional";
            // The email can only be edited while IsCreatingClient is true. The text stays bound
            // while disabled, so a typed value is kept.
            emailBox.Bind(InputElement.IsEnabledProperty, new Binding("IsCreatingClient"));
            emailPanel.Children.Add(emailBox);
            clientGrid.Children.Add(emailPanel);

            // Line items
            var linesPanel = new StackPanel { Spacing = 8.0 };
            root.Children.Add(linesPanel);

            var linesLabel = new TextBlock { Text = "Line items", Margin = new Thickness(0.0) };
            linesLabel.Classes.Add("fieldLabel");
            linesPanel.Children.Add(linesLabel);

            var headerGrid = new Grid();
            // These widths must match the column string in BuildLineItemTemplate, column by
            // column. Otherwise the headings drift away from the fields below them, so changing
            // one means changing both.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition(12.0, GridUnitType.Pixel));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition(80.0, GridUnitType.Pixel));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition(12.0, GridUnitType.Pixel));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition(120.0, GridUnitType.Pixel));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition(12.0, GridUnitType.Pixel));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition(120.0, GridUnitType.Pixel));
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition(12.0, GridUnitType.Pixel));
            // The 36 px column gets no heading. In each row it holds the remove button.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition(36.0, GridUnitType.Pixel));
            linesPanel.Children.Add(headerGrid);

            var descriptionHeader = new TextBlock { Text = "Description", Margin = new Thickness(0.0) };
            Grid.SetColumn(descriptionHeader, 0);
            descriptionHeader.Classes.Add("fieldHint");
            headerGrid.Children.Add(descriptionHeader);

            var quantityHeader = new TextBlock { Text = "Qty", Margin = new Thickness(0.0) };
            Grid.SetColumn(quantityHeader, 2);
            quantityHeader.Classes.Add("fieldHint");
            headerGrid.Children.Add(quantityHeader);

            var unitPriceHeader = new TextBlock { Text = "Unit price", Margin = new Thickness(0.0) };
            Grid.SetColumn(unitPriceHeader, 4);
            unitPriceHeader.Classes.Add("fieldHint");
            headerGrid.Children.Add(unitPriceHeader);

            var amountHeader = new TextBlock
            {
                Text = "Amount",
                Margin = new Thickness(0.0),
                TextAlignment = TextAlignment.Right
            };
            Grid.SetColumn(amountHeader, 6);
            amountHeader.Classes.Add("fieldHint");
            headerGrid.Children.Add(amountHeader);

            var lineItems = new ItemsControl();
            lineItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("LineItems"));
            // A new row is built for each InvoiceLineItemViewModel. The lambda ignores the item
            // and the name scope because the row's bindings read the item from their own
            // DataContext.
            lineItems.ItemTemplate = new FuncDataTemplate<InvoiceLineItemViewModel>(
                (_, _) => BuildLineItemTemplate(serviceProvider));
            linesPanel.Children.Add(lineItems);

            var addLineButton = new Button { Content = "+ Add line" };
            // The command lives on the editor view model, which adds the item to LineItems. The
            // list above then shows a new row through the template.
            addLineButton.Bind(Button.CommandProperty, new Binding("AddLineItemCommand"));
            addLineButton.HorizontalAlignment = HorizontalAlignment.Left;
            linesPanel.Children.Add(addLineButton);

            // Notes and totals
            var footerGrid = new Grid();
            // Notes take all remaining width, and the totals column stays fixed at 300 px however
            // wide the form is.
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star));
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition(300.0, GridUnitType.Pixel));
            root.Children.Add(footerGrid);

            var notesPanel = new StackPanel();
            Grid.SetColumn(notesPanel, 0);
            var notesLabel = new TextBlock { Text = "Notes" };
            notesLabel.Classes.Add("fieldLabel");
            notesPanel.Children.Add(notesLabel);
            var notesBox = new TextBox();
            notesBox.Bind(TextBox.TextProperty, new Binding("Notes"));
            // Return adds new lines, and long lines wrap. The fixed 76 px height keeps long notes
            // from stretching the form.
            notesBox.AcceptsReturn = true;
            notesBox.TextWrapping = TextWrapping.Wrap;
            notesBox.Height = 76.0;
            notesBox.PlaceholderText = "Optional. Printed on the invoice.";
            notesPanel.Children.Add(notesBox);
            footerGrid.Children.Add(notesPanel);

            // The 24 px left margin keeps the totals from touching the notes box.
            var totalsPanel = new StackPanel { Spacing = 8.0, Margin = new Thickness(24.0, 0.0, 0.0, 0.0) };
            Grid.SetColumn(totalsPanel, 1);
            footerGrid.Children.Add(totalsPanel);

            var subtotalGrid = new Grid();
            // The star label column plus the Auto value column pushes the value to the right edge
            // of the 300 px panel, whatever its length. The tax amount and total rows use the same
            // layout.
            subtotalGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star));
            subtotalGrid.ColumnDefinitions.Add(new ColumnDefinition(0.0, GridUnitType.Auto));
            totalsPanel.Children.Add(subtotalGrid);
            var subtotalLabel = new TextBlock { Text = "Subtotal", VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(subtotalLabel, 0);
            subtotalLabel.Classes.Add("cardLabel");
            subtotalGrid.Children.Add(subtotalLabel);
            var subtotalValue = new TextBlock();
            Grid.SetColumn(subtotalValue, 1);
            subtotalValue.Bind(TextBlock.TextProperty, new Binding("SubtotalDisplay"));
            subtotalValue.FontWeight = FontWeight.Medium;
            subtotalGrid.Children.Add(subtotalValue);

            var taxRateGrid = new Grid();
            taxRateGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star));
            // The rate box is a fixed 90 px, with the percent sign in an Auto column after it.
            // TaxRateText is plain text, so parsing is left to the view model, which reports
            // problems through TaxRateWarning below.
            taxRateGrid.ColumnDefinitions.Add(new ColumnDefinition(90.0, GridUnitType.Pixel));
            taxRateGrid.ColumnDefinitions.Add(new ColumnDefinition(0.0, GridUnitType.Auto));
            totalsPanel.Children.Add(taxRateGrid);
            var taxRateLabel = new TextBlock { Text = "Sales tax", VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(taxRateLabel, 0);
            taxRateLabel.Classes.Add("cardLabel");
            taxRateGrid.Children.Add(taxRateLabel);
            var taxRateBox = new TextBox();
            Grid.SetColumn(taxRateBox, 1);
            taxRateBox.Bind(TextBox.TextProperty, new Binding("TaxRateText"));
            taxRateBox.PlaceholderText = "0";
            taxRateGrid.Children.Add(taxRateBox);
            var percentSign = new TextBlock
            {
                Text = "%",
                Margin = new Thickness(6.0, 0.0, 0.0, 0.0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(percentSign, 2);
            taxRateGrid.Children.Add(percentSign);

            var taxAmountGrid = new Grid();
            taxAmountGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star));
            taxAmountGrid.ColumnDefinitions.Add(new ColumnDefinition(0.0, GridUnitType.Auto));
            totalsPanel.Children.Add(taxAmountGrid);
            var taxAmountLabel = new TextBlock { Text = "Tax charged", VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(taxAmountLabel, 0);
            taxAmountLabel.Classes.Add("cardLabel");
            taxAmountGrid.Children.Add(taxAmountLabel);
            var taxAmountValue = new TextBlock();
            Grid.SetColumn(taxAmountValue, 1);
            taxAmountValue.Bind(TextBlock.TextProperty, new Binding("TaxDisplay"));
            taxAmountValue.VerticalAlignment = VerticalAlignment.Center;
            taxAmountValue.FontWeight = FontWeight.Medium;
            taxAmountGrid.Children.Add(taxAmountValue);

            var taxHint = new TextBlock { Margin = new Thickness(0.0), TextWrapping = TextWrapping.Wrap };
            taxHint.Classes.Add("fieldHint");
            // TaxRateSource has no visibility converter, so this line stays in the panel even when
            // its text is empty.
            taxHint.Bind(TextBlock.TextProperty, new Binding("TaxRateSource"));
            totalsPanel.Children.Add(taxHint);

            var errorText = new TextBlock { Margin = new Thickness(0.0), TextWrapping = TextWrapping.Wrap };
            errorText.Classes.Add("fieldHint");
            errorText.Bind(TextBlock.ForegroundProperty, errorText.GetResourceObservable("DangerBrush"));
            errorText.Bind(TextBlock.TextProperty, new Binding("TaxRateWarning"));
            // Same rule as the date warning: the text is hidden and takes no space while
            // TaxRateWarning is null or empty.
            errorText.Bind(Visual.IsVisibleProperty,
                new Binding("TaxRateWarning") { Converter = StringConverters.IsNotNullOrEmpty });
            totalsPanel.Children.Add(errorText);

            // A 1 px high border works as a divider line. Its colour comes from a resource so it
            // follows resource changes.
            var divider = new Border { Height = 1.0 };
            divider.Bind(Border.BackgroundProperty, divider.GetResourceObservable("BorderSubtleBrush"));
            totalsPanel.Children.Add(divider);

            var totalGrid = new Grid();
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition(1.0, GridUnitType.Star));
            totalGrid.ColumnDefinitions.Add(new ColumnDefinition(0.0, GridUnitType.Auto));
            totalsPanel.Children.Add(totalGrid);
            var totalLabel = new TextBlock
            {
                Text = "Total",
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(totalLabel, 0);
            totalGrid.Children.Add(totalLabel);
            var totalValue = new TextBlock();
            Grid.SetColumn(totalValue, 1);
            totalValue.Bind(TextBlock.TextProperty, new Binding("TotalDisplay"));
            // Font size and colour are resource-bound, so they update when those resources change.
            totalValue.Bind(TextBlock.FontSizeProperty, totalValue.GetResourceObservable("FontSizeLg"));
            totalValue.FontWeight = FontWeight.Bold;
            totalValue.Bind(TextBlock.ForegroundProperty, totalValue.GetResourceObservable("TextPrimaryBrush"));
            totalGrid.Children.Add(totalValue);

            // Actions
            var actionsPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12.0 };
            root.Children.Add(actionsPanel);

            var saveButton = new Button();
            saveButton.Classes.Add("primary");
            // The caption, command and enabled state are each bound from the view model. CanSave
            // is bound separately from the command.
            saveButton.Bind(ContentControl.ContentProperty, new Binding("SaveLabel"));
            saveButton.Bind(Button.CommandProperty, new Binding("SaveCommand"));
            saveButton.Bind(InputElement.IsEnabledProperty, new Binding("CanSave"));
            actionsPanel.Children.Add(saveButton);

            var cancelButton = new Button { Content = "Cancel" };
            cancelButton.Bind(Button.CommandProperty, new Binding("CancelCommand"));
            actionsPanel.Children.Add(cancelButton);

            return root;
        }

        /// <summary>
        /// Builds the control for one line item. Its bindings are relative to that row's
        /// InvoiceLineItemViewModel, except the remove command.
        /// </summary>
        private static Control BuildLineItemTemplate(IServiceProvider serviceProvider)
        {
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,12,80,12,120,12,120,12,36"),
                Margin = new Thickness(0, 0, 0, 8)
            };

            var descriptionBox = new TextBox();
            // Adding the box before setting its column is harmless, because Grid reads the
            // attached column value at layout time.
            row.Children.Add(descriptionBox);
            Grid.SetColumn(descriptionBox, 0);
            descriptionBox.Bind(TextBox.TextProperty, new Binding("Description"));
            descriptionBox.PlaceholderText = "Design work";

            var quantityBox = new TextBox();
            row.Children.Add(quantityBox);
            Grid.SetColumn(quantityBox, 2);
            // QuantityText and UnitPriceText are strings, so the boxes accept any typing.
            // Conversion is left to the view model, and the computed AmountDisplay is shown beside
            // them.
            quantityBox.Bind(TextBox.TextProperty, new Binding("QuantityText"));

            var unitPriceBox = new TextBox();
            row.Children.Add(unitPriceBox);
            Grid.SetColumn(unitPriceBox, 4);
            unitPriceBox.Bind(TextBox.TextProperty, new Binding("UnitPriceText"));
            unitPriceBox.PlaceholderText = "0.00";

            // The amount is shown in a TextBlock, not a TextBox, so it can't be typed over. It
            // only changes through AmountDisplay.
            var amountText = new TextBlock();
            row.Children.Add(amountText);
            Grid.SetColumn(amountText, 6);
            amountText.Bind(TextBlock.TextProperty, new Binding("AmountDisplay"));
            amountText.TextAlignment = TextAlignment.Right;
            amountText.FontWeight = FontWeight.SemiBold;
            amountText.VerticalAlignment = VerticalAlignment.Center;

            var removeButton = new Button();
            row.Children.Add(removeButton);
            Grid.SetColumn(removeButton, 8);
            removeButton.Classes.Add("iconAction");
            removeButton.Classes.Add("danger");
            ToolTip.SetTip(removeButton, "Remove line");
            // The row's DataContext is the line item, yet the remove command is on the editor.
            // ListCommand gets the command name and a selector over InvoiceEditorViewModel, so the
            // command comes from the editor rather than the row.
            removeButton.Bind(Button.CommandProperty, XamlIlHelpers.ListCommand<InvoiceEditorViewModel>("RemoveLineItemCommand", editor => editor.RemoveLineItemCommand));
            // A Binding with no path binds to the DataContext itself. The parameter is therefore
            // this row's InvoiceLineItemViewModel, which tells the editor's command which line to
            // remove.
            removeButton.Bind(Button.CommandParameterProperty, new Binding());
            // The button shows only an icon, so the tooltip set above is its only text.
            removeButton.Content = new LucideIcon
            {
                IconKey = "IconCloseGeometry",
                Size = 16.0
            };

            return row;
        }
    }
}
