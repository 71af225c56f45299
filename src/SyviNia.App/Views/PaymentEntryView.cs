/*
 * Builds the payment form entirely in code and makes it the control's content. The layout is a
 * vertical stack holding a title, a grid row with the amount box, date picker and invoice totals,
 * then a warning line and the action buttons. Every dynamic value is a single-property compiled
 * binding made by PropertyBinding, so each one resolves against whatever DataContext the control
 * inherits. The warning text is bound twice: once for its text and once for its visibility.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using CompiledAvaloniaXaml;

namespace SyviNia.App.Views;

/// <summary>The payment form, built in code; its DataContext is a PaymentEntryViewModel.</summary>
public partial class PaymentEntryView : UserControl
{
    public PaymentEntryView()
    {
        // Build runs once per instance and returns a StackPanel. The bindings stay unresolved
        // until a DataContext reaches the control.
        Content = PaymentForm.Build(XamlServices.Root);
    }

    private static class PaymentForm
    {
        public static object Build(IServiceProvider serviceProvider)
        {
            var root = new StackPanel { Spacing = 16 };

            var title = new TextBlock();
            root.Children.Add(title);
            title.Classes.Add("cardLabel");
            var titleBinding = PropertyBinding(XamlIlHelpers.PaymentClientNameInfo());
            // The bound client name fills {0}, so a value of "A" shows "Record a payment — A".
            titleBinding.StringFormat = "Record a payment — {0}";
            title.Bind(TextBlock.TextProperty, titleBinding);

            var grid = new Grid();
            root.Children.Add(grid);
            // Columns are 150 px for the amount, a 16 px gap, 150 px for the date, a 16 px gap, an
            // Auto column for the totals and a star column for the leftover width. Only columns 0,
            // 2 and 4 receive children.
            grid.ColumnDefinitions = new ColumnDefinitions("150,16,150,16,Auto,*");

            var amountPanel = new StackPanel();
            grid.Children.Add(amountPanel);
            Grid.SetColumn(amountPanel, 0);

            var amountLabel = new TextBlock();
            amountPanel.Children.Add(amountLabel);
            amountLabel.Classes.Add("fieldLabel");
            amountLabel.Text = "Amount received";

            var amountBox = new TextBox();
            amountPanel.Children.Add(amountBox);
            amountBox.Bind(TextBox.TextProperty, PropertyBinding(XamlIlHelpers.PaymentAmountTextInfo()));

            var datePanel = new StackPanel();
            grid.Children.Add(datePanel);
            Grid.SetColumn(datePanel, 2);

            var dateLabel = new TextBlock();
            datePanel.Children.Add(dateLabel);
            dateLabel.Classes.Add("fieldLabel");
            dateLabel.Text = "Date";

            var datePicker = new CalendarDatePicker();
            datePanel.Children.Add(datePicker);
            datePicker.Bind(CalendarDatePicker.SelectedDateProperty, PropertyBinding(XamlIlHelpers.PaymentSelectedDateInfo()));

            var totalsPanel = new StackPanel();
            grid.Children.Add(totalsPanel);
            Grid.SetColumn(totalsPanel, 4);
            // The amount and date panels each put a label above their input. Bottom alignment
            // lines the totals up with the inputs rather than with those labels.
            totalsPanel.VerticalAlignment = VerticalAlignment.Bottom;
            totalsPanel.Spacing = 2;

            var totalText = new TextBlock();
            totalsPanel.Children.Add(totalText);
            totalText.Classes.Add("fieldHint");
            totalText.Margin = new Thickness(0);
            var totalBinding = PropertyBinding(XamlIlHelpers.PaymentTotalDisplayInfo());
            totalBinding.StringFormat = "Invoice total {0}";
            totalText.Bind(TextBlock.TextProperty, totalBinding);

            var outstandingText = new TextBlock();
            totalsPanel.Children.Add(outstandingText);
            outstandingText.Classes.Add("fieldHint");
            outstandingText.Margin = new Thickness(0);
            var outstandingBinding = PropertyBinding(XamlIlHelpers.PaymentOutstandingDisplayInfo());
            outstandingBinding.StringFormat = "Outstanding {0}";
            outstandingText.Bind(TextBlock.TextProperty, outstandingBinding);

            var warning = new TextBlock();
            root.Children.Add(warning);
            warning.Classes.Add("fieldHint");
            warning.Margin = new Thickness(0);
            warning.TextWrapping = TextWrapping.Wrap;
            // The DangerBrush key is looked up through the root service provider. The result is
            // applied only when it is an IBrush; otherwise Foreground stays as the styles set it.
            var dangerBrush = new StaticResourceExtension("DangerBrush").ProvideValue(serviceProvider);
            if (dangerBrush is IBrush brush)
            {
                warning.Foreground = brush;
            }
            warning.Bind(TextBlock.TextProperty, PropertyBinding(XamlIlHelpers.PaymentAmountWarningInfo()));
            // A second binding instance is needed because the Converter is set on the binding
            // object itself. Setting it on the text binding would turn the text into a boolean.
            var warningVisibleBinding = PropertyBinding(XamlIlHelpers.PaymentAmountWarningInfo());
            // The converter yields true only for non-null, non-empty strings. An empty warning
            // therefore hides the line and frees its space.
            warningVisibleBinding.Converter = StringConverters.IsNotNullOrEmpty;
            warning.Bind(Visual.IsVisibleProperty, warningVisibleBinding);

            var buttons = new StackPanel();
            root.Children.Add(buttons);
            buttons.Orientation = Orientation.Horizontal;
            buttons.Spacing = 12;

            var saveButton = new Button();
            buttons.Children.Add(saveButton);
            saveButton.Classes.Add("primary");
            saveButton.Content = "Record payment";
            // IsEnabled follows CanSave separately from the command, so the button can be disabled
            // even when the command is present.
            saveButton.Bind(InputElement.IsEnabledProperty, PropertyBinding(XamlIlHelpers.PaymentCanSaveInfo()));
            saveButton.Bind(Button.CommandProperty, PropertyBinding(XamlIlHelpers.PaymentSaveCommandInfo()));

            var cancelButton = new Button();
            buttons.Children.Add(cancelButton);
            cancelButton.Content = "Cancel";
            cancelButton.Bind(Button.CommandProperty, PropertyBinding(XamlIlHelpers.PaymentCancelCommandInfo()));

            return root;
        }

        /// <summary>
        /// Each call creates a fresh extension. This keeps a StringFormat or Converter set on one
        /// binding from leaking into another. The INPC accessor re-reads the property when the view
        /// model raises PropertyChanged for it.
        /// </summary>
        private static CompiledBindingExtension PropertyBinding(IPropertyInfo property) =>
            new CompiledBindingExtension(new CompiledBindingPathBuilder()
                .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
    }
}
