namespace Raldalio.Core.Roster;

/// <summary>Where one visit stands against the routine's cut-off, judged by the arrangement — never the clock (the Werribee example).</summary>
/// <remarks>What a Didn't-Log-In card quotes is <see cref="OpenNow"/>'s count of the care-plan items still <i>Due</i>: the spec hung its one test number (seven) off the Meal visit's four tasks only, against the taken cut-off — but the seven it quotes is exactly the shift's whole care-plan task list, assigned or not, and that sum, not the Meal visit's portion, is the code built (a cost gate, 23 May 2015).</remarks>
public enum RoutineWindowState : byte
{
    /// <summary>Before the cut-off this lead time — not reportable yet.</summary>
    Later = 1,
    /// <summary>At or past the cut-off — it counts toward the miss total.</summary>
    OpenNow = 2,
    /// <summary>The routine cannot be due at all: for a time-less visit, a lead time of zero, or no visit of its kind this day.</summary>
    NoVisit = 3,
    /// <summary>Whatever the case, the day has moved on, so the visit is no longer one to count. Its meaning — what is closed against, and whether the roster's own interpretation may settle a still-open visit — is decided elsewhere.</summary>
    Closed = 4,
    Open_Now = OpenNow,
    No_Cover_Rostered = NoVisit,
}
