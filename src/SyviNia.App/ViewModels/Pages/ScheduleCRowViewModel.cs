using SyviNia.Core.Reporting;

namespace SyviNia.App.ViewModels.Pages;

/// <summary>One Schedule C line, already formatted for display.</summary>
/// <param name="Number">The printed Part II line number, e.g. "8" or "18".</param>
/// <param name="Label">The UI label, e.g. "Advertising" or "Other expenses".</param>
/// <param name="Amount">The amount formatted by
/// <see cref="SyviNia.App.Services.CurrencyFormatter"/>.</param>
public sealed record ScheduleCRowViewModel(string Number, string Label, string Amount);
