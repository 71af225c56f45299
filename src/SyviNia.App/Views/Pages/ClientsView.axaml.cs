/*
 * Avalonia user control with no logic beyond loading its markup.
 */
using Avalonia.Controls;

namespace SyviNia.App.Views.Pages;

public partial class ClientsView : UserControl
{
    /// <summary>
    /// Builds the control's visual tree from its paired markup file.
    /// </summary>
    public ClientsView() => InitializeComponent();
}
