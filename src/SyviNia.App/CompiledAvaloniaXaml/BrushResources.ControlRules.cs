/*
 * Builds the app's shared control styles in code. Populate first registers three deferred themes
 * in the Styles' own resource dictionary, then appends one Style per rule; each rule is made by
 * Rule from a selector chain that Of starts, plus a list of setters. Each setter value taken from
 * Resource is looked up once, while Populate runs, so every key it names must already be reachable
 * from styles or from the current application. Where two added rules match the same control and
 * set the same property, the later one wins, so each variant rule is placed after its base rule.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

namespace CompiledAvaloniaXaml;

// Shared control styles of avares://SyviNia/Styles/Controls.axaml: typography
// classes, cards, pills and badges, table cells, inputs and action buttons.
public partial class BrushResources
{
    /// <summary>
    /// Resource keys are resolved eagerly, so call this only after the dictionaries holding those
    /// keys are in place. A missing key throws KeyNotFoundException partway through and leaves the
    /// rules added so far in styles. serviceProvider is only passed on to the deferred theme
    /// factories.
    /// </summary>
    public static void Populate(IServiceProvider serviceProvider, Styles styles)
    {
        // Resolves a key by searching styles first and then Application.Current, returning the
        // first match. With no application, or no match in either place, it throws instead of
        // returning null, so a misspelled key fails when the styles load rather than leaving a
        // property silently unset. The value it returns becomes a fixed setter value, so a later
        // change to that dictionary entry is not picked up by these rules.
        object? Resource(string key)
        {
            if (styles.TryGetResource(key, null, out var value))
                return value;
            // The property pattern also covers Application.Current being null, which skips
            // straight to the throw.
            if (Application.Current is { } app && app.TryFindResource(key, out value))
                return value;
            throw new KeyNotFoundException($"Static resource '{key}' not found.");
        }

        // The cast throws InvalidCastException if Resources is some other IResourceDictionary
        // implementation.
        var resources = (ResourceDictionary)styles.Resources;
        // Reserves room for exactly the three deferred entries added next; if entries are added
        // here, this count has to grow with them.
        resources.EnsureCapacity(resources.Count + 3);
        // Keyed by the Type itself, so a lookup by the control's type finds this entry.
        // AddDeferred stores the factory, which runs when the entry is first requested rather than
        // during Populate.
        resources.AddDeferred(typeof(CalendarDatePicker), _ => DeferredTemplates.CalendarDatePickerTheme(serviceProvider));
        // String-keyed entries are found only when something asks for them by this exact name.
        resources.AddDeferred("NavListBox", _ => DeferredTemplates.NavListBoxTheme(serviceProvider));
        resources.AddDeferred("NavListBoxItem", _ => DeferredTemplates.NavListBoxItemTheme(serviceProvider));

        // ---- Typography ------------------------------------------------------

        styles.Add(Rule(Of(typeof(TextBlock)).Class("pageTitle"),
            new Setter(TextBlock.FontSizeProperty, Resource("FontSizeLg")),
            new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            new Setter(TextBlock.ForegroundProperty, Resource("TextPrimaryBrush"))));

        styles.Add(Rule(Of(typeof(TextBlock)).Class("pageSubtitle"),
            new Setter(TextBlock.FontSizeProperty, Resource("FontSizeSm")),
            new Setter(TextBlock.ForegroundProperty, Resource("TextMutedBrush"))));

        styles.Add(Rule(Of(typeof(TextBlock)).Class("cardLabel"),
            new Setter(TextBlock.FontSizeProperty, Resource("FontSizeSm")),
            new Setter(TextBlock.FontWeightProperty, FontWeight.Medium),
            new Setter(TextBlock.ForegroundProperty, Resource("TextMutedBrush"))));

        styles.Add(Rule(Of(typeof(TextBlock)).Class("statValue"),
            new Setter(TextBlock.FontSizeProperty, Resource("FontSizeLg")),
            new Setter(TextBlock.FontWeightProperty, FontWeight.Bold),
            new Setter(TextBlock.ForegroundProperty, Resource("TextPrimaryBrush"))));

        // Placed after the plain statValue rule. Both rules set Foreground, so a TextBlock with
        // classes "statValue positive" ends up with PositiveBrush rather than TextPrimaryBrush.
        styles.Add(Rule(Of(typeof(TextBlock)).Class("statValue").Class("positive"),
            new Setter(TextBlock.ForegroundProperty, Resource("PositiveBrush"))));

        // Unlike the rule above, this needs no statValue class; any TextBlock carrying
        // positiveText gets the colour.
        styles.Add(Rule(Of(typeof(TextBlock)).Class("positiveText"),
            new Setter(TextBlock.ForegroundProperty, Resource("PositiveBrush"))));

        styles.Add(Rule(Of(typeof(TextBlock)).Class("muted"),
            new Setter(TextBlock.ForegroundProperty, Resource("TextMutedBrush"))));

        // ---- Cards, pills and badges -----------------------------------------

        styles.Add(Rule(Of(typeof(Border)).Class("card"),
            new Setter(Border.BackgroundProperty, Resource("SurfaceBrush")),
            new Setter(Border.BorderBrushProperty, Resource("BorderSubtleBrush")),
            new Setter(Border.BorderThicknessProperty, Resource("HairlineBorder")),
            new Setter(Border.CornerRadiusProperty, Resource("RadiusLg")),
            new Setter(Decorator.PaddingProperty, Resource("CardPadding"))));

        // The rule just above styles a card's Border: background, hairline outline, large radius
        // and padding. Pills instead get a fully rounded neutral fill. Left alignment keeps a pill
        // at its content width instead of stretching across its container.
        styles.Add(Rule(Of(typeof(Border)).Class("pill"),
            new Setter(Border.BackgroundProperty, Resource("NeutralPillBrush")),
            new Setter(Border.CornerRadiusProperty, Resource("RadiusFull")),
            new Setter(Decorator.PaddingProperty, Resource("PillPadding")),
            new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left)));

        // Child() matches only a TextBlock that is the pill Border's direct child. A TextBlock
        // wrapped in a panel inside the pill keeps its own size, weight and colour.
        styles.Add(Rule(Of(typeof(Border)).Class("pill").Child().OfType(typeof(TextBlock)),
            new Setter(TextBlock.FontSizeProperty, Resource("FontSizeXs")),
            new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            new Setter(TextBlock.ForegroundProperty, Resource("NeutralPillTextBrush"))));

        // A pill with classes "pill positive" matches both this rule and the base pill rule, and
        // this later one replaces the neutral background.
        styles.Add(Rule(Of(typeof(Border)).Class("pill").Class("positive"),
            new Setter(Border.BackgroundProperty, Resource("PositiveSurfaceBrush"))));

        // Pairs with the background above: it recolours the pill's direct TextBlock child, and it
        // follows the neutral text rule so that it wins.
        styles.Add(Rule(Of(typeof(Border)).Class("pill").Class("positive").Child().OfType(typeof(TextBlock)),
            new Setter(TextBlock.ForegroundProperty, Resource("PositiveBrush"))));

        // The danger variant mirrors the positive one: background here, text colour in the rule
        // below.
        styles.Add(Rule(Of(typeof(Border)).Class("pill").Class("danger"),
            new Setter(Border.BackgroundProperty, Resource("DangerSurfaceBrush"))));

        styles.Add(Rule(Of(typeof(Border)).Class("pill").Class("danger").Child().OfType(typeof(TextBlock)),
            new Setter(TextBlock.ForegroundProperty, Resource("DangerBrush"))));

        // Draws only an outline and adds no background, so the badge shows whatever lies behind
        // it.
        styles.Add(Rule(Of(typeof(Border)).Class("outlineBadge"),
            new Setter(Border.BorderBrushProperty, Resource("BorderStrongBrush")),
            new Setter(Border.BorderThicknessProperty, Resource("HairlineBorder")),
            new Setter(Border.CornerRadiusProperty, Resource("RadiusMd")),
            new Setter(Decorator.PaddingProperty, Resource("PillPadding"))));

        styles.Add(Rule(Of(typeof(Border)).Class("outlineBadge").Child().OfType(typeof(TextBlock)),
            new Setter(TextBlock.FontSizeProperty, Resource("FontSizeXs")),
            new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            new Setter(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush"))));

        // ---- Tables ------------------------------------------------------------

        styles.Add(Rule(Of(typeof(Border)).Class("th"),
            new Setter(Decorator.PaddingProperty, Resource("TableCellPadding")),
            new Setter(Border.BorderBrushProperty, Resource("BorderSubtleBrush")),
            new Setter(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1))));

        // The rule just above gives a header-cell Border padding and a 0,0,0,1 thickness, which
        // draws a one-unit line along its bottom edge only. Here the header text is styled through
        // the Border's direct TextBlock child.
        styles.Add(Rule(Of(typeof(Border)).Class("th").Child().OfType(typeof(TextBlock)),
            new Setter(TextBlock.FontSizeProperty, Resource("FontSizeSm")),
            new Setter(TextBlock.FontWeightProperty, FontWeight.Medium),
            new Setter(TextBlock.ForegroundProperty, Resource("TextMutedBrush"))));

        // Body cells are TextBlocks themselves rather than Borders like header cells, so the
        // padding goes on TextBlock.Padding.
        styles.Add(Rule(Of(typeof(TextBlock)).Class("td"),
            new Setter(TextBlock.PaddingProperty, Resource("TableCellPadding")),
            new Setter(TextBlock.FontSizeProperty, Resource("FontSizeBase")),
            new Setter(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush")),
            new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)));

        // An amount defaults to NegativeBrush. For example, classes "td amount" give right-aligned
        // semibold text in NegativeBrush, and adding "positive" switches it to PositiveBrush
        // through the next rule.
        styles.Add(Rule(Of(typeof(TextBlock)).Class("td").Class("amount"),
            new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right),
            new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
            new Setter(TextBlock.ForegroundProperty, Resource("NegativeBrush"))));

        // Needs all three classes and must stay after the amount rule, since both set Foreground.
        styles.Add(Rule(Of(typeof(TextBlock)).Class("td").Class("amount").Class("positive"),
            new Setter(TextBlock.ForegroundProperty, Resource("PositiveBrush"))));

        // ---- Icon actions ------------------------------------------------------

        styles.Add(Rule(Of(typeof(Button)).Class("iconAction"),
            new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
            new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)),
            new Setter(TemplatedControl.PaddingProperty, new Thickness(7, 7, 7, 7)),
            new Setter(TemplatedControl.CornerRadiusProperty, Resource("RadiusMd")),
            new Setter(TemplatedControl.ForegroundProperty, Resource("TextMutedBrush")),
            new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))));

        // The rule above makes icon buttons transparent with a hand cursor. Template() reaches
        // into the Button's own template, so this matches only a ContentPresenter named
        // PART_ContentPresenter there; if the template has no such part, the rule matches nothing.
        styles.Add(Rule(Of(typeof(Button)).Class("iconAction").Template().OfType(typeof(ContentPresenter)).Name("PART_ContentPresenter"),
            new Setter(ContentPresenter.BackgroundProperty, Brushes.Transparent)));

        // On hover it fills the presenter and sets the inherited TextElement.Foreground, so
        // content text and icons inside it take TextPrimaryBrush.
        styles.Add(Rule(Of(typeof(Button)).Class("iconAction").Class(":pointerover").Template().OfType(typeof(ContentPresenter)).Name("PART_ContentPresenter"),
            new Setter(ContentPresenter.BackgroundProperty, Resource("SurfaceSubtleBrush")),
            new Setter(TextElement.ForegroundProperty, Resource("TextPrimaryBrush"))));

        // A hovered danger icon button matches both this rule and the one above. Because this rule
        // comes later, it gets DangerSurfaceBrush and DangerBrush.
        styles.Add(Rule(Of(typeof(Button)).Class("iconAction").Class("danger").Class(":pointerover").Template().OfType(typeof(ContentPresenter)).Name("PART_ContentPresenter"),
            new Setter(ContentPresenter.BackgroundProperty, Resource("DangerSurfaceBrush")),
            new Setter(TextElement.ForegroundProperty, Resource("DangerBrush"))));

        // ---- Form fields -------------------------------------------------------

        styles.Add(Rule(Of(typeof(TextBlock)).Class("fieldLabel"),
            new Setter(TextBlock.FontSizeProperty, Resource("FontSizeSm")),
            new Setter(TextBlock.FontWeightProperty, FontWeight.Medium),
            new Setter(TextBlock.ForegroundProperty, Resource("TextSecondaryBrush")),
            new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 6))));

        // The rule above gives field labels a 0,0,0,6 margin, leaving 6 units below them. Hints
        // instead sit 6 units below the field and wrap, so long hint text grows downward instead
        // of being cut off.
        styles.Add(Rule(Of(typeof(TextBlock)).Class("fieldHint"),
            new Setter(TextBlock.FontSizeProperty, Resource("FontSizeXs")),
            new Setter(TextBlock.ForegroundProperty, Resource("TextMutedBrush")),
            new Setter(Layoutable.MarginProperty, new Thickness(0, 6, 0, 0)),
            new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap)));

        // A MinHeight of 0 removes any minimum height, so the box's height follows its 12,9
        // padding and font size.
        styles.Add(Rule(Of(typeof(TextBox)),
            new Setter(TemplatedControl.BackgroundProperty, Resource("SurfaceBrush")),
            new Setter(TemplatedControl.ForegroundProperty, Resource("TextPrimaryBrush")),
            new Setter(TemplatedControl.BorderBrushProperty, Resource("BorderStrongBrush")),
            new Setter(TemplatedControl.BorderThicknessProperty, Resource("HairlineBorder")),
            new Setter(TemplatedControl.CornerRadiusProperty, Resource("RadiusMd")),
            new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 9, 12, 9)),
            new Setter(Layoutable.MinHeightProperty, 0d),
            new Setter(TemplatedControl.FontSizeProperty, Resource("FontSizeBase"))));

        // Styles the placeholder text part inside the TextBox template, when that part exists
        // under this name.
        styles.Add(Rule(Of(typeof(TextBox)).Template().OfType(typeof(TextBlock)).Name("PART_Watermark"),
            new Setter(TextBlock.ForegroundProperty, Resource("TextMutedBrush"))));

        styles.Add(Rule(Of(typeof(TextBox)).Class(":pointerover").Template().OfType(typeof(Border)).Name("PART_BorderElement"),
            new Setter(Border.BorderBrushProperty, Resource("Brand400Brush"))));

        // Comes after the hover rule. A TextBox that is both hovered and focused shows
        // PrimaryActionBrush, not Brand400Brush.
        styles.Add(Rule(Of(typeof(TextBox)).Class(":focus").Template().OfType(typeof(Border)).Name("PART_BorderElement"),
            new Setter(Border.BorderBrushProperty, Resource("PrimaryActionBrush")),
            new Setter(Border.BorderThicknessProperty, Resource("HairlineBorder"))));

        // Targets the date picker's own PART_BorderElement, separately from the TextBox rules.
        styles.Add(Rule(Of(typeof(CalendarDatePicker)).Class(":pointerover").Template().OfType(typeof(Border)).Name("PART_BorderElement"),
            new Setter(Border.BorderBrushProperty, Resource("Brand400Brush"))));

        // :focus-within also matches when a control inside the picker holds focus, not only the
        // picker itself.
        styles.Add(Rule(Of(typeof(CalendarDatePicker)).Class(":focus-within").Template().OfType(typeof(Border)).Name("PART_BorderElement"),
            new Setter(Border.BorderBrushProperty, Resource("PrimaryActionBrush"))));

        // ---- Share bars --------------------------------------------------------

        styles.Add(Rule(Of(typeof(ProgressBar)).Class("share"),
            new Setter(Layoutable.HeightProperty, 10d),
            new Setter(Layoutable.MinHeightProperty, 10d),
            new Setter(TemplatedControl.CornerRadiusProperty, Resource("RadiusFull")),
            new Setter(TemplatedControl.BackgroundProperty, Resource("SurfaceSubtleBrush")),
            new Setter(TemplatedControl.ForegroundProperty, Resource("PrimaryActionBrush"))));

        // The rule above fixes the share bar at 10 units, setting MinHeight as well so that a
        // larger minimum cannot override Height. This rule rounds the filled indicator part to
        // match the fully rounded track.
        styles.Add(Rule(Of(typeof(ProgressBar)).Class("share").Template().OfType(typeof(Border)).Name("PART_Indicator"),
            new Setter(Border.CornerRadiusProperty, Resource("RadiusFull"))));

        // ---- Combo boxes -------------------------------------------------------

        styles.Add(Rule(Of(typeof(ComboBox)),
            new Setter(TemplatedControl.BackgroundProperty, Resource("SurfaceBrush")),
            new Setter(TemplatedControl.ForegroundProperty, Resource("TextPrimaryBrush")),
            new Setter(TemplatedControl.BorderBrushProperty, Resource("BorderStrongBrush")),
            new Setter(TemplatedControl.BorderThicknessProperty, Resource("HairlineBorder")),
            new Setter(TemplatedControl.CornerRadiusProperty, Resource("RadiusMd")),
            new Setter(TemplatedControl.PaddingProperty, new Thickness(12, 9, 12, 9)),
            new Setter(Layoutable.MinHeightProperty, 0d),
            new Setter(TemplatedControl.FontSizeProperty, Resource("FontSizeBase")),
            new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch)));

        // The rule above styles the ComboBox itself the same way as TextBox and stretches it
        // across its container. The hover and focus colours are set on the template Border named
        // Background, and the background is set again so the hover state keeps SurfaceBrush.
        styles.Add(Rule(Of(typeof(ComboBox)).Class(":pointerover").Template().OfType(typeof(Border)).Name("Background"),
            new Setter(Border.BorderBrushProperty, Resource("Brand400Brush")),
            new Setter(Border.BackgroundProperty, Resource("SurfaceBrush"))));

        // Follows the hover rule, so a focused ComboBox under the pointer gets PrimaryActionBrush.
        styles.Add(Rule(Of(typeof(ComboBox)).Class(":focus").Template().OfType(typeof(Border)).Name("Background"),
            new Setter(Border.BorderBrushProperty, Resource("PrimaryActionBrush")),
            new Setter(Border.BackgroundProperty, Resource("SurfaceBrush"))));

        // ---- Primary buttons ---------------------------------------------------

        styles.Add(Rule(Of(typeof(Button)).Class("primary"),
            new Setter(TemplatedControl.BackgroundProperty, Resource("PrimaryActionBrush")),
            new Setter(TemplatedControl.ForegroundProperty, Resource("TextOnAccentBrush")),
            new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)),
            new Setter(TemplatedControl.CornerRadiusProperty, Resource("RadiusMd")),
            new Setter(TemplatedControl.PaddingProperty, new Thickness(18, 11, 18, 11)),
            new Setter(TemplatedControl.FontSizeProperty, Resource("FontSizeBase")),
            new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold),
            new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand))));

        // The rule above colours primary buttons with PrimaryActionBrush and a hand cursor. This
        // rule puts the same brush and radius on the template's presenter, so the at-rest fill
        // matches the button's own Background.
        styles.Add(Rule(Of(typeof(Button)).Class("primary").Template().OfType(typeof(ContentPresenter)).Name("PART_ContentPresenter"),
            new Setter(ContentPresenter.BackgroundProperty, Resource("PrimaryActionBrush")),
            new Setter(ContentPresenter.CornerRadiusProperty, Resource("RadiusMd"))));

        // Overrides the at-rest presenter fill while hovered, and sets the inherited foreground so
        // the text stays TextOnAccentBrush.
        styles.Add(Rule(Of(typeof(Button)).Class("primary").Class(":pointerover").Template().OfType(typeof(ContentPresenter)).Name("PART_ContentPresenter"),
            new Setter(ContentPresenter.BackgroundProperty, Resource("PrimaryActionHoverBrush")),
            new Setter(TextElement.ForegroundProperty, Resource("TextOnAccentBrush"))));

        // Placed last, so a disabled button under the pointer matches both this and the hover rule
        // and takes these disabled colours.
        styles.Add(Rule(Of(typeof(Button)).Class("primary").Class(":disabled").Template().OfType(typeof(ContentPresenter)).Name("PART_ContentPresenter"),
            new Setter(ContentPresenter.BackgroundProperty, Resource("BorderStrongBrush")),
            new Setter(TextElement.ForegroundProperty, Resource("TextOnDarkBrush"))));
    }

    /// <summary>
    /// Starts a selector chain with no preceding selector, matching controls of exactly this type;
    /// the chained Class, Child, Template and Name calls narrow it further.
    /// </summary>
    private static Selector Of(Type type) => Selectors.OfType(null, type);

    /// <summary>
    /// Wraps one selector and its setters in a new Style, adding the setters in the order given.
    /// </summary>
    private static Style Rule(Selector selector, params SetterBase[] setters)
    {
        var style = new Style { Selector = selector };
        foreach (var setter in setters)
            style.Setters.Add(setter);
        return style;
    }
}
