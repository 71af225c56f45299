using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace CompiledAvaloniaXaml;

public partial class BrushResources
{
    private static class BrushFactories
    {
        /// <summary>
        /// Builds a new brush whose Color comes from the palette resource named by colorKey, so
        /// every brush tracks one shared colour entry. Each call returns a separate brush
        /// instance, even for the same key.
        /// </summary>
        private static SolidColorBrush CreateBrush(IServiceProvider provider, string colorKey)
        {
            var brush = new SolidColorBrush();
            // The lookup goes through the caller's service provider, so the key is resolved
            // from the resource scope where the brush is being created, not from a fixed
            // dictionary.
            var color = new StaticResourceExtension(colorKey).ProvideValue(provider);
            // A static resource lookup can hand back a binding rather than a finished Color;
            // assigning that binding with SetValue would not apply the colour, so it has to be
            // attached with Bind.
            if (color is BindingBase binding)
            {
                // Binding keeps the brush colour following the resolved resource for as long
                // as the binding supplies values.
                brush.Bind(SolidColorBrush.ColorProperty, binding);
            }
            else
            {
                // Any other result is set directly as the colour value.
                brush.SetValue(SolidColorBrush.ColorProperty, color);
            }
            return brush;
        }

        /// <summary>
        /// Each factory below only fixes which palette key its brush uses; all resolution and
        /// binding rules live in CreateBrush.
        /// </summary>
        public static object CreateBrand600Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand600Color");
        }
        public static object CreateBrand700Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand700Color");
        }
        public static object CreateBrand800Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand800Color");
        }
        public static object CreateBrand900Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand900Color");
        }
        public static object CreateAccent400Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Accent400Color");
        }
        public static object CreateAccent500Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Accent500Color");
        }
        public static object CreateAccent600Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Accent600Color");
        }
        public static object CreateAccent700Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Accent700Color");
        }
        public static object CreateRed50Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Red50Color");
        }
        public static object CreateRed600Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Red600Color");
        }
        public static object CreateWhiteBrush(IServiceProvider provider)
        {
            return CreateBrush(provider, "WhiteColor");
        }
        public static object CreateWhiteAlpha20Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "WhiteAlpha20Color");
        }
        /// <summary>
        /// Variant factories use the same key as an earlier factory but still produce their own
        /// brush instance, so one brush can be changed without affecting another that shares
        /// its colour.
        /// </summary>
        public static object CreateBrand900BrushVariant2(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand900Color");
        }
        public static object CreateBrand700BrushVariant2(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand700Color");
        }
        public static object CreateBrand400Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand400Color");
        }
        public static object CreateWhiteBrushVariant2(IServiceProvider provider)
        {
            return CreateBrush(provider, "WhiteColor");
        }
        public static object CreateBrand900BrushVariant3(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand900Color");
        }
        /// <summary>
        /// The page background draws from its own palette key rather than WhiteColor, so it can
        /// be themed separately from the white brushes.
        /// </summary>
        public static object CreatePageBackgroundBrush(IServiceProvider provider)
        {
            return CreateBrush(provider, "PageBackgroundColor");
        }
        public static object CreateWhiteBrushVariant3(IServiceProvider provider)
        {
            return CreateBrush(provider, "WhiteColor");
        }
        public static object CreateBrand50Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand50Color");
        }
        public static object CreateBrand100Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand100Color");
        }
        public static object CreateBrand200Brush(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand200Color");
        }
        public static object CreateBrand50BrushVariant2(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand50Color");
        }
        public static object CreateBrand900BrushVariant4(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand900Color");
        }
        public static object CreateBrand800BrushVariant2(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand800Color");
        }
        public static object CreateBrand800BrushVariant3(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand800Color");
        }
        public static object CreateBrand200BrushVariant2(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand200Color");
        }
        public static object CreateAccent500BrushVariant2(IServiceProvider provider)
        {
            return CreateBrush(provider, "Accent500Color");
        }
        public static object CreateBrand900BrushVariant5(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand900Color");
        }
        public static object CreateAccent400BrushVariant2(IServiceProvider provider)
        {
            return CreateBrush(provider, "Accent400Color");
        }
        public static object CreateAccent700BrushVariant2(IServiceProvider provider)
        {
            return CreateBrush(provider, "Accent700Color");
        }
        public static object CreateBrand700BrushVariant3(IServiceProvider provider)
        {
            return CreateBrush(provider, "Brand700Color");
        }
    }
}
