namespace SyviNia.Core.Models;

/// <summary>
/// Where money lands on an IRS Schedule C (Form 1040) — the form a sole proprietor reports a year
/// on. None for a personal category that never reaches the return.
/// </summary>
public enum ScheduleCLine
{
    /// <summary>
    /// The default for a new category; it must stay first so an unset value means "no line".
    /// </summary>
    None,
    Advertising,
    /// <summary>Car and truck expenses — mileage and actual costs for business driving.</summary>
    CarAndTruck,
    CommissionsAndFees,
    Contract,
    /// <summary>Supplies — the line a freelancer's subscriptions and software usually belong on.</summary>
    Supplies,
    /// <summary>
    /// Both this and TravelAndMeals can carry meals; the worksheet totals each one separately and
    /// halves neither.
    /// </summary>
    MealsExpensedAt50Percent,
    /// <summary>Travel and meals under one roof — enter only your 50% deductible meal portion here.</summary>
    TravelAndMeals,
    LegalAndProfessionalServices,
    OfficeExpense,
    RentVehiclesMachinery,
    RentOtherBusinessProperty,
    /// <summary>Repairs and maintenance on business property or equipment.</summary>
    Repairs,
    Taxes,
    Insurance,
    /// <summary>
    /// The worksheet also puts None-mapped expenses here.
    /// </summary>
    OtherExpenses,
}

/// <summary>A bookkeeping category. System categories are seeded and cannot be deleted; custom ones can.</summary>
public sealed class Category
{
    public int Id { get; set; }

    public required string Name { get; set; }

    public EntryType Type { get; set; }

    public bool IsSystemDefault { get; set; }

    /// <summary>Where this category's transactions are reported on Schedule C (Form 1040).</summary>
    public ScheduleCLine ScheduleCLine { get; set; } = ScheduleCLine.None;

    public ICollection<Transaction> Transactions { get; } = [];
}
