using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.People;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile.Offboarding;

/// <summary>The words the profile's Offboarding tab and its strip show. Kept apart from
/// the markup so the states can be talked through without opening the tab, and tested
/// without standing up Blazor.</summary>
/// <remarks>Offboarding checks a staff member's record has been closed out once they leave. Until it
/// finishes they are still here, to be paid or have the property settled; once the last check is done,
/// or a reason is given for finishing early, the profile slides to Former staff and clients on its own.</remarks>
public static class OffboardingWords
{
    public const string TabKey = "offboarding";
    public const string TabName = "Offboarding";
    public const string FinishTitle = "Finish offboarding before every check is done";
    public const string FinishButton = "Finish offboarding now…";

    /// <summary>Whether someone has left: their stored status is Left, or their last day
    /// has passed. Both, because Left is only switched on by a job, so the status alone
    /// isn't enough on a day the job hasn't run.</summary>
    public static bool HasLeft(UserStatus status, DateTime? terminationDate)
    {
        if (status == UserStatus.Left) return true;
        // DateTime.MinValue counts as no last day. The date is compared with today in New Zealand,
        // so on the last day itself they have not yet left: a last day of 10 July counts as left
        // from 11 July.
        return terminationDate is { } d && d > DateTime.MinValue && d.Date < NzClock.Today;
    }

    /// <summary>10 July 2026.</summary>
    public static string Day(DateTime d) => d.ToString("d MMMM yyyy");

    /// <summary>10 Jul, for the table.</summary>
    public static string Short(DateTime d) => d.ToString("d MMM");

    public static int Open(OffboardingDto d) => d.Checks.Count(c => c.State == OffboardingCheckState.Pending);

    /// <summary>How many of the checks are done, whether by Raldalio or by hand.</summary>
    public static int Done(OffboardingDto d) => d.Checks.Count(c => c.State == OffboardingCheckState.Done);

    /// <summary>
    /// The claims window is left out because it closes with time rather than by a tick, so it never
    /// counts as work to do.
    /// </summary>
    public static int ToDo(OffboardingDto d)
        => d.Checks.Count(c => c.State == OffboardingCheckState.Pending && c.Key != "claims-window");

    public static string Word(OffboardingDto d)
        => d.FinishedAt is not null ? "Offboarding finished"
           : ToDo(d) is 0 ? "Offboarding · waiting on the claims window"
           : ToDo(d) == 1 ? "Offboarding · 1 check open"
           : $"Offboarding · {ToDo(d)} checks open";

    /// <summary>
    /// A pending property check turns the whole strip bad, ahead of warn. Once finished it is
    /// always ok, whatever the checks say.
    /// </summary>
    public static string Tone(OffboardingDto d)
        => d.FinishedAt is not null ? "ok"
           : d.Checks.Any(Bad) ? "bad"
           : ToDo(d) > 0 ? "warn"
           : "ok";

    public static string Line(OffboardingDto d, string first)
    {
        // Early finishes show the reason and who gave it. A null ByName drops the "by" part rather
        // than printing an empty name.
        if (d.FinishedAt is { } done)
            return d.FinishedEarly is { } e
                ? $"Left on {Day(d.LeftOn)}. Finished early on {Day(NzClock.ToNz(done))}" +
                  $"{(e.ByName is null ? "" : $" by {e.ByName}")}: {e.Reason}. {first} is in Former staff and " +
                  $"clients, which only positions with View people who have left see."
                : $"Left on {Day(d.LeftOn)}. Finished on {Day(NzClock.ToNz(done))}, once every check was done and " +
                  $"the claims window had closed. {first} is in Former staff and clients, which only positions " +
                  $"with View people who have left see.";

        // The team leader's name comes first, then the team's name, then a generic phrase, so the
        // sentence always reads whole.
        var theirTeam = d.LastTeamLeaderName is { } leader ? leader + "’s team" : d.LastTeamName ?? "the team they were last in";
        return $"Left on {Day(d.LeftOn)}. Until offboarding finishes, {theirTeam} still sees {first}, so pay, " +
               $"property and late claims can be settled. " +
               $"It finishes by itself once the last check is done, and {first} moves to Former staff and clients, " +
               $"which only positions with View people who have left see.";
    }

    /// <summary>
    /// Only property still pending is bad. Every other open check is at most a warning.
    /// </summary>
    private static bool Bad(OffboardingCheckDto c)
        => c.State == OffboardingCheckState.Pending && c.Key == "property";

    /// <summary>The tone a check should show right now.</summary>
    public static string CheckTone(OffboardingCheckDto c)
        => c.State == OffboardingCheckState.Done ? "ok"
           : Bad(c) ? "bad"
           : c.Key == "claims-window" ? "info"
           : "warn";

    public static string CheckWord(OffboardingCheckDto c)
        => c.State == OffboardingCheckState.Done ? "Done"
           : c.Key == "claims-window" ? "Waiting"
           : Bad(c) ? "Still out"
           : "Open";

