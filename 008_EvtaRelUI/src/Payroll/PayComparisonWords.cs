/*
 * Turns pay comparison DTOs into display words: fortnight ranges, hours, signed hours,
 * percentages, distances, money, the reasons for a change, the band a row falls in, and the total
 * and kind of each line. Every member is static and shares only the culture field. Summary puts
 * together Fortnight, Hours and CashOuts for both fortnights.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Core;
using Raldalio.Core.Payroll;
using Raldalio.Client.Funding;

namespace EvtaRel.UI.Payroll;

/// <summary>The comparison's reasons are named once, so the summary record and its rows
/// say the same thing.</summary>
public static class PayComparisonWords
{
    /// <summary>
    /// Reasons shows this when a row has no reasons at all.
    /// </summary>
    public const string Unexplained = "Nothing explains it";
    public const string NoPayRates = "Not worked out: Raldalio does not estimate pay, PaySauce works it out";
    private static readonly CultureInfo Nz = NzCulture.Nz;

    public static string Fortnight(PayFortnightDto f) =>
        f.Start.ToString("d MMM", Nz) + "–" + f.End.ToString("d MMM", Nz);

    /// <summary>An hour figure with its unit.</summary>
    public static string Hours(double hours) => hours.ToString("#,0.##", Nz) + " h";

    /// <summary>
    /// Zero has no sign. Other values take a plus or a minus character in front of Hours applied to
    /// the absolute value, so -2.5 gives "−2.5 h".
    /// </summary>
    public static string SignedHours(double hours) =>
        hours == 0 ? "0 h" : (hours > 0 ? "+" : "−") + Hours(Math.Abs(hours));

    /// <summary>
    /// A null percent shows a dash. Values have one decimal, and zero has no sign, so -12.34 gives
    /// "−12.3%" and 0 gives "0.0%".
    /// </summary>
    public static string Percent(double? percent) => percent is { } p
        ? (p > 0 ? "+" : p < 0 ? "−" : "") + Math.Abs(p).ToString("0.0", Nz) + "%"
        : "—";

    public static string Km(double km) => km.ToString("#,0.#", Nz) + " km";
    public static string Money(decimal amount) => FundingText.Cents(amount);
    public static string Lines(int n) => n == 1 ? "1 line" : n.ToString("N0", Nz) + " lines";
    public static string CashOuts(int n) => n == 1 ? "1 cash-out" : n.ToString("N0", Nz) + " cash-outs";

    /// <summary>
    /// Any reason not listed falls back to its enum name.
    /// </summary>
    public static string Reason(PayChangeReason reason) => reason switch
    {
        PayChangeReason.Starter => "Starter's first pay",
        PayChangeReason.StartedLastFortnight => "Started last fortnight",
        PayChangeReason.Leaver => "Leaver's last pay",
        PayChangeReason.LeftLastFortnight => "Left last fortnight",
        PayChangeReason.HolidaysWorked => "Holidays worked",
        PayChangeReason.CashOut => "Cash-out",
        PayChangeReason.Leave => "Leave",
        PayChangeReason.UnpaidLeave => "Unpaid leave",
        var other => other.ToString(),
    };

    public static string Reasons(IReadOnlyList<PayChangeReason> reasons) =>
        reasons.Count == 0 ? Unexplained : string.Join(" · ", reasons.Select(Reason));

    /// <summary>
    /// A positive flag is "bad", a negative flag is "info", and zero has no tone.
    /// </summary>
    public static string? FlagTone(int flag) => flag switch { > 0 => "bad", < 0 => "info", _ => null };

    /// <summary>
    /// The flag is checked first. With no flag and a null percent, this fortnight's hours choose
    /// the words, so Flag 0 with 8 hours this fortnight gives "No hours last fortnight".
    /// </summary>
    public static string Band(PayComparisonRowDto row) =>
        row.Flag > 0 ? "Up 20% or more" :
        row.Flag < 0 ? "Down 20% or more" :
        row.HoursPercent is null ? (row.This.Hours > 0 ? "No hours last fortnight" : "No hours in either") :
        "Within 20%";

    /// <summary>
    /// Money totals are rounded to two places before the conversion to decimal. Cell totals of
    /// exactly 1 are singular, and any other value is rounded to whole units.
    /// </summary>
    public static string LineTotal(PayComparisonLineDto line) => line.Kind switch
    {
        "Shift" or "Travel" => Hours(line.Total),
        "Cell" => line.Total == 1 ? "1 unit" : line.Total.ToString("0", Nz) + " units",
        "Mileage" => Km(line.Total),
        "Reimbursement" or "Arrears" => Money((decimal)Math.Round(line.Total, 2)),
        _ => line.Total.ToString("0.##", Nz),
    };

    /// <summary>
    /// The holiday-worked test comes before the leave test, so a shift with both reads "Holiday
    /// worked". Unknown kinds are shown as they are.
    /// </summary>
    public static string LineKind(PayComparisonLineDto line) => line.Kind switch
    {
        "Shift" when line.HolidayWorked => "Holiday worked",
        "Shift" when line.Leave => "Leave",
        "Shift" => "Work",
        "Travel" => "Travel",
        "Cell" or "Mileage" => "Allowance",
        "Reimbursement" => "Reimbursement",
        "Arrears" => "Pay arrears",
        _ => line.Kind,
    };

    public static string Day(DateTime date) => date.ToString("ddd d MMM", Nz);

    /// <summary>
    /// Both Start and End are needed, or the result is null. "next day" is added when End falls on
    /// a later date than Start, as a 10pm to 6am shift does.
    /// </summary>
    public static string? Times(PayComparisonLineDto line) =>
        line.Start is { } s && line.End is { } e
            ? Clock(s) + "–" + Clock(e) + (e.Date > s.Date ? " next day" : "")
            : null;

    /// <summary>
    /// The whole clock text is lowercased, including the day-period designator.
    /// </summary>
    private static string Clock(DateTime t) => t.ToString("h:mmtt", Nz).ToLowerInvariant();

    /// <summary>The two totals stated at the top.</summary>
    public static string Summary(PayComparisonDto d) =>
        $"This fortnight ({Fortnight(d.This)}): {Hours(d.ThisSide.Total.Hours)} · {CashOuts(d.ThisSide.Total.CashOuts)} | " +
        $"Last fortnight ({Fortnight(d.Last)}): {Hours(d.LastSide.Total.Hours)} · {CashOuts(d.LastSide.Total.CashOuts)}";
}
