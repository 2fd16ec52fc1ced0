using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Outlook;
using static Raldalio.Client.Appointments.RosterCardModel;

namespace EvtaRel.UI.Appointments;

/// <summary>The roster's routing from an act or an item to the slide it opens, kept pure.</summary>
public static class RosterSlides
{
    /// <summary>A visit's slide for a card key, opened on the given start.</summary>
    public static VisitSlide Visit(string key, int? asClientId = null, VisitStart openOn = VisitStart.None) =>
        new(key, asClientId, openOn);

    /// <summary>A leave form's id from its key (f&lt;id&gt;); null for any other key.</summary>
    public static int? LeaveFormOf(string key) =>
        key is ['f', ..] && int.TryParse(key[1..], System.Globalization.NumberStyles.None,
            System.Globalization.CultureInfo.InvariantCulture, out int id) ? id : null;

    /// <summary>The card key the slide opens as. Null where the slide is not an item.</summary>
    public static string? OpenKey(RosterSlide slide) => slide switch
    {
        VisitSlide v => v.Key,
        ShiftSlide s => s.Key,
        BookSlide { Seed: { Key: { } k, Copy: false } } => k,
        ExtendSlide e => e.Key,
        EvtaRel.UI.Appointments.Own.OwnShiftSlide o => "o" + o.ShiftId,
        EvtaRel.UI.Appointments.Own.OwnBookSlide { ShiftId: int o } => "o" + o,
        PlannedSlide { Id: int p } => GridVisits.PlannedKey(p),
        SharedRosterSlide sr => sr.Key,
        OutlookSlide o => OutlookCalendarRules.EventKey(o.Id),
        _ => null,
    };

    /// <summary>The slide, but where it is shared: a visit or shift on a shared roster, or a shared planned time not being edited, comes up as the shared-roster slide with its owner's name.</summary>
    public static RosterSlide Shared(RosterSlide slide, ApptRosterDto? roster)
    {
        // Without a roster nothing can be found as shared, so the slide stands.
        if (roster is null) return slide;
        string? key = slide switch
        {
            VisitSlide v => v.Key,
            ShiftSlide s => s.Key,
            _ => null,
        };
        // Only a card on the roster that is marked as shared is swapped; the worker's own name
        // wins over a lookup by id, which may give an empty name.
        if (key is not null && roster.Shifts.FirstOrDefault(c => c.Key == key) is { OnSharedRoster: true } shift)
            return new SharedRosterSlide(shift.WorkerName ?? OwnerOf(roster, shift.WorkerId), shift, null);
        // A planned time being edited keeps its own slide, so editing is not taken over by the
        // shared view.
        if (slide is PlannedSlide { Id: { } id, Edit: false } &&
            roster.Planned.FirstOrDefault(p => p.Id == id) is { OnSharedRoster: true } plan)
            return new SharedRosterSlide(OwnerOf(roster, plan.WorkerId), null, plan);
        return slide;
    }

    /// <summary>The name of the person on the roster with that id, or empty.</summary>
    private static string OwnerOf(ApptRosterDto roster, int? id) =>
        roster.People.FirstOrDefault(p => p.Id == id)?.Name ?? "";

    /// <summary>A visit slide whose key is a planned time's or a calendar event's opens as that item's slide instead.</summary>
    public static RosterSlide Planned(RosterSlide slide)
    {
        if (slide is VisitSlide v)
        {
            string key = v.Key;
            // Planned keys are checked before calendar keys; a key matching neither stays a visit.
            if (GridVisits.PlannedIdOf(key) is int p) return new PlannedSlide(p);
            if (OutlookCalendarRules.EventIdOf(key) is int event_) return new OutlookSlide(event_);
        }

        return slide;
    }

    /// <summary>The book form from a create request: its start, its end where it is after the start, and its people split into staff and clients.</summary>
    public static BookSlide Create(RosterCreateRequest r, Func<int, bool> isClient) => new(new BookSeed
    {
        Start = r.Start,
        End = r.End > r.Start ? r.End : null,
        StaffIds = r.People.Where(p => !isClient(p)).Distinct().ToList(),
        ClientIds = r.People.Where(isClient).Distinct().ToList(),
    });

    /// <summary>The book form seeded to send a shift to a person for a span, starting after travel, in place of the given card.</summary>
    public static BookSlide SendToAnother(int workerId, DateTime from, DateTime until, string? insteadOf = null) =>
        new(new BookSeed { Start = from, End = until, StaffIds = [workerId], StartAfterTravel = true, InsteadOfKey = insteadOf });

    /// <summary>A new supervision booking at a start, with the given staff.</summary>
    public static BookSlide NewSupervision(DateTime start, IReadOnlyList<int> staff) =>
        new(new BookSeed { Start = start, StaffIds = staff, Supervision = true });