    /// <summary>The card's coloured edge for its state, or none once ticked.</summary>
    public static string? Edge(OffboardingCheckDto c)
        => c.State != OffboardingCheckState.Pending || c.Key == "claims-window" ? null
           : Bad(c) ? "bad" : "warn";

    /// <summary>Who did it: Raldalio, or which person, because "someone ticked this by hand" says nothing.</summary>
    public static string DoneBy(OffboardingCheckDto c)
        => c.State != OffboardingCheckState.Done ? "Not yet"
           : c.ByHand ? c.TickedByName ?? "Someone who has left"
           : "Raldalio";

    /// <summary>Where an open check lives, so it can be put right without looking it up:
    /// the roster for bookings and shifts, services, Residential for the room, and so on.
    /// Null when it doesn't go anywhere of its own, or is not open.</summary>
    public static (string Label, string Path)? Go(OffboardingCheckDto c, OffboardingDto d)
    {
        // Done checks get no link, so nothing points at something already settled.
        if (c.State != OffboardingCheckState.Pending) return null;
        // Sign-in only links for clients, so for staff it falls through to null. Keys not listed
        // also give null.
        return c.Key switch
        {
            "property" => ("Open Property", "/property"),
            "bookings" or "shifts" => ("Open their roster", $"/people/{d.UserId}?tab=roster"),
            "services" => ("Open Services", $"/people/{d.UserId}?tab=services"),
            "sign-in" when d.IsClient => ("Open Logins", $"/people/{d.UserId}?tab=logins"),
            "teams" => ("Open Teams", "/teams"),
            "room" => ("Open Residential", "/residential"),
            "leave" => ("Open Payroll", "/payroll"),
            _ => null
        };
    }

    /// <summary>10 Jun, when it was ticked, by hand or by Raldalio.</summary>
    public static string When(OffboardingCheckDto c)
        => c.TickedAt is { } t ? Short(NzClock.ToNz(t))
           : c.State == OffboardingCheckState.Done ? "Recorded" : "Not yet";

    /// <summary>
    /// ByHand is compared with true so it reads the same whether it is a bool or a nullable one.
    /// </summary>
    public static string HandWord(OffboardingCheckDto c)
        => c.ByHand is true ? "Ticked" : c.CanTick ? "Can be ticked" : "No";

    /// <summary>The note, and who gave it and when, for a profile that finished early.</summary>
    public static string EarlyLine(OffboardingFinishedEarlyDto e)
        => $"{e.Note} · {e.ByName ?? "Someone who has left"}, {Short(NzClock.ToNz(e.At))}";

    /// <summary>
    /// A check ticked by hand can be taken back. Any other check offers a tick.
    /// </summary>
    public static string TickLabel(OffboardingCheckDto c) => c.ByHand is true ? "Take back" : "Tick";

    /// <summary>Why finishing early is refused, or what it needs and does.</summary>
    public static string FinishLine(OffboardingDto d, string first)
        => d.FinishEarlyRefusal
           ?? "Needs a reason and a note. " + first + " moves to Former staff and clients at once, and the team " +
              "they were last in stops seeing them.";

    /// <summary>The dialog's body, naming what is still open.</summary>
    public static string FinishBody(OffboardingDto d, string first)
    {
        // Lists every pending check by name, the claims window included, so the dialog shows
        // everything finishing early would skip.
        var open = d.Checks.Where(c => c.State == OffboardingCheckState.Pending).Select(c => c.Name).ToList();
        var word = open.Count == 0 ? "Every check is done." : "Still open: " + string.Join(", ", open) + ".";

        return word + " Once finished, only positions with View people who have left see " + first +
               ", in Former staff and clients. A late claim is then entered by one of them.";
    }

    /// <summary>
    /// The strip over the checks: left, the checks, the claims window, finished. A stage is done,
    /// the one under way is now, and the rest are next.
    /// </summary>
    public static IReadOnlyList<Stage> Stages(OffboardingDto d)
    {
        var checksDone = ToDo(d) == 0;
        var windowShut = d.Checks.All(c => c.Key != "claims-window" || c.State == OffboardingCheckState.Done);
        var finished = d.FinishedAt is not null;
        return
        [
            new("Left", Short(d.LeftOn), "done"),
            new("Checks", $"{Done(d)} of {d.Checks.Count}", finished || checksDone ? "done" : "now"),
            new("Claims window", "Closes " + Short(d.ClaimsWindowCloses), finished || windowShut ? "done" : checksDone ? "now" : "next"),
            new("Finished", d.FinishedAt is { } at ? Short(NzClock.ToNz(at)) : "Not yet", finished ? "done" : "next"),
        ];
    }

    /// <summary>One dot on the strip: its name, what it says, and its state.</summary>
    public sealed record Stage(string Name, string Words, string State);
}
