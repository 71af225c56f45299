/*
 * Avalonia user control whose constructor only loads its markup-defined visual tree.
 */
using Avalonia.Controls;
using SyviNia.App.Controls;
using SyviNia.App.ViewModels.Pages;

namespace SyviNia.App.Views.Pages;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
