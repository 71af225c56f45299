using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace SyviNia.App.Controls;

/// <summary>Draws the geometry resource named by <see cref="IconKey"/>, stroked in 24-unit icon space and scaled to <see cref="Size"/>.</summary>
public class LucideIcon : Control
{
    public static readonly StyledProperty<string?> IconKeyProperty = AvaloniaProperty.Register<LucideIcon, string?>(nameof(IconKey));
    public static readonly StyledProperty<double> SizeProperty = AvaloniaProperty.Register<LucideIcon, double>(nameof(Size), 20);
    public static readonly StyledProperty<IBrush?> ForegroundProperty = TextElement.ForegroundProperty.AddOwner<LucideIcon>();

    static LucideIcon()
    {
        AffectsMeasure<LucideIcon>(SizeProperty);
        AffectsRender<LucideIcon>(IconKeyProperty, ForegroundProperty);
    }

    public string? IconKey { get => GetValue(IconKeyProperty); set => SetValue(IconKeyProperty, value); }

    public double Size { get => GetValue(SizeProperty); set => SetValue(SizeProperty, value); }

    public IBrush? Foreground { get => GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }

    protected override Size MeasureOverride(Size availableSize) => new(Size, Size);

    public override void Render(DrawingContext context)
    {
        if (IconKey is null || !this.TryFindResource(IconKey, out var resource) || resource is not Geometry geometry)
        {
            return;
        }

        var scale = Size / 24;
        using (context.PushTransform(Matrix.CreateScale(scale, scale)))
        {
            context.DrawGeometry(null, new Pen(Foreground, 2, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round), geometry);
        }
    }
}
