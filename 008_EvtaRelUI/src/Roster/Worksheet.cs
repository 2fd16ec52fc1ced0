using Raldalio.Application.DTOs.Services;

namespace EvtaRel.UI.Roster;

/// <summary>The checks of a roster's timesheet summary.</summary>
public static class Worksheet
{
    /// <summary>The first line whose parts do not add up to its total; null when every line balances.</summary>
    public static TimesheetLineSubtotalDto? OutOfBalance(IEnumerable<TimesheetLineSubtotalDto> subtotals) =>
        subtotals.FirstOrDefault(s => s.Ordinary + s.Extra != s.Total);
}
