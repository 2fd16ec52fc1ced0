#nullable enable

using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core;

namespace EvtaRel.UI.Payments;

/// <summary>A locked shift that a weekly line bills for, and why it is on this invoice.</summary>
public sealed class InvoiceShiftRow
{
  public InvoiceShiftRow(InvoiceLineShiftDto source)
  {
    Source    = source;
    // A shift with no start is treated as one removed after the line was worked out, so it gets a
    // label and sorts first with zero.
    Day       = source.Start is { } day ? FundingText.Day(day) : "Deleted since";
    DaySort   = source.Start is { } sd ? FundingText.Ordinal(sd) : 0;
    // Time shows only when both ends are known.
    Time      = source.Start is { } start && source.End is { } end ? Clock(start) + " – " + Clock(end) : String.Empty;
    Worker    = FundingText.Or(source.Worker);
    Hours     = source.Hours.ToString("0.00", NzCulture.Nz);   // Two places: a quarter hour is the unit a shift is cut to.
  }


  /// <summary>
  /// The hour comes without a leading zero and the am or pm is added by hand, so 13:05 reads
  /// 1:05pm.
  /// </summary>
  static String Clock(DateTime at) => at.ToString("h:mm", NzCulture.Nz) + (at.Hour < 12 ? "am" : "pm");

  public InvoiceLineShiftDto Source { get; }
  public Int32 Id => Source.Id;

  public String Day      { get; }
  public Int32  DaySort  { get; }
  public String Time   { get; }
  public String Worker { get; }
  public String Hours    { get; }
  public Decimal HoursSort => Source.Hours;
}
