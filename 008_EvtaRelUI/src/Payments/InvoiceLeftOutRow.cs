#nullable enable

using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Payments;

/// <summary>One line that was looked at and left off the invoice, or the symbolic row that folds a run of similar ones.</summary>
public sealed class InvoiceLeftOutRow
{
  /// <summary>The id of a fold's group row; each kind of fold takes its own offset from it.</summary>
  public const Int32 ZeroGroupId = Int32.MinValue;

  public Raldalio.Core.Funding.InvoiceRules.ZeroFold FoldKind { get; }
  public Boolean IsZeroGroup { get; }

  /// <summary>Folds the left-out lines by why: the rest one by one, then up to three rows telling of the zero-valued ones.</summary>
  /// <remarks>
  /// A group with a single line goes into the register itself, one row telling one line.
  /// </remarks>
  public static List<InvoiceLeftOutRow> Fold(IEnumerable<InvoiceLineDto> leftOut, IReadOnlySet<Raldalio.Core.Funding.InvoiceRules.ZeroFold> open)
  {
    var rows = new List<InvoiceLeftOutRow>();
    // Lines are gathered per fold kind so each kind gives at most one group row, whatever order
    // the lines come in.
    var folds = new Dictionary<Raldalio.Core.Funding.InvoiceRules.ZeroFold, List<InvoiceLineDto>>();

    foreach (var l in leftOut)
    {
      // Only a zero line is a fold; any other line is listed by itself.
      var fold = IsZeroFinding(l) ? InvoiceRules.ZeroFoldOf(l.Why) : Raldalio.Core.Funding.InvoiceRules.ZeroFold.None;
      if (fold == Raldalio.Core.Funding.InvoiceRules.ZeroFold.None)
      {
        rows.Add(new(l));                            // A line not excluded for nothing at all.
      }
      else if (folds.TryGetValue(fold, out var one)) one.Add(l);
      else folds[fold] = [l];
    }

    // The folds follow the single lines, in a fixed order, whatever order they were found in.
    foreach (var fold in new[] { Raldalio.Core.Funding.InvoiceRules.ZeroFold.NoShifts, Raldalio.Core.Funding.InvoiceRules.ZeroFold.UnlockedShifts, Raldalio.Core.Funding.InvoiceRules.ZeroFold.UnpaidShifts })
    {
      if (!folds.TryGetValue(fold, out var lines)) continue;

      // A fold of one would only add a header over a single row, so the line is listed as it is.
      if (lines.Count == 1) { rows.Add(new(lines[0])); continue; }

      // Open folds list their lines straight after the group row, so the table shows them under
      // it; a closed fold shows only the group row.
      var o = open.Contains(fold);
      rows.Add(new(fold, lines, o));
      if (o) rows.AddRange(lines.Select(l => new InvoiceLeftOutRow(l)));
    }

    return rows;
  }

  /// <summary>The group row for a fold, and the lines filed under it.</summary>
  InvoiceLeftOutRow(Raldalio.Core.Funding.InvoiceRules.ZeroFold kind, IReadOnlyList<InvoiceLineDto> zeroes, Boolean open)
  {
    Source = new() { Id = kind switch
    {
      Raldalio.Core.Funding.InvoiceRules.ZeroFold.NoShifts       => ZeroGroupId + 1,  //Each kind of fold keeps an id of its own.
      Raldalio.Core.Funding.InvoiceRules.ZeroFold.UnlockedShifts => ZeroGroupId + 2,
      _                                       => ZeroGroupId,
    }
    , Disposition    = InvoiceLineDisposition.NotEligible
    , DispositionLabel = zeroes[0].DispositionLabel
    };
    IsZeroGroup = true;
    FoldKind    = kind;
    var n   = zeroes.Count.ToString("N0", NzCulture.Nz);
    var amt = FundingText.Cents(0);
    Client    = kind switch
    {
      Raldalio.Core.Funding.InvoiceRules.ZeroFold.NoShifts       => n + " with no shifts, at " + amt,
      Raldalio.Core.Funding.InvoiceRules.ZeroFold.UnlockedShifts => n + " with shifts not invoiced, at " + amt,
      _                                       => n + " at " + amt,
    };
    ClientSub = open ? "Choose to fold them away" : "Choose to list them";
    Kind      = zeroes[0].DispositionLabel;
    Why       = kind switch
    {
      Raldalio.Core.Funding.InvoiceRules.ZeroFold.NoShifts       => "No shifts in these dates, and nothing to invoice",
      Raldalio.Core.Funding.InvoiceRules.ZeroFold.UnlockedShifts => "Shifts in these dates are not locked yet, already processed, or not paid in payroll yet. Open each to see which.",
      _                                       => "Not eligible, and nothing to invoice",
    };
    WhySub    = string.Empty;
    Amount    = amt;
    AmountSub = string.Empty;
    CreditNote = string.Empty;

    // Service types are deduplicated and sorted so the group shows the same text however its lines
    // were ordered; blank labels are dropped.
    ServiceType  = string.Join(", ", zeroes.Select(l => l.SubjectLabel).Where(s => s is { Length: > 0 }).Distinct().Order());
    var ranges   = zeroes.Select(l => (l.LineStart.Date, l.LineEnd.Date)).Distinct().ToList();
    ServiceDates = ranges.Count == 1 ? FundingText.Range(ranges[0].Item1, ranges[0].Item2) : string.Empty;  //Only one range: a long span run together hides the shape.
    // Zero sorts the group with many ranges ahead of any dated row.
    ServiceDatesSort = ranges.Count == 1 ? FundingText.Ordinal(ranges[0].Item1) : 0;
  }

