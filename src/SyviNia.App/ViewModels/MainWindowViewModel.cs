/*
 * Drives the main window by switching between first-run setup and the page shell. The constructor
 * fixes eight pages in order. Selecting one raises a CurrentPage change and calls that page's
 * OnNavigatedTo. InitializeAsync must run after construction: it loads the company and either
 * turns on onboarding or shows the shell. When onboarding raises Completed, the shell opens later.
 * The dashboard can ask to move to another page by its label.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SyviNia.Core.Models;
using SyviNia.Core.Services;

namespace SyviNia.App.ViewModels;

public sealed partial class MainWindowViewModel : ViewModelBase
{
    private readonly ICompanyService _companyService;

    public MainWindowViewModel(
        ICompanyService companyService,
        OnboardingViewModel onboarding,
        UpdateBannerViewModel updateBanner,
        Pages.DashboardViewModel dashboard,
        Pages.InvoicesViewModel invoices,
        Pages.TransactionsViewModel transactions,
        Pages.ReportsViewModel reports,
        Pages.TaxesViewModel taxes,
        Pages.ClientsViewModel clients,
        Pages.CategoriesViewModel categories,
        Pages.SettingsViewModel settings)
    {
        _companyService = companyService;

        Onboarding = onboarding;
        UpdateBanner = updateBanner;
        // Completing onboarding shows the shell but does not start the update check that
        // InitializeAsync starts.
        Onboarding.Completed += (_, company) => ShowShellFor(company);

        NavItems = new ObservableCollection<NavigationItemViewModel>
        {
            new("Dashboard", "IconDashboardGeometry", dashboard),
            new("Invoices", "IconInvoicesGeometry", invoices),
            new("Transactions", "IconTransactionsGeometry", transactions),
            new("Reports", "IconReportsGeometry", reports),
            new("Taxes", "IconReportsGeometry", taxes),
            new("Clients", "IconClientsGeometry", clients),
            new("Categories", "IconCategoriesGeometry", categories),
            new("Settings", "IconSettingsGeometry", settings)
        };

        // This selection already goes through OnSelectedNavItemChanged, so the first page's
        // OnNavigatedTo runs during construction.
        SelectedNavItem = NavItems[0];

        dashboard.NavigationRequested += (_, page) => NavigateTo(page);
    }

    public OnboardingViewModel Onboarding { get; }

    public UpdateBannerViewModel UpdateBanner { get; }

    public ObservableCollection<NavigationItemViewModel> NavItems { get; }

    [ObservableProperty]
    private NavigationItemViewModel? selectedNavItem;

    [ObservableProperty]
    private string windowTitle = "SyviNia";

    [ObservableProperty]
    private bool isOnboarding;

    public PageViewModelBase? CurrentPage => SelectedNavItem?.Page;

    public void NavigateTo(string label)
    {
        // Matches labels ignoring case, so "invoices" finds "Invoices". An unknown label leaves
        // the selection unchanged.
        var item = NavItems.FirstOrDefault(candidate => string.Equals(candidate.Label, label, StringComparison.OrdinalIgnoreCase));
        if (item is not null)
        {
            SelectedNavItem = item;
        }
    }

    public async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        var company = await _companyService.GetAsync(cancellationToken);

        // No company yet -> first run, so show the setup screen.
        if (company is null)
        {
            IsOnboarding = true;
            // Returning here also skips the update check while setup is showing.
            return;
        }

        ShowShellFor(company);

        // Check for an available update. Not awaited: App blocks the UI thread on this method
        // while it builds the window, so waiting here on the feed's answer would hang the start.
        _ = UpdateBanner.InitializeAsync(cancellationToken);
    }

    private void ShowShellFor(Company company)
    {
        IsOnboarding = false;
        WindowTitle = $"SyviNia — {company.DisplayName}";
        // If the first page is already selected, the generated setter raises no change, so the
        // next line calls OnNavigatedTo directly. If the selection does change, that page is
        // notified twice.
        SelectedNavItem = NavItems[0];
        CurrentPage?.OnNavigatedTo();
    }

    partial void OnSelectedNavItemChanged(NavigationItemViewModel? value)
    {
        // CurrentPage is computed from the selection, so it needs its own change notice for
        // bindings to refresh.
        OnPropertyChanged(nameof(CurrentPage));
        value?.Page.OnNavigatedTo();
    }
}
