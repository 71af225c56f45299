using Avalonia.Markup.Xaml.XamlIl.Runtime;

namespace SyviNia.App;

/// <summary>The XAML service provider handed to the views and rules that are built in code.</summary>
internal static class XamlServices
{
    public static IServiceProvider Root { get; } = XamlIlRuntimeHelpers.CreateRootServiceProviderV2();
}
