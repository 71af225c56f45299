using System.Globalization;
using SyviNia.Core;

namespace SyviNia.App.Infrastructure;

/// <summary>The US culture UsFormats uses, for every thread the program starts.</summary>
public static class AppCulture
{
    public static void Apply()
    {
        CultureInfo.DefaultThreadCurrentCulture = UsFormats.Culture;
        CultureInfo.DefaultThreadCurrentUICulture = UsFormats.Culture;
        CultureInfo.CurrentCulture = UsFormats.Culture;
        CultureInfo.CurrentUICulture = UsFormats.Culture;
    }
}
