using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Themes.Fluent;

namespace CompiledAvaloniaXaml;

/// <summary>
/// The control themes BrushResources.Populate adds as deferred resources: each is based on the
/// Fluent theme's own, so the control keeps its template and takes the app's look.
/// </summary>
internal static class DeferredTemplates
{
    /// <summary>The date picker, drawn like the text boxes beside it.</summary>
    public static object CalendarDatePickerTheme(IServiceProvider serviceProvider) =>
        new ControlTheme(typeof(CalendarDatePicker))
        {
            BasedOn = FluentTheme(typeof(CalendarDatePicker)),
            Setters =
            {
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(TemplatedControl.CornerRadiusProperty, Resource("RadiusMd")),
                new Setter(TemplatedControl.BorderBrushProperty, Resource("BorderSubtleBrush")),
                new Setter(TemplatedControl.BackgroundProperty, Resource("SurfaceBrush")),
            },
        };

    /// <summary>The sidebar's list: no background or border of its own.</summary>
    public static object NavListBoxTheme(IServiceProvider serviceProvider) =>
        new ControlTheme(typeof(ListBox))
        {
            BasedOn = FluentTheme(typeof(ListBox)),
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
            },
        };

    /// <summary>A sidebar entry: light text on the dark sidebar, a soft highlight when chosen.</summary>
    public static object NavListBoxItemTheme(IServiceProvider serviceProvider)
    {
        var theme = new ControlTheme(typeof(ListBoxItem))
        {
            BasedOn = FluentTheme(typeof(ListBoxItem)),
            Setters =
            {
                new Setter(TemplatedControl.ForegroundProperty, Resource("TextOnDarkBrush")),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(10, 8)),
                new Setter(TemplatedControl.CornerRadiusProperty, Resource("RadiusMd")),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 2)),
            },
        };

        foreach (var state in new[] { ":pointerover", ":selected", ":selected:pointerover" })
        {
            var presenter = Selectors.Nesting(null).Class(state).Template().OfType(typeof(ContentPresenter)).Name("PART_ContentPresenter");
            theme.Children.Add(new Style(_ => presenter)
            {
                Setters =
                {
                    new Setter(ContentPresenter.BackgroundProperty, Resource("SidebarSelectedBrush")),
                    new Setter(ContentPresenter.ForegroundProperty, Resource("TextOnDarkBrush")),
                },
            });
        }

        return theme;
    }

    private static ControlTheme? FluentTheme(Type control) =>
        Application.Current?.Styles.OfType<FluentTheme>().FirstOrDefault() is { } fluent
        && fluent.TryGetResource(control, null, out var theme)
            ? theme as ControlTheme
            : null;

    private static object? Resource(string key) =>
        Application.Current is { } app && app.TryFindResource(key, out var value)
            ? value
            : throw new KeyNotFoundException($"Static resource '{key}' not found.");
}
