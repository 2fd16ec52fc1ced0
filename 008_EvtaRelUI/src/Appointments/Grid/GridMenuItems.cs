using Raldalio.Application.DTOs.AppointmentCentre;
using RosterView = Raldalio.Client.Appointments.RosterView;

namespace EvtaRel.UI.Appointments.Grid;

/// <summary>
/// The roster's right-click menu items. A gap between two groups is an item
/// whose <see cref="Item.Break"/> is true, so the list holds no marker items.
/// </summary>
public static class GridMenuItems
{
    /// <summary>A supervision can only be booked ahead, never after the fact.</summary>
    public const string SupervisionPastWhy = "A supervision is booked before it starts";

    /// <summary>The heading over the crossed-out entries the server refused.</summary>
    public const string NotAvailableLabel = "Not available now";

    /// <summary>
    /// Shown while the menu is still waiting to hear from the server which
    /// acts it can offer.
    /// </summary>
    public const string ReadingLabel = "Checking what you can do";

    /// <summary>Recording someone's sickness.</summary>
    public const string OffSickLabel = "Off sick…";

    /// <summary>The label for <see cref="RosterAct.ChangePlace"/>.</summary>
    public const string ChangePlaceLabel = "Change the place…";

    /// <summary>The label for <see cref="RosterAct.SendToAnother"/>.</summary>
    public const string SendToAnotherLabel = "Send to another client…";

    /// <summary>
    /// The item that takes back a recorded sick leave, labelled with the days
    /// it covers.
    /// </summary>
    public static Item RemoveSickItem(RemovableSick r)
    {
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        // The form holds the day they are back — midnight after the last
        // sick day — so an end at midnight reads as the day before.
        var last = r.End.TimeOfDay == TimeSpan.Zero && r.End > r.Start
            ? r.End.AddDays(-1).Date : r.End.Date;
        // A single-day leave shows just its start, because " to …" is added only when the last day
        // falls after the start date. The invariant culture keeps day and month names the same
        // whatever the browser's settings.
        var label = "Sick leave " + r.Start.ToString("ddd d MMM", culture)
            + (last > r.Start.Date ? " to " + last.ToString("ddd d MMM", culture) : "");
        return new Item(RosterAct.RemoveSick, "Remove this sick leave", label, FormId: r.FormId);
    }

    /// <summary>
    /// The people whose rosters a leader can go to from a shift card: its
    /// clients first, then its worker, leaving out the roster already shown
    /// and any that cannot be opened.
    /// </summary>
    public static IReadOnlyList<RosterTarget> RostersOf(ApptShiftCardDto? card, bool leader,
        int? ownRosterOf, IReadOnlySet<int> notOpened)
    {
        // Only leaders get roster links; a missing card gives none.
        if (card is null || !leader) return [];
        var list = new List<RosterTarget>();
        // A shift with two DoubleUp clients names both.
        foreach (var cl in card.Clients.DistinctBy(c => c.ClientId))
        {
            // Clients with no name are skipped so no link reads "Go to 's roster".
            if (cl.ClientId == ownRosterOf || notOpened.Contains(cl.ClientId)
                || cl.ClientName.Length == 0) continue;
            list.Add(new RosterTarget(cl.ClientId, cl.ClientName));
        }
        // The worker comes after the clients, and only when an id and a non-empty name are both
        // present.
        if (card.WorkerId is int worker && worker != ownRosterOf && !notOpened.Contains(worker)
            && card.WorkerName is { Length: > 0 } wn)
            list.Add(new RosterTarget(worker, wn));
        return list;
    }

