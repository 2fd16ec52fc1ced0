namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// An invoice line already matched to a funder response row.
/// </summary>
public sealed record FunderMatchLine(int InvoiceLineId, int ExportNumber, string Nhi, DateTime Start, DateTime End, decimal Amount);
