/*
 * Avalonia user control whose constructor only loads its markup-defined content.
 */
using Avalonia.Controls;

namespace SyviNia.App.Views.Shell;

public partial class OnboardingView : UserControl
{
    public OnboardingView()
    {
        // Loads the control's markup so its visual content exists.
        InitializeComponent();
    }
}
