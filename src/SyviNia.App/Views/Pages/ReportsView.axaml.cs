using Avalonia.Controls;

namespace SyviNia.App.Views.Pages;

/// <summary>
/// The reports page: period and tax-rate inputs, the monthly net-profit chart,
/// the totals cards and the per-category breakdowns, plus the PDF and CSV exports.
/// </summary>
public partial class ReportsView : UserControl
{
    public ReportsView()
    {
        // Loads ReportsView.axaml; without this call the page shows nothing.
        InitializeComponent();
    }
}
