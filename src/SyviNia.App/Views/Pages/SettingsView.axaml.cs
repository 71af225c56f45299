using Avalonia.Controls;

namespace SyviNia.App.Views.Pages;

/// <summary>
/// Settings: the organization's profile (names, address, tax id, fiscal year),
/// mail sending, update checks, and where the data file is stored.
/// </summary>
public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        // Loads the markup; its bindings expect a SettingsViewModel DataContext, which is not
        // assigned here.
        InitializeComponent();
    }
}
