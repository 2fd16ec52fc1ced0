namespace Raldalio.Core.Roster;

/// <summary>Where one visit stands against the routine's cut-off, judged by the arrangement — never the clock (cost ticket 7, H 200; the Werribee example, H 208; part-4 V23.10.3 replay-3 parts K and L D90.7).</summary>
/// <remarks>What a Didn't-Log-In card quotes is <see cref="OpenNow"/>'s count of the care-plan items still <i>Due</i> (cost ticket 7, note 3, H 200, Part 4 X-71 corrected): the spec hung its one test number (seven) off the Meal visit's four tasks only, against the taken cut-off — but the seven it quotes is exactly the shift's whole care-plan task list, assigned or not (roster model decision 2D.6, wp21Rostering.txt W3.3.20-3.39), and that sum, not the Meal visit's portion, is the code built (a cost gate, 23 May 2015).</remarks>
public enum RoutineWindowState : byte
{
    /// <summary>Before the cut-off this lead time — not reportable yet.</summary>
    Later = 1,
    /// <summary>At or past the cut-off — it counts toward the miss total.</summary>
    OpenNow = 2,
    /// <summary>The routine cannot be due at all: for a time-less visit, a lead time of zero, or no visit of its kind this day (Part 3-A, D69.3).</summary>
    NoVisit = 3,
    /// <summary>Whatever the case, the day has moved on, so the visit is no longer one to count (Part 3-A, D69.3). Its meaning — what is closed against, and whether the roster's own interpretation may settle a still-open visit — is D69.6's; the enumerated cases are D69.4.</summary>
    Closed = 4,
    Open_Now = OpenNow,
    No_Cover_Rostered = NoVisit,
}
