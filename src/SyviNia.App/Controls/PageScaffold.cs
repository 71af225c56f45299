using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Metadata;

namespace SyviNia.App.Controls;

/// <summary>Every page's frame: its title, an action on the right, an error line, then the page itself.</summary>
public class PageScaffold : TemplatedControl
{
    public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<PageScaffold, string?>(nameof(Title));
    public static readonly StyledProperty<string?> SubtitleProperty = AvaloniaProperty.Register<PageScaffold, string?>(nameof(Subtitle));
    public static readonly StyledProperty<string?> ErrorMessageProperty = AvaloniaProperty.Register<PageScaffold, string?>(nameof(ErrorMessage));
    public static readonly StyledProperty<object?> HeaderActionProperty = AvaloniaProperty.Register<PageScaffold, object?>(nameof(HeaderAction));
    public static readonly StyledProperty<object?> PageContentProperty = AvaloniaProperty.Register<PageScaffold, object?>(nameof(PageContent));

    public PageScaffold()
    {
        Template = new FuncControlTemplate<PageScaffold>((owner, _) => Build(owner));
    }

    public string? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

    public string? Subtitle { get => GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }

    public string? ErrorMessage { get => GetValue(ErrorMessageProperty); set => SetValue(ErrorMessageProperty, value); }

    public object? HeaderAction { get => GetValue(HeaderActionProperty); set => SetValue(HeaderActionProperty, value); }

    [Content]
    public object? PageContent { get => GetValue(PageContentProperty); set => SetValue(PageContentProperty, value); }

    private static Control Build(PageScaffold owner)
    {
        Binding To(AvaloniaProperty property) => new(property.Name) { Source = owner };
        Binding ShownWhenSet(AvaloniaProperty property) => new(property.Name) { Source = owner, Converter = StringConverters.IsNotNullOrEmpty };

        var title = new TextBlock();
        title.Classes.Add("pageTitle");
        title.Bind(TextBlock.TextProperty, To(TitleProperty));
        var subtitle = new TextBlock();
        subtitle.Classes.Add("pageSubtitle");
        subtitle.Bind(TextBlock.TextProperty, To(SubtitleProperty));
        subtitle.Bind(IsVisibleProperty, ShownWhenSet(SubtitleProperty));
        var heading = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Children = { title, subtitle } };

        var action = new ContentControl { HorizontalAlignment = HorizontalAlignment.Right };
        action.Bind(ContentControl.ContentProperty, To(HeaderActionProperty));
        Grid.SetColumn(action, 1);

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 0, 0, 20) };
        header.Children.Add(heading);
        header.Children.Add(action);
        DockPanel.SetDock(header, Dock.Top);

        var error = new TextBlock { TextWrapping = Avalonia.Media.TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16) };
        error.Bind(TextBlock.TextProperty, To(ErrorMessageProperty));
        error.Bind(IsVisibleProperty, ShownWhenSet(ErrorMessageProperty));
        error.Bind(TextBlock.ForegroundProperty, error.GetResourceObservable("DangerBrush"));
        DockPanel.SetDock(error, Dock.Top);

        var content = new ContentControl();
        content.Bind(ContentControl.ContentProperty, To(PageContentProperty));

        var root = new DockPanel { LastChildFill = true };
        root.Children.Add(header);
        root.Children.Add(error);
        root.Children.Add(content);
        return root;
    }
}