    /// <summary>A new appointment seeds tomorrow nine to eleven, with the given person as its staff.</summary>
    public static BookSlide NewAppointment(DateTime now, int? me) => new(new BookSeed
    {
        Start = now.Date.AddDays(1).AddHours(9), End = now.Date.AddDays(1).AddHours(11),
        StaffIds = me is int c ? [c] : [],
    });
    /// <summary>
    /// A shift added on today or an earlier day is moved to tomorrow; a later day keeps its date.
    /// Either way it runs nine to eleven, e.g. now 3 May, date 1 May gives 4 May 09:00 to 11:00.
    /// </summary>
    public static BookSlide AddShift(DateTime now, DateTime date, int? staffId, int? clientId) => new(new BookSeed
    {
        Start = (date.Date > now.Date ? date.Date : now.Date.AddDays(1)).AddHours(9),
        End = (date.Date > now.Date ? date.Date : now.Date.AddDays(1)).AddHours(11),
        StaffIds = staffId is int s ? [s] : [],
        ClientIds = clientId is int c ? [c] : [],
    });
    /// <summary>What an act puts up: a slide, the range or date applied, a date to choose, a card to pick, or a group ended.</summary>
    public sealed record Outcome(RosterSlide? Slide = null, Raldalio.Client.Appointments.RosterView.Range? Range = null, DateTime? Date = null,
        bool PickDate = false, string? Pick = null, bool PickToggles = false, GroupEnd? EndGroup = null);

    /// <summary>How the making of a group ends: done, or cancelled.</summary>
    public enum GroupEnd { Done, Cancel }

    /// <summary>What an act puts up, given today, each card's day, the lane's people and which ids are clients.</summary>
    public static Outcome Act(
        RosterActRequest r, DateTime today, Func<string, DateTime?> dayOf,
        IReadOnlyList<int> lanePeople, Func<int, bool> isClient)
    {
        // Acts on a card are tried first. An act whose guard fails here, such as SendToAnother
        // missing a time or person, falls through to the acts below and, matching none, yields an
        // empty outcome.
        if (r.Key is { } subject)
            switch (r.Act)
            {
                case RosterAct.Open:
                    // The card's key is opened as the item it stands for.
                    return new Outcome(Visit(RosterCardModel.Content.OpensKeyOf(subject), r.AsClientId));
                case RosterAct.OpenShift:
                    return new Outcome(new ShiftSlide(subject));
                case RosterAct.Edit:
                    return new Outcome(new BookSlide(new BookSeed { Key = subject, AsClientId = r.AsClientId }));
                case RosterAct.FillSeat:
                    return new Outcome(new BookSlide(new BookSeed { Key = subject, Focus = BookFocus.Staff, AsClientId = r.AsClientId }));
                case RosterAct.Copy:
                    return new Outcome(new BookSlide(new BookSeed { Key = subject, Copy = true, AsClientId = r.AsClientId }));
                case RosterAct.Cancel:
                    return new Outcome(Visit(subject, r.AsClientId, VisitStart.Cancel));
                case RosterAct.ChangePlace:
                    return new Outcome(Visit(subject, r.AsClientId, VisitStart.ChangePlace));
                case RosterAct.NotGoneAhead:
                    return new Outcome(Visit(subject, r.AsClientId, VisitStart.NotGoneAhead));
                case RosterAct.CorrectTimes:
                    return new Outcome(Visit(subject, r.AsClientId, VisitStart.CorrectTimes));
                case RosterAct.PoolCar:
                    return new Outcome(Visit(subject, r.AsClientId, VisitStart.PoolCar));
                case RosterAct.CreateExpense:
                    return new Outcome(Visit(subject, r.AsClientId, VisitStart.Expense));
                case RosterAct.Group:
                    return new Outcome(Pick: subject);
                case RosterAct.GroupToggle:
                    return new Outcome(Pick: subject, PickToggles: true);
                // All three of start, end and person must be present; the card becomes the one
                // being sent in place of.
                case RosterAct.SendToAnother when r.At is { } at && r.Until is { } until && r.PersonId is int from:
                    return new Outcome(SendToAnother(from, at, until, subject));
                case RosterAct.Extend:
                    return new Outcome(new ExtendSlide(subject));
            }

        switch (r.Act)
        {
            // With no person given, the lane's first person is used; an id of zero, which is also
            // what an empty lane yields, falls through to an empty outcome.
            case RosterAct.Availability when (r.PersonId ?? lanePeople.FirstOrDefault()) is var av && av != 0:
                return new Outcome(new AvailabilitySlide(av));
            case RosterAct.NewHere when r.At is { } at:
                // A person id of zero seeds no people at all, while no person id at all seeds the
                // whole lane. Start and end are the same instant, so Create leaves the end unset.
                var nh = at; return new Outcome(Create(new RosterCreateRequest(nh, nh, r.PersonId is int p ? (p != 0 ? [p] : []) : lanePeople), isClient));
            case RosterAct.NewSupervision when r.At is { } at:
                // Only the first person who is not a client is seeded as staff; if all are clients
                // the list is empty.
                var sp = at; return new Outcome(NewSupervision(sp,
                    (r.PersonId is int n ? [n] : lanePeople).Where(x => !isClient(x)).Take(1).ToList()));
            // The day comes from the act's own time first, else from the card's day; if neither is
            // known nothing happens.
            case RosterAct.ShowThisDay when (r.At ?? (r.Key is { } dk ? dayOf(dk) : null)) is { } at:
                return new Outcome(Range: Raldalio.Client.Appointments.RosterView.Range.Day, Date: at.Date);
            case RosterAct.GoToday:
                return new Outcome(Date: today.Date);
            case RosterAct.GoToDate:
                return new Outcome(PickDate: true);
            case RosterAct.RangeDay:
                return new Outcome(Range: Raldalio.Client.Appointments.RosterView.Range.Day);
            case RosterAct.RangeWeek:
                return new Outcome(Range: Raldalio.Client.Appointments.RosterView.Range.Week);
            case RosterAct.RangeMonth:
                return new Outcome(Range: Raldalio.Client.Appointments.RosterView.Range.Month);
            case RosterAct.GroupDone:
                return new Outcome(EndGroup: GroupEnd.Done);
            case RosterAct.GroupCancel:
                return new Outcome(EndGroup: GroupEnd.Cancel);
        }

        return new Outcome();
    }

