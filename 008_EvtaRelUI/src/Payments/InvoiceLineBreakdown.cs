/*
 * Lays out, as ordered label and value pairs, how a weekly invoice line's hours and amount were
 * reached. An optional note is added when the steps do not explain the line. All work is done in
 * the constructor, and Steps and Note are fixed afterwards.
 */
#nullable enable

using Raldalio.Application.DTOs.Funding;
using Raldalio.Core;
using Raldalio.Client.Funding;

namespace EvtaRel.UI.Payments;

/// <summary>How a weekly line on an invoice was worked out from its shifts, in the order the arithmetic runs.</summary>
public sealed class InvoiceLineBreakdown
{
  public InvoiceLineBreakdown(InvoiceLineShiftsDto source)
  {
    var s = new List<(String Label, String Value)>();
    // The authorisation range needs both ends. Weekly hours are appended only when known.
    s.Add(("Service authorisation", source.AuthorisationStart is { } from && source.AuthorisationEnd is { } to
      ? FundingText.Range(from, to) + (source.WeeklyHours is { } ha ? " · " + HoursText(ha) + " a week"
                                                                    : String.Empty)
      : "None on this line"));
    s.Add(("Shifts", HoursText(source.ShiftHours) + " over " + FundingText.Plural(source.Shifts.Count, "shift", "shifts")));
    s.Add(("Rounded up to the quarter hour", HoursText(source.RoundedUp)));

    // This step appears only with both values, e.g. "10.00 hrs a week × 2.5 weeks = 25.00 hrs".
    // With "0.##", 2 weeks shows as "2".
    if (source.Allowed is { } allowed && source.WeeklyHours is { } weekHours)
      s.Add(("Allowed for these dates", $"{HoursText(weekHours)} a week × {source.Weeks.ToString("0.##", NzCulture.Nz)} weeks = {HoursText(allowed)}"));

    // With no rate, hours and amount appear side by side instead of as a product.
    s.Add(("Invoiced", source.Rate is { } rate
      ? $"{HoursText(source.Billed)} × {FundingText.Cents(rate)} = {FundingText.Cents(source.Amount)}"
      : HoursText(source.Billed) + " · " + FundingText.Cents(source.Amount)));

    // Zero or negative banked hours add no step.
    if (source.Banked > 0) s.Add(("Banked for a top-up", HoursText(source.Banked)));

    Steps = s;

    // Null only when the line came from links and reconciles. Any reason gets exactly one closing
    // full stop.
    Note = source.FromLinks
      ? source.Reconciles ? null
                   : "These steps do not give the invoiced hours on their own: the line is one part of a longer stretch split at a rate change or a contract boundary, whose allowance was worked out over the whole stretch, or it carries hours moved in from another week."
                     + (source.Why is { Length: > 0 } why ? " " + why.TrimEnd('.') + "." : String.Empty)
      : "This invoice came across from the old system without the shifts it counted. These are the locked shifts on the service in the line's dates, to check against.";
  }

  public IReadOnlyList<(String Label, String Value)> Steps { get; }
  public String? Note { get; }


  /// <summary>
  /// Always two places, e.g. 7.5 becomes "7.50 hrs".
  /// </summary>
  internal static String HoursText(Decimal hours) => hours.ToString("0.00", NzCulture.Nz) + " hrs";
}