    public static IReadOnlyList<Item> For(RosterMenuRequest request,
        ApptActsDto? acts, RosterView.Range range, bool awayFromToday,
        bool canCreate, bool hasMonth = true, bool canPick = true,
        bool canAvailability = false, Grouping? grouping = null,
        IReadOnlyList<RosterTarget>? rosters = null, bool canPopOut = false,
        bool canSupervise = false, DateTime? now = null, bool reading = false,
        bool canOffSick = false, RemovableSick? removeSick = null)
    {
        var list = new List<Item>();
        // The items the server refused, set apart rather than just dropped,
        // and shown crossed out under their own heading at the end.
        var unavailable = new List<Item>();
        bool gap = false;
        // An item with a reason against it goes to the refused ones, unless
        // it is meant to stay where it is, greyed.
        void Add(Item i, bool inPlace = false)
        {
            // A refused item leaves the pending gap in place, so the divider lands on the next
            // item that is shown rather than vanishing with the refused one.
            if (i.Off && !inPlace)
            {
                unavailable.Add(i);
                return;
            }
            // A gap only turns into a Break on the next item actually placed, and never on the
            // first, so the menu neither opens with a divider nor stacks two when several Gap
            // calls or refused items come in a row.
            list.Add(gap && list.Count > 0 ? i with { Break = true } : i);
            gap = false;
        }
        void Gap() => gap = true;
        // A link to each related person's roster, with a way to open it in a
        // new window where that is possible.
        void AddRosters()
        {
            // No gap is requested when there are no targets, so an empty list leaves no stray
            // divider.
            if (rosters is not { Count: > 0 }) return;
            Gap();
            foreach (var target in rosters)
                Add(new(RosterAct.GoToRoster, "Go to " + target.Name + "'s roster",
                    PersonId: target.PersonId,
                    PopOutLabel: canPopOut ? "Open " + target.Name + "'s roster in a new window" : null));
        }

        if (grouping is { } gp)
        {
            // Picking is offered only for a keyed, unshared seat not opened as a client; Done and
            // Stop grouping still show from any cell while grouping is under way.
            if (request is { Key: not null, SharedShift: false, AsClientId: null })
                Add(new(RosterAct.GroupPick, gp.Picked ? "Take out of the group" : "Add to the group"));
            Gap();
            // Done stays in place even when it cannot be used yet, greyed
            // with its reason.
            Add(new(RosterAct.GroupDone, "Done", Why: gp.DoneWhy), inPlace: true);
            Add(new(RosterAct.GroupClear, "Stop grouping"));
            Gap();
            // Without a key or a time there is no day to go to.
            if (range != RosterView.Range.Day && (request.Key is not null || request.At is not null))
                Add(new(RosterAct.GoToDay, "Show this day"));
        }
        else if (request is { Key: not null, SharedShift: true })
        {
            Add(new(RosterAct.OpenShift, "Open the shift"));
            AddRosters();
            Gap();
            if (range != RosterView.Range.Day)
                Add(new(RosterAct.GoToDay, "Show this day"));
        }
        else if (request is { Key: not null })
        {
            Add(new(RosterAct.OpenSeat, "Open"));
            // The acts have not come back yet, so say why they are missing.
            if (reading && acts is null) Add(new(RosterAct.Reading, ReadingLabel));
            if (acts?.Delete is { } del)
                Add(new(RosterAct.Delete, "Delete", del.Sub, del.Why));
            if (acts?.SendNow is { } send)
                Add(new(RosterAct.SendNow, "Send now",
                    acts.Delete is null ? send.Sub : null, send.Why));
            if (acts?.Approve is { } approve)
                Add(new(RosterAct.Approve, Label: "Approve as suggested", Sub: approve.Sub ?? "Or open it to decide what happened", Why: approve.Why));
            // From an open seat the same permission offers covering the
            // shift rather than editing it.
            if (acts?.Edit is { } edit)
                Add(request.OpenSeat
                    ? new(RosterAct.Cover, "Cover this shift…", Why: edit.Why)
                    : new(RosterAct.Edit, "Edit…", Why: edit.Why));
            if (acts?.Copy is { } copy)
                Add(new(RosterAct.Copy, "Copy to next week", copy.Sub, copy.Why));
            if (acts?.Cancel is { } cancel)
                Add(new(RosterAct.Cancel, "Cancel shift…", Why: cancel.Why));
            if (acts?.ChangePlace is { } place)
                Add(new(RosterAct.ChangePlace, ChangePlaceLabel, Why: place.Why));
            if (acts?.Extend is { } extend)
                Add(new(RosterAct.Extend, "Extend…", Why: extend.Why));
            if (acts?.NotGoneAhead is { } notGone)
                Add(new(RosterAct.NotGoneAhead, "Did not go ahead…", Why: notGone.Why));
            if (acts?.CorrectTimes is { } corrected)
                Add(new(RosterAct.CorrectTimes, "Correct the times…", Why: corrected.Why));
            // The worker and the dates arrive with the act.
            if (acts?.SendToAnother is { } sendToAnother && acts.SendFrom is { } sendFrom && acts.SendTo is { } sendTo)
                Add(new(RosterAct.SendToAnother, SendToAnotherLabel, sendToAnother.Sub, sendToAnother.Why,
                    PersonId: acts.SendWorkerId, At: sendFrom, Until: sendTo));
            // One gap covers both holiday items, so Worked and Taken sit together under a single
            // divider.
            if (acts?.HolidayWorked is not null || acts?.HolidayTaken is not null)
                Gap();
            if (acts?.HolidayWorked is { } worked)
                Add(new(RosterAct.HolidayWorked, "Mark worked", worked.Sub, worked.Why));
            if (acts?.HolidayTaken is { } taken)
                Add(new(RosterAct.HolidayTaken, "Mark taken", taken.Sub, taken.Why));
            if (acts?.WorkDuringLeave is { } work)
            {
                Gap();
                Add(new(RosterAct.WorkDuringLeave, "Work this shift", work.Sub, work.Why));
                // The series option only follows the single-shift one and is never offered on its
                // own.
                if (acts.WorkSeriesDuringLeave is { } every)
                    Add(new(RosterAct.WorkSeriesDuringLeave, "Work every one of these", every.Sub, every.Why));
            }
            if (acts?.OffSick is { } sick)
            {
                Gap();
                Add(new(RosterAct.OffSick, OffSickLabel, sick.Sub, sick.Why));
            }
            // The form is named on the item itself, so the post cannot
            // disagree with the label.
            if (removeSick is { } rs)
            {
                Gap();
                Add(RemoveSickItem(rs));
            }
            if (acts?.AssignCar is { } car)
            {
                Gap();
                // A seat that already has a car offers to change it.
                Add(new(RosterAct.AssignCar,
                    acts.RemoveCar is not null ? "Change pool car…" : "Assign a pool car…",
                    car.Sub, car.Why));
            }
            if (acts?.CreateExpense is { } expense)
            {
                Gap();
                Add(new(RosterAct.CreateExpense, "Create expense", expense.Sub, expense.Why));
            }
            if (acts?.Group is { } gr && canPick)
            {
                // Not from a seat opened as a particular client.
                if (request.AsClientId is null)
                {
                    Gap();
                    Add(new(RosterAct.Group, "Group…", Why: gr.Why));
                }
            }
            AddRosters();
            Gap();
            if (range != RosterView.Range.Day)
                Add(new(RosterAct.GoToDay, "Show this day"));
        }
        else
        {
            // Ids of zero or below count as unidentified, so person-specific items are held back
            // for them even when PersonId is set.
            bool identified = request.PersonId is > 0;
            if (canCreate && request.At is not null && request.PersonId is not null)
                Add(new(RosterAct.AddShiftHere, "New shift here"));
            // A supervision is booked ahead, so one in the past says why not.
            if (canCreate && canSupervise && request.At is { } supAt && identified)
                Add(new(RosterAct.Supervision, "New supervision…", "A staff member with their supervisor",
                    Why: now is { } clock && supAt < clock ? SupervisionPastWhy : null));
            if (canAvailability && identified)
                Add(new(RosterAct.Availability, "Availability…"));
            // Recording sickness acts on a person from a date, so it needs both.
            if (canOffSick && identified && request.At is { } offDate)
            {
                // "today" is used only when a clock is given and the dates match; otherwise the
                // date is written out.
                var fromWhen = now is { } nw && offDate.Date == nw.Date ? "today" : offDate.ToString("ddd d MMM", System.Globalization.CultureInfo.InvariantCulture);
                Add(new(RosterAct.OffSick, OffSickLabel, "Sick leave from " + fromWhen));
            }
            if (removeSick is { } rem && identified)
                Add(RemoveSickItem(rem));
            // In day mode "Show this day" would do nothing.
            if (range != RosterView.Range.Day)
                Add(new(RosterAct.GoToDay, "Show this day"));
        }

        Gap();
        if (awayFromToday)
            Add(new(RosterAct.GoToToday, "Go to today"));
        Add(new(RosterAct.GoToDate, "Go to a date…"));
        // Each range switch is hidden for the range already shown; month also needs hasMonth.
        if (range != RosterView.Range.Day)
            Add(new(RosterAct.GoToDaySteady, "Show day"));
        if (range != RosterView.Range.Week)
            Add(new(RosterAct.GoToWeekSteady, "Show week"));
        if (range != RosterView.Range.Month && hasMonth)
            Add(new(RosterAct.GoToMonthSteady, "Show month"));

        // The refused items go last, under one heading, rather than nested
        // beside each act.
        if (unavailable.Count > 0)
        {
            Gap();
            // Because refused items bypass the list, this heading is the only way they reach the
            // menu; it sits last, after the navigation items, and appears only when something was
            // refused.
            Add(new Item(RosterAct.Unavailable, NotAvailableLabel, Unavailable: unavailable));
        }
        return list;
    }

    /// <summary>A recorded sick leave that can be taken back.</summary>
    public sealed record RemovableSick(int FormId, DateTime Start, DateTime End);

    /// <summary>
    /// One menu entry. An item with a <see cref="Why"/> is off, and
    /// <see cref="Line"/> is the reason, or else the sub-line.
    /// </summary>
    public sealed record Item(RosterAct Act, string Label, string? Sub = null, string? Why = null,
        bool Break = false, int? PersonId = null, string? PopOutLabel = null,
        IReadOnlyList<Item>? Unavailable = null, DateTime? At = null, DateTime? Until = null,
        int? FormId = null)
    {
        /// <summary>
        /// Any reason, even an empty string, makes the item off.
        /// </summary>
        public bool Off => Why is not null;

        public string? Line => Why ?? Sub;
    }

    /// <summary>The state of grouping while it is under way.</summary>
    public sealed record Grouping(bool Picked, string? DoneWhy);

    /// <summary>A person whose roster can be gone to from the menu.</summary>
    public sealed record RosterTarget(int PersonId, string Name);
}
