using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using SyviNia.App.Controls;

namespace SyviNia.App.Views.Pages;

public partial class InvoicesView : UserControl
{
    private partial class InvoicesViewLayout
    {
        public static object BuildTree(IServiceProvider serviceProvider)
        {
            // Odd columns are fixed 12-pixel gaps, so controls go only in even columns 0 to 8, and
            // the description takes whatever width is left.
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,12,80,12,120,12,120,12,36"),
                Margin = new Thickness(0, 0, 0, 8)
            };

            var descriptionBox = new TextBox();
            row.Children.Add(descriptionBox);
            Grid.SetColumn(descriptionBox, 0);
            descriptionBox.Bind(TextBox.TextProperty, new Binding("Description"));
            descriptionBox.PlaceholderText = "Design work";

            var quantityBox = new TextBox();
            row.Children.Add(quantityBox);
            Grid.SetColumn(quantityBox, 2);
            quantityBox.Bind(TextBox.TextProperty, new Binding("QuantityText"));

            var unitPriceBox = new TextBox();
            row.Children.Add(unitPriceBox);
            Grid.SetColumn(unitPriceBox, 4);
            unitPriceBox.Bind(TextBox.TextProperty, new Binding("UnitPriceText"));
            unitPriceBox.PlaceholderText = "0.00";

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
            // The row's own DataContext is the line item, so the remove command is looked up on
            // the DataContext of the nearest ItemsControl ancestor, the editor that holds the
            // lines.
            removeButton.Bind(Button.CommandProperty, new Binding("DataContext.RemoveLineItemCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            });
            // A path-less binding passes the row's own DataContext, the line item, as the
            // parameter, so the command knows which line to remove.
            removeButton.Bind(Button.CommandParameterProperty, new Binding());
            removeButton.Content = new LucideIcon
            {
                IconKey = "IconCloseGeometry",
                Size = 16.0
            };

            return row;
        }
    }
}
