namespace Raldalio.Client.Appointments;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Enums;
using Raldalio.Core.Plan;
using Raldalio.Core.Roster;

// What a worker's routine checks look like on the page that shows their shifts, pure so the
// word, the order and the way a check that was not done is reached all stand up without a page.
public static partial class ShiftRoutines
{
    // The codes the worker's own record raises, as opposed to the audit routines, which are
    // never raised against the worker and never count.
    public static bool IsRoutine( Raldalio.Core.Roster.ShiftException code )
        => code is Raldalio.Core.Roster.ShiftException.RoutineNotDone
            or Raldalio.Core.Roster.ShiftException.MustRoutineNotDone;

    // How many of the checks were missed.
    public static int MissedCount( IReadOnlyCollection<ApptShiftRoutineDto> checks )
        => checks.Count( c => c.Miss.HasValue );

    // Whether any Must-do check was missed.
    public static bool MustMissed( IReadOnlyCollection<ApptShiftRoutineDto> checks )
        => checks.Any( c => c.Miss.HasValue && c.Priority == MyPlanRoutinePriority.MustDo );

    // One short line for the head of the block.
    public static string? Line( IReadOnlyCollection<ApptShiftRoutineDto> checks )
    {
        // With no checks there is no line, and ExceptionTexts then passes every routine exception
        // through as its own text.
        if ( checks.Count == 0 )
        {
            return null;
        }

        // "routine" is chosen by the total, not the missed count, so "1 of 2 routines missed"
        // keeps the plural.
        var all     = checks.Count;
        var of      = all == 1 ? "routine" : "routines";
        var missed  = MissedCount( checks );
        if ( missed == 0 )
        {
            return $"{all} {of} completed";
        }

        // Counted the same way as MustMissed, so the tone and this tail always agree: "3 of 5
        // routines missed · 1 Must do".
        var mustMissed = checks.Count( c => c.Miss.HasValue && c.Priority == MyPlanRoutinePriority.MustDo );
        return $"{missed} of {all} {of} missed" + ( mustMissed > 0 ? $" · {mustMissed} Must do" : "" );
    }

    // The tone and the glyph the page gives the block.
    public static string Tone( IReadOnlyCollection<ApptShiftRoutineDto> checks )
        => MustMissed( checks ) ? "error" : MissedCount( checks ) > 0 ? "warn" : "ok";

    public static string Glyph( IReadOnlyCollection<ApptShiftRoutineDto> checks )
        => MissedCount( checks ) > 0 ? "▲" : "✓";

    // Why the ones that were missed were missed, worded by the checks themselves, the most
    // common reason first and, among equals, the one met first.
    public static string? Reasons( IReadOnlyCollection<ApptShiftRoutineDto> checks )
    {
        // The index is taken after the filter, so it counts among missed checks only; ties in
        // count keep the reason whose first missed check came earliest.
        var reasons = checks.Where( c => c.Miss.HasValue )
            .Select( ( c, i ) => ( Reason: ReasonOf( c ), Index: i ) )
            .GroupBy( x => x.Reason )
            .OrderByDescending( g => g.Count() )
            .ThenBy( g => g.Min( x => x.Index ) )
            .Select( g => $"{g.Count()} {g.Key}" )
            .ToList();
        return reasons.Count == 0 ? null : string.Join( " · ", reasons );
    }

    private static string ReasonOf( ApptShiftRoutineDto c )
    {
        if ( c.Miss == RoutineMissKind.Unanswered )
        {
            return "Not answered";
        }

        // An unanswered check always reads "Not answered" even if it carries a reason; a missed
        // check with no reason falls back to "Not done".
        return c.Reason is { } reason ? RoutineCheckOut.ReasonWords( reason ) : "Not done";
    }

    // The rows the block's line reads through, one apiece, missed ones first.
    public static IReadOnlyList<ShiftRoutineRow> Rows( IReadOnlyCollection<ApptShiftRoutineDto> checks )
    {
        // The client is worth naming on each row only when the checks span more than one client; a
        // single client, or none, leaves it off.
        var several = checks.Select( c => c.ClientId ).Distinct().Count() > 1;
        // Missed ones sort first because false orders before true, then by priority, window start,
        // and name ignoring case, so equal rows still come out in a fixed order.
        return
        checks.OrderBy( c => !c.Miss.HasValue )
            .ThenBy( c => c.Priority )
            .ThenBy( c => c.WindowStart )
            .ThenBy( c => c.Routine, StringComparer.OrdinalIgnoreCase )
            .Select( c => Row( c, several ) )
            .ToList();
    }

