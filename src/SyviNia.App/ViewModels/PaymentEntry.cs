namespace SyviNia.App.ViewModels;

/// <summary>A payment the payment form confirmed, for the invoice it names.</summary>
public sealed record PaymentEntry(int InvoiceId, decimal Amount, DateOnly Date);
