using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using SyviNia.App.ViewModels;
using SyviNia.App.ViewModels.Pages;
using SyviNia.App.Views.Pages;

namespace SyviNia.App;

public sealed class ViewLocator : IDataTemplate
{
    // The set of view models this locator knows how to render. Kept as the single
    // source of truth (so tests can assert every page resolves).
    public static IReadOnlyCollection<Type> RegisteredViewModels => Views.Keys;

    // Explicit registry of every page view the app uses: no assembly scan,
    // so it stays trimmer/AOT safe.
    private static readonly Dictionary<Type, Func<Control>> Views = new()
    {
        [typeof(DashboardViewModel)] = () => new DashboardView(),
        [typeof(InvoicesViewModel)] = () => new InvoicesView(),
        [typeof(TransactionsViewModel)] = () => new TransactionsView(),
        [typeof(ReportsViewModel)] = () => new ReportsView(),
        [typeof(TaxesViewModel)] = () => new TaxesView(),
        [typeof(ClientsViewModel)] = () => new ClientsView(),
        [typeof(CategoriesViewModel)] = () => new CategoriesView(),
        [typeof(SettingsViewModel)] = () => new SettingsView(),
    };

    public Control? Build(object? param)
    {
        if (param is null)
        {
            return null;
        }

        // Lookup is by exact runtime type, so a subclass of a registered view model gets no entry.
        if (Views.TryGetValue(param.GetType(), out var factory))
        {
            // Each call creates a fresh view; instances are not cached.
            return factory();
        }

        // A page view model with no entry shows this text instead of throwing.
        return new TextBlock { Text = "No view registered for " + param.GetType().Name };
    }

    public bool Match(object? data)
    {
        // Every page view model is claimed here, registered or not, which is why Build needs its
        // fallback.
        return data is PageViewModelBase;
    }
}
