using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;

namespace SyviNia.App.Views.Pages;

/// <summary>Estimated taxes: quarterly set-asides, the annual Schedule C worksheet and sales tax collected.</summary>
public partial class TaxesView : UserControl
{
    public TaxesView()
    {
        InitializeComponent();
    }
}
