using Avalonia.Controls;

namespace SyviNia.App.Views;

/// <summary>One invoice in the Invoices page's list.</summary>
public partial class InvoiceRowView : UserControl
{
    public InvoiceRowView()
    {
        InitializeComponent();
    }
}
