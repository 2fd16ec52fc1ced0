using Microsoft.AspNetCore.Components;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
namespace EvtaRel.UI.Appointments.Detail;

/// <summary>The bits of the open ledger that want tests before they want a browser in them.</summary>
public sealed class VisitReviewState(Func<string> note)
{
    public DetailChoice? Choice { get; private set; }
    public AttendanceBasis? Basis { get; private set; }
    public DateTime? Cut { get; private set; }
    public DateTime? ToldDay { get; private set; }
    public string? ToldTime { get; private set; }
    public string? CancelReason { get; private set; }

    /// <summary>The not-there. Its own condition, never the basis.</summary>
    public bool CheckedNotThere { get; private set; }

    /// <summary>
    /// note is called each time Note is read, so Note always shows the current text. Blank text
    /// gives null.
    /// </summary>
    public string? Note => string.IsNullOrWhiteSpace(note()) ? null : note().Trim();

    public event Action? Changed;

    /// <summary>Starts over from what the manager said before.</summary>
    public void Reset(DetailChoice? choice, DateTime? cut)
    {
        Choice = choice;
        // Reset always clears the basis, the told time, the cancel reason and the not-there box.
        // Only the choice and the cut come from the caller.
        Basis = null;
        Cut = cut;
        ToldDay = null;
        ToldTime = null;
        CancelReason = null;
        CheckedNotThere = false;
        Changed?.Invoke();
    }

    /// <summary>The instant being recorded, or null to leave it out.</summary>
    public DateTime? Told(DateTime shiftStart) => DetailReview.ToldOf(ToldDay, ToldTime, shiftStart);

    public void PickToldDay(DateTime? day)
    {
        ToldDay = day;
        Changed?.Invoke();
    }

    public void PickToldTime(string time)
    {
        ToldTime = time;
        Changed?.Invoke();
    }

    public void SetCancelReason(string? reason)
    {
        CancelReason = reason;
        Changed?.Invoke();
    }

    public void Pick(DetailChoice choice)
    {
        Choice = choice;
        // Choosing an attendance outcome clears the not-there box, so the two are never both held
        // from a pick.
        CheckedNotThere = false;
        Changed?.Invoke();
    }

    /// <summary>Ticks the not-there with the choice left as it was. Bare, because it may be the
    /// only thing ticked.</summary>
    public void TickNotThere(bool ticked)
    {
        // The choice is left alone, so the not-there box can be the only thing recorded.
        CheckedNotThere = ticked;
        Changed?.Invoke();
    }

    public void PickBasis(AttendanceBasis basis)
    {
        Basis = basis;
        Changed?.Invoke();
    }

    public void PickCut(DateTime? cut)
    {
        Cut = cut;
        Changed?.Invoke();
    }
}