    // One check as a row: done, not done or not answered, with its mark and words; the client is
    // named beside the routine when the checks span several.
    private static ShiftRoutineRow Row( ApptShiftRoutineDto c, bool several )
    {
        var state = c.Miss is null ? "done" : c.Miss == RoutineMissKind.Unanswered ? "unanswered" : "notdone";
        return new ShiftRoutineRow(
            state,
            c.Miss is null ? "✓" : "▲",
            state switch { "done" => c.DoneElsewhere ? "Done elsewhere" : "Done", "unanswered" => "Not answered", _ => "Missed" },
            several ? c.Routine + " · " + c.ClientName : c.Routine,
            PriorityWords( c.Priority ),
            c.Priority == MyPlanRoutinePriority.MustDo,
            Window( c ),
            c.Miss is null ? c.Note ?? "" : ReasonOf( c ),
            c.Miss is not null );
    }

    // The word for a line's own priority, as the plan says it.
    public static string PriorityWords( MyPlanRoutinePriority p ) => MyPlanDisplay.Badge( p );

    // One window the way the quote says it, naming the time only when it was named.
    public static string Window( ApptShiftRoutineDto c )
    {
        var named = RoutineWindows.Label( c.When, c.Until );
        // An anytime window is only named; any other also gets its clock span.
        return c.When == MyPlanPreferredTime.Anytime
            ? named
            : named + " · " + RosterView.Span( c.WindowStart, c.WindowEnd );
    }

    // The checks there were on the shift and were done, the count of them with their names.
    public static ( string Count, string Names ) DoneFold( IReadOnlyList<ShiftRoutineRow> rows )
    {
        // The count and the names come from the same filtered list, so they never disagree.
        var done = rows.Where( r => !r.Missed ).ToList();
        return ( $"{done.Count} done", string.Join( ", ", done.Select( r => r.Name ) ) );
    }

    // The texts of the shift's exceptions, the routine ones folded into the routine line once.
    public static IReadOnlyList<string> ExceptionTexts( ApptShiftDetailDto d )
    {
        var line   = Line( d.RoutineChecks );
        var texts  = new List<string>();
        var banner = false;
        foreach ( var e in d.Exceptions )
        {
            // Non-routine exceptions keep their place and text; routine ones are replaced by the
            // routine line, added once where the first of them fell.
            if ( line is null || !IsRoutine( e.Code ) )
            {
                texts.Add( e.Text );
                continue;
            }

            if ( !banner )
            {
                texts.Add( line );
                banner = true;
            }
        }

        return texts;
    }

    // The one a tile that cannot show them all shows for the shift: the first text, with a
    // count of the rest.
    public static string? FirstAndMore( ApptShiftDetailDto d )
    {
        // Three texts give "first +2"; a single text stands alone.
        var texts = ExceptionTexts( d );
        return texts.Count == 0
            ? null
            : texts[0] + (texts.Count > 1 ? $" +{texts.Count - 1}" : "");
    }

    // What the quote gets for the routines on the shift, as a sentence or two, or nothing where
    // there were none. A check that was not done is said with its reason where there was one.
    public static string? Export( IReadOnlyCollection<ApptShiftRoutineDto> checks )
    {
        var line = Line( checks );
        if ( line is null )
        {
            return null;
        }

        var rows     = Rows( checks );
        var sentence = new List<string> { line + "." };
        // A reason is added only for a row whose state is "notdone", so an unanswered row never
        // repeats one.
        var missed = rows.Where( r => r.Missed )
            .Select( r => $"{r.StateWords}: {r.Name} ({(r.Priority.Length > 0 ? r.Priority + ", " : "")}{r.Window})"
                + (r.Why is { } why && r.State == "notdone" ? ", " + why : "") )
            .ToList();
        if ( missed.Count > 0 )
        {
            sentence.Add( string.Join( "; ", missed ) + "." );
        }

        var doneNames = rows.Where( r => !r.Missed ).Select( r => r.Name ).ToList();
        if ( doneNames.Count > 0 )
        {
            sentence.Add( "Done: " + string.Join( ", ", doneNames ) + "." );
        }

        // Example: "2 of 3 routines missed. Missed: Meds (Must do, Morning · 8:00–9:00), Refused;
        // Not answered: Walk (Afternoon). Done: Lunch."
        return string.Join( " ", sentence );
    }
}
