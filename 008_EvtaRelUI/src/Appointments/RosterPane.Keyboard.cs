using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Appointments.Timeline;

namespace EvtaRel.UI.Appointments;

public partial class RosterPane
{
    private enum Pop
    {
        None,
        Subject,
        Key,
        Cars,
        Date,
        Custom,
    }

    /// <summary>
    /// Steps the shown dates by <paramref name="dir"/>. The Variance view moves a day. A custom
    /// timesheet span moves by its own length, and other timesheets move a pay period. Everything
    /// else moves a screenful. A step the roster cannot show is taken back.
    /// </summary>
    private async Task StepAsync(int dir)
    {
        // The anchor and custom span are saved first so that a step the roster cannot show can be
        // undone in full.
        var anchor = _anchor;
        var customFrom = _customFrom;
        var customTo = _customTo;
        switch (View)
        {
            case "variance":
                _anchor = _anchor.AddDays(dir);
                break;
            case "timesheet" when _unit == TimesheetUnit.Custom:
                var (first, last) = TsSpan;
                // The span counts both ends, so the 1st to the 14th is 14 days and one step moves
                // both ends by 14.
                var days = (last - first).Days + 1;
                _customFrom = first.AddDays(days * dir);
                _customTo = last.AddDays(days * dir);
                _anchor = _customFrom.Value;
                break;
            case "timesheet":
                _anchor = TimesheetSpans.Step(_unit, _anchor, _summary?.PayRun, dir);
                break;
            default:
                _anchor = RosterWidth.Step(Range, _anchor, WidthPx, dir);
                break;
        }

        // Without a custom span only the anchor is checked. With one, both ends must also fit the
        // shell window.
        if (RosterDates.Supported(_anchor)
            && (_customFrom is not { } spanFrom || _customTo is not { } spanTo || ShellWindow.Takes(spanFrom, spanTo)))
        {
            await AnchorMovedAsync();
            return;
        }

        // The step is undone, and AnchorMovedAsync is not called, so nothing is reloaded.
        _anchor = anchor;
        _customFrom = customFrom;
        _customTo = customTo;
    }
}
