using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using SyviNia.App.ViewModels;

namespace CompiledAvaloniaXaml;

/// <summary>The PaymentEntryViewModel members the code-built payment form binds, as compiled-binding property infos.</summary>
internal static class XamlIlHelpers
{
    /// <summary>
    /// A command of the view model behind the nearest ItemsControl, for a button in one of its
    /// rows. Compiled, so a row leaving the list does not log a binding error as a reflection
    /// binding does.
    /// </summary>
    public static CompiledBindingExtension ListCommand<TViewModel>(string name, Func<TViewModel, object> get) =>
        new(new CompiledBindingPathBuilder()
            .Ancestor(typeof(ItemsControl), 0)
            .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
            .Property(new ClrPropertyInfo(name, target => get((TViewModel)target), null, typeof(object)), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
            .Build());

    private static IPropertyInfo ReadOnly<T>(string name, Func<PaymentEntryViewModel, T> get) =>
        new ClrPropertyInfo(name, target => get((PaymentEntryViewModel)target), null, typeof(T));

    public static IPropertyInfo PaymentClientNameInfo() => ReadOnly(nameof(PaymentEntryViewModel.ClientName), vm => vm.ClientName);

    public static IPropertyInfo PaymentTotalDisplayInfo() => ReadOnly(nameof(PaymentEntryViewModel.TotalDisplay), vm => vm.TotalDisplay);

    public static IPropertyInfo PaymentOutstandingDisplayInfo() => ReadOnly(nameof(PaymentEntryViewModel.OutstandingDisplay), vm => vm.OutstandingDisplay);

    public static IPropertyInfo PaymentAmountWarningInfo() => ReadOnly(nameof(PaymentEntryViewModel.AmountWarning), vm => vm.AmountWarning);

    public static IPropertyInfo PaymentCanSaveInfo() => ReadOnly(nameof(PaymentEntryViewModel.CanSave), vm => vm.CanSave);

    public static IPropertyInfo PaymentSaveCommandInfo() => ReadOnly(nameof(PaymentEntryViewModel.SaveCommand), vm => vm.SaveCommand);

    public static IPropertyInfo PaymentCancelCommandInfo() => ReadOnly(nameof(PaymentEntryViewModel.CancelCommand), vm => vm.CancelCommand);

    public static IPropertyInfo PaymentAmountTextInfo() => new ClrPropertyInfo(nameof(PaymentEntryViewModel.AmountText),
        target => ((PaymentEntryViewModel)target).AmountText,
        (target, value) => ((PaymentEntryViewModel)target).AmountText = (string?)value ?? string.Empty,
        typeof(string));

    public static IPropertyInfo PaymentSelectedDateInfo() => new ClrPropertyInfo(nameof(PaymentEntryViewModel.SelectedDate),
        target => ((PaymentEntryViewModel)target).SelectedDate,
        (target, value) => ((PaymentEntryViewModel)target).SelectedDate = (DateTime?)value,
        typeof(DateTime?));
}
