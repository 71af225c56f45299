/*
 * Main window whose content comes from its XAML markup; App assigns its view model.
 */
using Avalonia.Controls;

namespace SyviNia.App.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
