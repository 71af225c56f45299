/*
 * Builds a transaction editor form in code: a title, a row with date and description, a row with
 * type, category and amount plus an inline amount error, and Save and Cancel buttons. Every input
 * uses a name-based binding to whatever DataContext the returned control inherits. The form keeps
 * no state of its own; values flow two-way into properties such as FilterDate, FilterAmountText
 * and SelectedCategoryFilter. The context also decides validity, since AmountError drives the
 * error text and IsFormValid enables Save.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace SyviNia.App.Views.Pages;

public partial class TransactionsView : UserControl
{
    /// <summary>
    /// Has no fields, so each call to Build returns a new, independent control tree.
    /// </summary>
    private static class EditorForm
    {
        /// <summary>
        /// Bindings resolve only once the returned panel sits under a control whose DataContext
        /// exposes the named properties; until then the controls show their defaults.
        /// </summary>
        public static Control Build(IServiceProvider serviceProvider)
        {
            var stackPanel = new StackPanel();
            stackPanel.Spacing = 16;

            var titleBlock = new TextBlock();
            stackPanel.Children.Add(titleBlock);
            titleBlock.Classes.Add("cardLabel");
            // The heading follows CurrentViewName, so the context can change it without rebuilding
            // the form.
            titleBlock.Bind(TextBlock.TextProperty, new Binding("CurrentViewName"));

            var firstRow = new Grid();
            stackPanel.Children.Add(firstRow);
            // A fixed 150-pixel date column, a 16-pixel gutter, and the description taking the
            // remaining width; children therefore go in columns 0 and 2, never 1.
            firstRow.ColumnDefinitions = new ColumnDefinitions("150,16,*");

            var datePanel = new StackPanel();
            firstRow.Children.Add(datePanel);
            Grid.SetColumn(datePanel, 0);

            var dateLabel = new TextBlock();
            datePanel.Children.Add(dateLabel);
            dateLabel.Classes.Add("fieldLabel");
            dateLabel.Text = "Date";

            var datePicker = new CalendarDatePicker();
            datePanel.Children.Add(datePicker);
            datePicker.Bind(CalendarDatePicker.SelectedDateProperty, new Binding("FilterDate"));

            var descriptionPanel = new StackPanel();
            firstRow.Children.Add(descriptionPanel);
            Grid.SetColumn(descriptionPanel, 2);

            var descriptionLabel = new TextBlock();
            descriptionPanel.Children.Add(descriptionLabel);
            descriptionLabel.Classes.Add("fieldLabel");
            descriptionLabel.Text = "Description";

            var descriptionBox = new TextBox();
            descriptionPanel.Children.Add(descriptionBox);
            descriptionBox.Bind(TextBox.TextProperty, new Binding("FilterDescription"));
            descriptionBox.PlaceholderText = "Adobe Creative Cloud";

            var secondRow = new Grid();
            stackPanel.Children.Add(secondRow);
            // Three equal star columns split by two 16-pixel gutters, so fields use columns 0, 2
            // and 4; on a 512-pixel row each field gets (512 - 32) / 3 = 160 pixels.
            secondRow.ColumnDefinitions = new ColumnDefinitions("*,16,*,16,*");

            var typePanel = new StackPanel();
            secondRow.Children.Add(typePanel);
            Grid.SetColumn(typePanel, 0);

            var typeLabel = new TextBlock();
            typePanel.Children.Add(typeLabel);
            typeLabel.Classes.Add("fieldLabel");
            typeLabel.Text = "Type";

            var typeBox = new ComboBox();
            typePanel.Children.Add(typeBox);
            typeBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("TransactionTypes"));
            typeBox.Bind(ComboBox.SelectedItemProperty, new Binding("SelectedTransactionTypeFilter"));

            var categoryPanel = new StackPanel();
            secondRow.Children.Add(categoryPanel);
            Grid.SetColumn(categoryPanel, 2);

            var categoryLabel = new TextBlock();
            categoryPanel.Children.Add(categoryLabel);
            categoryLabel.Classes.Add("fieldLabel");
            categoryLabel.Text = "Category";

            var categoryBox = new ComboBox();
            categoryPanel.Children.Add(categoryBox);
            categoryBox.Bind(ItemsControl.ItemsSourceProperty, new Binding("FilterCategories"));
            categoryBox.Bind(ComboBox.SelectedItemProperty, new Binding("SelectedCategoryFilter"));
            categoryBox.PlaceholderText = "Uncategorised";
            // Items are shown by their Name; the placeholder appears while SelectedCategoryFilter
            // is null.
            categoryBox.DisplayMemberBinding = new Binding("Name");

            var amountPanel = new StackPanel();
            secondRow.Children.Add(amountPanel);
            Grid.SetColumn(amountPanel, 4);

            var amountLabel = new TextBlock();
            amountPanel.Children.Add(amountLabel);
            amountLabel.Classes.Add("fieldLabel");
            amountLabel.Text = "Amount";

            var amountBox = new TextBox();
            amountPanel.Children.Add(amountBox);
            // The amount is bound as raw text, so parsing happens in the context, which reports
            // failures through AmountError.
            amountBox.Bind(TextBox.TextProperty, new Binding("FilterAmountText"));
            amountBox.PlaceholderText = "96.10";

            var amountError = new TextBlock();
            amountPanel.Children.Add(amountError);
            amountError.Classes.Add("fieldHint");
            // The brush is looked up once at build time; if there is no application or no such
            // resource, the foreground comes from the fieldHint style, and a non-brush resource
            // yields null.
            if (Application.Current != null && Application.Current.TryFindResource("DangerBrush", out var dangerBrush))
            {
                amountError.Foreground = dangerBrush as IBrush;
            }
            amountError.Bind(TextBlock.TextProperty, new Binding("AmountError"));
            // Hidden when AmountError is null or empty, so the hint takes no space while the
            // amount is acceptable.
            amountError.Bind(Visual.IsVisibleProperty, new Binding("AmountError")
            {
                Converter = StringConverters.IsNotNullOrEmpty,
            });

            var buttonPanel = new StackPanel();
            stackPanel.Children.Add(buttonPanel);
            buttonPanel.Orientation = Orientation.Horizontal;
            buttonPanel.Spacing = 12;

            var saveButton = new Button();
            buttonPanel.Children.Add(saveButton);
            saveButton.Classes.Add("primary");
            saveButton.Bind(ContentControl.ContentProperty, new Binding("SaveButtonText"));
            saveButton.Bind(Button.CommandProperty, new Binding("SaveCommand"));
            // Save is disabled whenever IsFormValid is false, on top of any CanExecute check in
            // SaveCommand.
            saveButton.Bind(InputElement.IsEnabledProperty, new Binding("IsFormValid"));

            var cancelButton = new Button();
            buttonPanel.Children.Add(cancelButton);
            cancelButton.Content = "Cancel";
            // Cancel has no enabled binding, so only its command can stop it from running.
            cancelButton.Bind(Button.CommandProperty, new Binding("CancelCommand"));

            return stackPanel;
        }
    }
}