    /// <summary>The card keys to light up while the slide is open: the item's own key, or a group's members' keys; none where the slide is not an item.</summary>
    public static IReadOnlyList<string> FocusKeys(RosterSlide slide) => slide switch
    {
        VisitSlide v => [v.Key],
        ShiftSlide s => [s.Key],
        BookSlide { Seed: { Key: { } k } } => [k],
        ExtendSlide e => [e.Key],
        GroupSlide g => [.. g.Members.Select(m => m.Key)],
        EvtaRel.UI.Appointments.Own.OwnShiftSlide o => ["o" + o.ShiftId],
        EvtaRel.UI.Appointments.Own.OwnBookSlide { ShiftId: int o } => ["o" + o],
        PlannedSlide { Id: int p } => [GridVisits.PlannedKey(p)],
        SharedRosterSlide { Key: { } ssk } => [ssk],
        OutlookSlide o => [OutlookCalendarRules.EventKey(o.Id)],
        _ => [],
    };

    /// <summary>What Book saved, read off the result.</summary>
    public static IReadOnlyList<string> SavedKeys(ApptBookResultDto result) =>
        [.. new[] { result.Shift?.Card.Key }.Concat(result.Keys).OfType<string>().Where(k => k.Length > 0).Distinct(StringComparer.Ordinal)];

    /// <summary>Whether the card under the click may join the picked set: PickRefusal has no reason against it.</summary>
    public static bool MayPick(string key, bool canPick, int? asClientId, ApptShiftCardDto? card,
        IReadOnlyList<LayoutVisit> visits, RosterContext ctx) =>
        PickRefusal(key, canPick, asClientId, card, visits, ctx) is null;

    /// <summary>Why the card may not join the picked set, for the cursor's line: null where it may.</summary>
    public static string? PickRefusal(string key, bool canPick, int? asClientId, ApptShiftCardDto? card,
        IReadOnlyList<LayoutVisit> visits, RosterContext ctx)
    {
        // The checks run cheapest first and the first reason found wins, so their order decides
        // which line the cursor shows.
        if (!canPick)
            return "Making a group needs Change rosters";
        if (asClientId is not null)
            return "A group is made on the staff member's roster, not a client's";
        if (card is null || visits.FirstOrDefault(v => v.Key == key) is not { } visit)
            return "That shift is not on this roster";
        if (!card.CanManage)
            return "That shift is not one you can change";
        // The card must come out of the folded day as its own item; a card that folding swallows
        // or drops cannot be picked, and a joined member gets its own reason.
        if (RosterGroups.Fold(visit.Start.Date, visits, ctx).FirstOrDefault(i => i.Content?.Key == key)?.Content is not { } content)
        {
            if (visit.Group is { Kind: Raldalio.Core.Roster.ApptGroupKind.Cascade })
                return "That is in a joined shift already";
            return "That shift cannot be grouped";
        }

        // Once folded, the card's remaining rules are left to GridCards; a null there means it may
        // be picked.
        return GridCards.WhyNotPickable(content, ctx);
    }

    /// <summary>The picked set with the card toggled: a picked card is dropped, an unpicked one added — live on each click.</summary>
    public static List<ApptShiftCardDto> Toggle(IReadOnlyList<ApptShiftCardDto> picked, ApptShiftCardDto card, bool addOnly = false)
    {
        // The list is copied, so the caller's picked set is never changed; cards are matched by
        // key alone.
        var at = picked.ToList(); var i = at.FindIndex(c => c.Key == card.Key);
        // With addOnly a card already picked stays picked, so a repeated add never drops it or
        // adds it twice.
        if (i >= 0) { if (!addOnly) at.RemoveAt(i); }
        else at.Add(card);
        return at;
    }
}
