using Avalonia.Controls;

namespace SyviNia.App.Views.Shell;

/// <summary>The update banner above every page: permission, an offer with its notes and progress, or a status message.</summary>
public partial class UpdateBannerView : UserControl
{
    public UpdateBannerView()
    {
        InitializeComponent();
    }
}
