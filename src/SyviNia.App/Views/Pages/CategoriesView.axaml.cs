/*
 * Code-behind for an Avalonia user control whose layout comes from its markup.
 */
using Avalonia.Controls;
using SyviNia.App.ViewModels.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace SyviNia.App.Views.Pages;

public partial class CategoriesView : UserControl
{
    public CategoriesView()
    {
        // Builds the markup-declared controls; named elements exist only after this call.
        InitializeComponent();
    }
}
