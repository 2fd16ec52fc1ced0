/*
 * Turns one claim record from an invoice line into the strings a table row shows. It keeps the
 * record as Source and sets numeric sort values beside the date and amount text.
 */
#nullable enable

using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;

namespace EvtaRel.UI.Payments;

/// <summary>A claim weighed into a line on a submitted invoice, with whether it was its last live weighing.</summary>
public sealed class InvoiceClaimRow
{
  public InvoiceClaimRow(InvoiceLineClaimDto source)
  {
    Source      = source;
    Reference   = FundingText.Or(source.Reference);
    Purpose     = source.Purpose ?? String.Empty;
    Payee       = FundingText.Or(source.PayeeName);
    // A claim that starts and ends on the same calendar day shows as a single day, whatever its
    // times. Otherwise it shows as a range.
    ServiceDate = source.ClaimStart.Date == source.ClaimEnd.Date ? FundingText.Day(source.ClaimStart) : FundingText.Range(source.ClaimStart, source.ClaimEnd);
    // Numeric key for the date column, so rows sort by date value rather than by the displayed
    // text.
    ServiceDateSort = FundingText.Ordinal(source.ClaimStart);
    Amount      = FundingText.Cents(source.Amount);
  }

  public InvoiceLineClaimDto Source { get; }
  public Int32 Id => Source.ClaimId;

  public String Reference   { get; }
  public String Purpose     { get; }
  public String Payee       { get; }
  public String ServiceDate { get; }
  public Int32  ServiceDateSort { get; }
  public String Amount      { get; }
  public Decimal AmountSort => Source.Amount;
}
