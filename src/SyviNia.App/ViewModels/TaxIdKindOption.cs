using SyviNia.Core.Models;

namespace SyviNia.App.ViewModels;

/// <summary>A selectable tax-ID kind for the company profile.</summary>
public sealed record TaxIdKindOption(TaxIdKind Kind, string Name)
{
    public static IReadOnlyList<TaxIdKindOption> All { get; } =
    [
        new(TaxIdKind.Ein, "EIN"),
        new(TaxIdKind.Ssn, "SSN"),
    ];

    /// <summary>The option for a stored kind; an unknown one falls back to the first.</summary>
    public static TaxIdKindOption For(TaxIdKind kind) => All.FirstOrDefault(option => option.Kind == kind) ?? All[0];

    public override string ToString() => Name;
}
