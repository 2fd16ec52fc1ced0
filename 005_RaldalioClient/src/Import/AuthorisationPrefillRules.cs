using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Raldalio.Client.Import;

/// <summary>
/// Maps the extracted service authorisation onto the <b>service documents form</b>, and says what is left.
/// </summary>
public static class AuthorisationPrefillRules
{
    public const string PeriodFrom = "Period from";
    public const string PeriodTo = "Period to";
    public const string Received = "Received";
    public const string WeeklyHours = "Weekly hours";
    public const string AllocationUnits = "Allocation units";

    /// <summary>The outcome for a form that was filled in by hand and carried no file off it — the typing path.</summary>
    public static PrefillOutcome None() => NoFile;

    /// <summary>
    /// Shared by every None() call, so all its lists are empty and Carried is 0.
    /// </summary>
    private static readonly PrefillOutcome NoFile = new(
        PrefillState.None,
        Filled: Array.Empty<string>(),
        Missing: Array.Empty<string>(),
        Dropped: Array.Empty<string>());

    /// <summary>
    /// What carrying one extracted service line onto the form fills: the period, the received date,
    /// and the awarded figure where the line measures it (weekly hours on an hours line, allocation
    /// units on a funded one). No line at all reads as an unreadable file.
    /// </summary>
    public static PrefillOutcome Read(ServiceAuthorisationLine? page, bool funded, DateTime? issued)
    {
        if (page is null) return NoFile with { State = PrefillState.Unreadable };
        var into = new Collected { dropped = new(), filled = new(), missing = new() };
        Reserve(PeriodFrom, true, page.StartDate.HasValue, ref into);
        Reserve(PeriodTo, true, page.ReviewDate.HasValue, ref into);
        Reserve(Received, true, issued.HasValue, ref into);
        var measure = MeasureOf(page.Frequency);
        Reserve(WeeklyHours, !funded, page.Units.HasValue && measure != Measure.Annual, ref into);
        Reserve(AllocationUnits, funded, page.Units.HasValue && measure != Measure.Weekly, ref into);
        var state = into.filled.Count == 0 ? PrefillState.Unreadable
            : into.missing.Count == 0 ? PrefillState.Read : PrefillState.Partial;
        return new PrefillOutcome(state, into.filled, into.missing, into.dropped);
    }

    /// <summary>The funder's measure for the awarded time unit, read off its frequency.</summary>
    private static Measure MeasureOf(string frequency)
    {
        // OrdinalIgnoreCase, never the current culture.
        var f = frequency?.Trim() ?? string.Empty;
        // Weekly is tested first, so a frequency naming both a week and a year counts as Weekly. A
        // null or blank frequency falls through to Unknown.
        if (f.Contains("week", StringComparison.OrdinalIgnoreCase)) return Measure.Weekly;
        if (f.Contains("alloc", StringComparison.OrdinalIgnoreCase)
            || f.Contains("annual", StringComparison.OrdinalIgnoreCase)
            || f.Contains("year", StringComparison.OrdinalIgnoreCase)) return Measure.Annual;
        return Measure.Unknown;
    }

    /// <summary>
    /// A field the service type does not use is only reported when the file had a value, and then
    /// as dropped. A field that is neither used nor present is left out of all three lists.
    /// </summary>
    private static void Reserve(string field, bool applicable, bool value, ref Collected into)
    {
        if (!applicable)
        {
            if (value) into.dropped.Add(field);
            return;
        }
        (value ? into.filled : into.missing).Add(field);
    }

    /// <summary>The outcome's three lists, filled in as each destination is considered. A struct so a branch passes one thing.</summary>
    [StructLayout(LayoutKind.Auto)]
    private struct Collected
    {
        /// <summary>
        /// The default struct holds null lists, so the caller has to allocate all three before any
        /// Reserve call.
        /// </summary>
        public List<string> dropped;
        public List<string> filled;
        public List<string> missing;
    }

    private enum Measure
    {
        Unknown,
        Weekly,
        Annual,
    }
}
