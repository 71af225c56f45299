namespace SyviNia.Core.Reporting;

/// <summary>One event on the dashboard's recent-activity feed.</summary>
/// <param name="Date">When it happened.</param>
/// <param name="Title">The client or description it concerns.</param>
/// <param name="Detail">What happened, in plain words ("Invoice #12 paid").</param>
/// <param name="Amount">The amount involved; negative means money went out.</param>
/// <param name="IsPositive">Whether to show the amount as money in or out.</param>
public sealed record ActivityEntry(
    DateOnly Date,
    string Title,
    string Detail,
    decimal Amount,
    bool IsPositive);
