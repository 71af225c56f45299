using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace CompiledAvaloniaXaml;

/// <summary>Brushes.axaml: the palette, then a brush for each use, made by the compiled brush factories.</summary>
public partial class BrushResources : ResourceDictionary
{
    public BrushResources()
    {
        AvaloniaXamlLoader.Load(this);

        Brush("TextPrimaryBrush", BrushFactories.CreateBrand900BrushVariant2);
        Brush("TextSecondaryBrush", BrushFactories.CreateBrand700BrushVariant2);
        Brush("TextMutedBrush", BrushFactories.CreateBrand400Brush);
        Brush("Brand400Brush", BrushFactories.CreateBrand400Brush);
        Brush("TextOnAccentBrush", BrushFactories.CreateWhiteBrushVariant2);
        Brush("TextOnDarkBrush", BrushFactories.CreateWhiteBrushVariant3);
        Brush("SidebarBackgroundBrush", BrushFactories.CreateBrand900BrushVariant3);
        Brush("SidebarBorderBrush", BrushFactories.CreateBrand800BrushVariant2);
        Brush("SidebarSelectedBrush", BrushFactories.CreateWhiteAlpha20Brush);
        Brush("PageBackgroundBrush", BrushFactories.CreatePageBackgroundBrush);
        Brush("SurfaceBrush", BrushFactories.CreateWhiteBrush);
        Brush("SurfaceSubtleBrush", BrushFactories.CreateBrand50Brush);
        Brush("SeparatorBrush", BrushFactories.CreateBrand50BrushVariant2);
        Brush("NeutralPillBrush", BrushFactories.CreateBrand50Brush);
        Brush("BorderSubtleBrush", BrushFactories.CreateBrand100Brush);
        Brush("BorderStrongBrush", BrushFactories.CreateBrand200Brush);
        Brush("NeutralPillTextBrush", BrushFactories.CreateBrand700BrushVariant3);
        Brush("PrimaryActionBrush", BrushFactories.CreateBrand700Brush);
        Brush("PrimaryActionHoverBrush", BrushFactories.CreateBrand600Brush);
        Brush("LogoMarkBrush", BrushFactories.CreateAccent400BrushVariant2);
        Brush("PositiveBrush", BrushFactories.CreateAccent700BrushVariant2);
        Brush("NegativeBrush", BrushFactories.CreateRed600Brush);
        Brush("DangerBrush", BrushFactories.CreateRed600Brush);
        Brush("DangerSurfaceBrush", BrushFactories.CreateRed50Brush);
        // A tint of the accent: the palette has no pale green of its own.
        Brush("PositiveSurfaceBrush", provider =>
        {
            var brush = (SolidColorBrush)BrushFactories.CreateAccent500BrushVariant2(provider);
            brush.Opacity = 0.15;
            return brush;
        });
    }

    /// <summary>Made on first use, when the palette above can be looked up.</summary>
    private void Brush(string key, Func<IServiceProvider, object> factory) =>
        AddDeferred(key, _ => factory(SyviNia.App.XamlServices.Root));
}
