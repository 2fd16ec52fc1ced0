using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Teams;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>End a cover before its last day, or withdraw it before it starts.</summary>
/// <remarks>
/// <b>One page</b>: how it ends. Either <i>now</i>, or after a chosen last day that is not in the
/// past and comes before the cover's own last day.
/// </remarks>
public sealed class CoverEndWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly DateTime _today;

    public CoverEndWorkflow(IRaldalioApiClient api, LeaveCoverDto cover, DateTime today)
    {
        _api = api;
        Cover = cover;
        _today = today.Date;
        // A cover already running and not on its last day ends on a date, today unless changed.
        EndOnDate = cover.FromDate <= _today && cover.LastDay > _today;
        LastDay = EndOnDate ? _today : null;
    }

    public LeaveCoverDto Cover { get; }

    public override string Title => "End the cover early";

    public override IReadOnlyList<string> StepNames => ["End the cover early"];

    /// <summary>Withdraw, before the first day, not end.</summary>
    public override string FinishLabel => Started ? "End the cover" : "Withdraw the cover";

    public override bool IsDanger => true;

    /// <summary>The rule shown on the page.</summary>
    public override string Rule => "Coming back sooner again, or going away longer, is a new ask.";

    /// <summary>Whether the first day has come.</summary>
    public bool Started => Cover.FromDate <= _today;

    /// <summary>Whether the cover ends after a chosen last day rather than now.</summary>
    public bool EndOnDate { get; private set; }

    /// <summary>The last day of cover, when ending on a date.</summary>
    public DateTime? LastDay { get; private set; }

    /// <summary>Today, for the page's dating of it, and the picker's earliest point.</summary>
    public DateTime Today => _today;

    /// <summary>The first name of the person covering.</summary>
    public string CoverFirst => LeaveCoverBoard.First(Cover.CoverName);

    /// <summary>
    /// The chosen day must be today or later and strictly before the cover's own last day, so the
    /// cover is cut short by at least one day.
    /// </summary>
    public bool DateUsable => LastDay is { } d && d >= _today && d < Cover.LastDay;

    /// <summary>The verb's own sentence, to be <b>read</b> before pressing it.</summary>
    public string EndLine
    {
        get
        {
            // Stopping now counts yesterday as the last day covered, so with the cover's last day
            // on the 10th and today the 4th it reads "7 days early".
            if (!EndOnDate) { return Started ? $"{CoverFirst}'s cover stops now, {Early(_today.AddDays(-1))}" : $"{CoverFirst}'s cover is withdrawn and does not start"; }
            if (LastDay is not { } d) { return "Pick the last day of cover."; }
            if (!DateUsable)
            {
                return d >= Cover.LastDay
                    ? "That is not before the cover's own last day."
                    : "The last day of cover cannot be in the past.";
            }
            return $"{CoverFirst}'s cover stops after {LeaveCoverBoard.Day(d)}, {Early(d)}";
        }
    }

    private string Early(DateTime last)
    {
        // Days between the cover's own last day and the new one; a last day of the 8th against the
        // 10th gives 2.
        int lost = (Cover.LastDay - last).Days;
        return lost is 1 ? "one day early" : $"{lost} days early";
    }

    public override bool CanNext => !EndOnDate || DateUsable;

    /// <summary>
    /// Nothing here is worth warning about on leaving, as all it holds is a choice of how to end.
    /// </summary>
    public override bool IsDirty => false;

    public override string DiscardLine => "The cover has not been changed.";

    public void SetEndOnDate(bool v) { EndOnDate = v; Notify(); }

    public void SetLastDay(DateTime? d) { LastDay = d?.Date; Notify(); }

    protected override async Task FinishAsync()
    {
        // A null last day asks for the cover to end now or be withdrawn; the chosen day is sent
        // only when ending on a date.
        if (await RunAsync(() => _api.EndLeaveCoverAsync(Cover.Id, EndOnDate ? LastDay : null))) { Done(null); }
    }
}