  /// <summary>Whether a line is not eligible with a zero total.</summary>
  static Boolean IsZeroFinding(InvoiceLineDto l) => l.Disposition == InvoiceLineDisposition.NotEligible && l.Amount == 0;

  /// <summary>
  /// One real left-out line, shown with its client, dates, reason and any credit it drew on.
  /// </summary>
  public InvoiceLeftOutRow(InvoiceLineDto source)
  {
    Source         = source;
    Client         = FundingText.Or(source.ClientName);
    ClientSub      = source.Nhi ?? String.Empty;
    ServiceType    = source.SubjectLabel ?? String.Empty;
    ServiceDates     = FundingText.Range(source.LineStart, source.LineEnd);
    ServiceDatesSort = FundingText.Ordinal(source.LineStart);

    Kind      = source.DispositionLabel;

    Why       = InvoiceRules.DispositionWhy(source.Disposition, source.Why);

    // The person who decided and when wins over the stock reason; with a name but no time, only
    // the name shows.
    WhySub = source.DecidedByName is { Length: > 0 } by
              ? source.DecidedAt is { } at ? by + ", " + FundingText.Stamp(at) : by
              : InvoiceRules.DispositionSub(source.Disposition);

    Amount    = FundingText.Cents(source.Amount);
    AmountSub = InvoiceRules.AmountNoun(source.Disposition, source.Amount);

    CreditId   = source.CreditId;
    // A draw smaller than the amount means the credit paid part and the invoice carries the rest,
    // so the note says so.
    CreditNote = source.TakenFromCredit is { } drawn
      ? drawn < source.Amount ? FundingText.Cents(drawn) + " paid from the credit · the rest is on this invoice" : FundingText.Cents(drawn) + " paid from the credit"
      : String.Empty;
  }

  public InvoiceLineDto Source { get; }

  public Int32 Id => Source.Id;

  /// <summary>The credit taken from this line's amount, or null when it is not taken from a credit.</summary>
  public Int32? CreditId { get; }


  // Rows of unlike kinds share one column, and strings order by character, so a count or an amount shown as text would have nines sort above twenties: the
  // oldest claims at the head of the table, and the amounts the wrong way about. Each column keeps its own value beside the word.
  public String Client       { get; }
  public String ClientSub    { get; }
  public String ServiceType  { get; }
  public String ServiceDates { get; }
  public Int32  ServiceDatesSort { get; }
  /// <summary>
  /// Sorts on the number, not the shown text, so 9.00 sorts below 20.00.
  /// </summary>
  public Decimal AmountSort => Source.Amount;

  public String Kind         { get; }
  public String Why          { get; }
  public String WhySub       { get; }
  public String Amount       { get; }
  public String AmountSub    { get; }
  public String CreditNote   { get; }

  /// <summary>What this line costs the invoice (<see cref="InvoiceRules.OffInvoice"/>).</summary>
  public Decimal OffInvoice => InvoiceRules.OffInvoice(Source.Disposition, Source.Amount, Source.TakenFromCredit);
}
