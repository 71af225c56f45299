/*
 * Pairs a menu label and an icon resource key with the page it opens. All three values are fixed
 * when the item is created.
 */
namespace SyviNia.App.ViewModels;

public sealed class NavigationItemViewModel
{
    public NavigationItemViewModel(string label, string iconKey, PageViewModelBase page)
    {
        Label = label;
        IconKey = iconKey;
        Page = page;
    }

    public string Label { get; }

    public string IconKey { get; }

    public PageViewModelBase Page { get; }
}
