using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;


namespace EvtaRel.UI.Appointments.Supervision;

/// <summary>
/// One supervision, read as the staff member being supervised: what the
/// records show since the last supervision, and whether journals can still
/// be reviewed.
/// </summary>
public partial class SupervisionPage : ComponentBase, IDisposable
{
    /// <summary>Pin or unpin a journal.</summary>
    private async Task PinJournalAsync(ApptSupervisionJournalDto j)
    {
        // Ignores a second tap while a call is running, so quick repeat taps cannot send two
        // opposite pin requests.
        if (_busy)
        {
            return;
        }

        _busy = true;
        // Clears any earlier message so a stale error is not shown next to a later success.
        _problem = null;
        try
        {
            // The server is told the flipped value before the local flag changes, so a failed call
            // leaves the pin shown as it was and only sets the problem message.
            await Api.PinJournalAsync(j.Id, !j.Pinned);
            j.Pinned = !j.Pinned;
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>Why journals can or cannot be reviewed, in words.</summary>
    private string JournalsLockedLine(ApptSupervisionPageDto p) =>
        SupervisionRules.Live(p.Stage) && !p.IsManager
            ? $"{p.Manager.First} reviews journals waiting on review while the supervision is under way."
            : p.Stage switch
            {
                SupervisionStage.Booked => "Journals open when " + (p.IsManager ? "you start" : $"{p.Manager.First} starts") + " it, once " + p.Staff.First + " taps I'm here.",
                SupervisionStage.Waiting => "Journals open when " + (p.IsManager ? "you start" : $"{p.Manager.First} starts") + " it.",
                SupervisionStage.NotStarted => "It was never started, so journals stay as they are.",
                SupervisionStage.DidNotHappen => p.ArrivedAt is not null
                    ? "The supervision did not go ahead, so journals stay as they are."
                    : p.Staff.First + " never tapped I'm here, so journals stay as they are.",
                SupervisionStage.NotTapped => p.Staff.First + " never tapped I'm here, so journals stay as they are.",
                SupervisionStage.Cancelled => "The supervision is not going ahead, so journals stay as they are.",
                _ => "Journals can no longer be changed here.",
            };

    /// <summary>Whose plans a section of this page covers, in one phrase.</summary>
    private string Whose(ApptSupervisionPageDto p) =>
        _sel == 0
            ? "their plans"
            : _sel == p.Staff.Id
            ? $"the plans of {p.Staff.First}'s clients"
            : $"{SupervisionView.First(Picked(p)?.Name)}'s plan";

    /// <summary>
    /// The line under a section's heading: whose records it shows and since
    /// when, with counts where there are any.
    /// </summary>
    private string RecordsLine(ApptSupervisionPageDto p, string kind)
    {
        // Counts read _records with null checks, so while records are still loading the journals
        // line shows no counts and visits shows "0 done".
        var by = SupervisionView.Day(p.Since);
        var first = p.Staff.First;

        // kind is matched against fixed lowercase section names; any other value falls to the
        // record line, so a misspelt name shows "From ...'s record" with no error.
        return kind switch
        {
            "journals" => $"By {first} since {by}{(_records?.Journals.Count(j => j.Waiting) is > 0 and var w ? $" · {w} waiting on review" : "")}{(_records?.ApprovedHidden is > 0 and var n ? $" · {n} approved not shown" : "")}",
            "notes" => $"By {first} since {by}",
            "goals" or "routines" => "From " + Whose(p),
            "visits" => $"With {first} since {by} · {(_records is { } v ? v.Visits.Count(x => !x.Cancelled) : 0)} done{(_records is { } vc && vc.Visits.Count(x => x.Cancelled) is > 0 and var c ? $" · {c} cancelled" : "")}",
            "last" => p.PreviousDate is DateTime prev2
                ? "The supervision on " + SupervisionView.Day(prev2)
                : "No supervision before this one",
            _ => "From " + first + "'s record",
        };
    }

    /// <summary>True when the records hold nothing at all.</summary>
    private static bool RecordsEmpty(ApptSupervisionRecordsDto r) =>
        r.Journals.Count + r.Notes.Count + r.Goals.Count + r.Routines.Count + r.Visits.Count + r.Last.Count + r.Record.Count == 0;

    /// <summary>
    /// Why there is nothing in a section: nothing since the last supervision,
    /// only approved journals that are hidden, or no supervision before this one.
    /// </summary>
    private string EmptyLine(ApptSupervisionPageDto p, string kind, ApptSupervisionRecordsDto r)
    {
        var by = SupervisionView.Day(p.Since);
        var first = p.Staff.First;
        if (kind == "journals")
        {
            // An empty journals section with ApprovedHidden above zero means approved journals
            // exist but are filtered out, so the text says they are hidden rather than absent.
            return r.ApprovedHidden > 0
                ? $"Only approved journals since {by}, and What the records show hides them."
                : $"No journals by {first} since {by}.";
        }

        // "last" depends on _sel: zero means the whole supervision, anything else a picked person,
        // whose first name comes from Picked and may be null.
        return kind switch
        {
            "notes" => $"No notes by {first} since {by}.",
            "goals" => "No goals in " + Whose(p) + ".",
            "routines" => "No routines in " + Whose(p) + ".",
            "visits" => $"No shifts with {first} since {by}.",
            "last" => p.PreviousDate is DateTime prev
                ? $"{(_sel == 0 ? "Nothing was written" : SupervisionView.First(Picked(p)?.Name) + " was not talked about")} on {SupervisionView.Day(prev)}."
                : $"This is {first}'s first supervision with {p.Manager.First}, so there is nothing from last time.",
            _ => "Nothing on record.",
        };
    }

}
