using Avalonia.Markup.Xaml;
using CompiledAvaloniaXaml;

namespace SyviNia.App.Styles;

/// <summary>Controls.axaml: its metrics, then the shared control rules from <see cref="BrushResources.Populate"/>.</summary>
public partial class ControlStyles : Avalonia.Styling.Styles
{
    public ControlStyles()
    {
        AvaloniaXamlLoader.Load(this);
        BrushResources.Populate(XamlServices.Root, this);
    }
}
