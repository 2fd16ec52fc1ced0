/*
 * Builds the form fields and read-only record views for a house's property side: hazard reviews,
 * items (assets or residents' belongings), maintenance tasks, utilities and trades contacts. Each
 * record method turns one DTO into a Record. The Record has a title of the kind plus the house
 * code, a list of label and value facts, and header actions gated on the HousePropertyDto
 * permission flags. Items and tasks also get a history section whose lines carry their own
 * actions. Optional values that are absent show fixed words such as "Not recorded" or "Never"
 * instead of a blank.
 */
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;
using Raldalio.Core.Time;

namespace Raldalio.Client.Residential;

/// <summary>
/// House property, hazards and equipment.
/// </summary>
public static partial class HouseFlows
{
    /// <summary>
    /// A hazard review's fields. Outstanding has more to say than closed: where it stands, what
    /// to do, when to look again, and photos.
    /// </summary>
    private static List<Field> HazardFields(
        HouseSafetyDto s,
        HazardDto? x,
        HouseDto h,
        bool raise)
    {
        // Decides the preselected "person" option. A responsible id that matches a staff member
        // becomes that id in invariant text, so id 7 gives "7". If the id is unmatched or absent
        // but a free-text name exists, TypeAName is chosen so the name field appears. Otherwise ""
        // selects "Not set".
        var pid = x?.PersonResponsibleId;
        var known = pid != null && s.Staff.Any(m => m.Id == pid);
        var choice =
            known
                ? pid.Value.ToString(Inv)
                : (x?.PersonResponsible == null ? "" : TypeAName);

        var fields = new List<Field>();
        // raise is true when a new hazard is being recorded, and false when an existing one (x) is
        // being reviewed.
        if (raise)
        {
            // The date a hazard was spotted, which may be before it was recorded.
            fields.Add(new Field("identified", Kind.Date, "Identified", true,
                Iso(h.Today), null, "Not in the future.", live: true));
        }

        fields.Add(new Field("area", Kind.Text, "Area", true, x?.Area,
            placeholder: "Front steps", live: raise));
        fields.Add(new Field("hazard", Kind.Area, "Hazard", true, x?.Hazard));
        fields.Add(new Field("who", Kind.Text, "Who may be harmed", true,
            x?.WhoMayBeHarmed, placeholder: "Residents, staff, visitors"));
        fields.Add(new Field("harm", Kind.Text, "Possible harm", true, x?.PossibleHarm,
            placeholder: "A fall on the steps"));

        if (raise)
        {
            // Likelihood and consequence start at "2" and appear only when raising, together with
            // the controls already in place.
            fields.Add(new Field("likelihood", Kind.Seg, "Likelihood", false, "2", Likelihoods));
            fields.Add(new Field("consequence", Kind.Seg, "Consequence", false, "2",
                Consequences, RatingNote));
            fields.Add(new Field("controls", Kind.Area, "Controls in place", false));
        }

        fields.Add(new Field("further", Kind.Area, "Further action needed", false, x?.FurtherAction));

        // The options are "Not set" first, then one per staff member, then TypeAName last.
        fields.Add(new Field("person", Kind.Pick, "Person responsible", false, choice,
            [
                new Option("", "Not set"),
                .. Choices(s.Staff),
                new Option(TypeAName, "Type a name"),
            ],
            live: true));
        // This required name field is shown only while "person" is set to TypeAName. It is
        // prefilled with the stored name only in that case, so a matched staff member's name is
        // never copied into free text.
        fields.Add(new Field("personName", Kind.Text, "Name", true,
            choice == TypeAName ? x?.PersonResponsible : null,
            only: ("person", TypeAName), live: true));

        // Prefills the target date in ISO form only when the hazard already has one.
        fields.Add(new Field("target", Kind.Date, "Target date", false,
            x?.Target is { } d ? Iso(d) : null, live: true));

        if (raise)
        {
            // Next review and photos exist only on a new hazard, not on a review.
            fields.Add(new Field("next", Kind.Date, "Next review", false, live: true));
            fields.Add(new Field("files", Kind.File, "Photos", false,
                help: "JPEG or PNG, up to 10 MB each", accept: AcceptPhotos));
        }

        return fields;
    }
    // House record views
    /// <summary>The record for one item, an asset or a resident's belonging: its row, the register it
    /// belongs to, and its event history with any line removable.</summary>
    public static Record ItemRecord(
        HouseDto h,
        HousePropertyDto p,
        HouseItemDto i,
        bool belonging)
    {
        var actions = new List<Act>();
        // A removed item offers only "Return to use", and only with CanChange. An item in use
        // offers edit, log and take-off in that order, each gated on its own flag.
        if (!i.Removed)
        {
            if (p.CanChange)
            { actions.Add(new Act(belonging ? BelongingEdit : AssetEdit,
                belonging ? "Edit belonging" : "Edit asset")); }
            if (p.CanLog) { actions.Add(new Act(ItemEvent, "Log an event")); }
            if (p.CanChange)
            {
                actions.Add(new Act(belonging ? BelongingRemove : AssetRemove,
                    "Take off the register", Danger: true));
            }
        }
        else if (p.CanChange)
        {
            actions.Add(new Act(ItemRestore, "Return to use"));
        }

        var facts = new List<(string, string)>();
        if (belonging)
        {
            // With no owner recorded and OwnerLivesHere false, this reads "A resident · no longer
            // lives here".
            facts.Add(("Belongs to", (i.Owner ?? "A resident")
                + (i.OwnerLivesHere ? "" : " · no longer lives here")));
        }
        facts.Add(("Category", i.Category));
        facts.Add(("Where", i.Location ?? "Not recorded"));
        // An asset has no single value to record; its events do.
        if (belonging)
        {
            facts.Add(("Value", i.Value is { } value ? ResidentialCentreRules.Money(value) : "Not recorded"));
        }
        facts.Add(("Condition", i.Condition));
        // AddedOn is stored in UTC and converted through NzClock before the day is formatted. The
        // adder's name is appended only when present.
        facts.Add(("Added", ResidentialCentreRules.Day(NzClock.FromUtc(i.AddedOn)) + (i.AddedBy is null ? "" : " · " + i.AddedBy)));
        if (i.Description is { } d) { facts.Add(("Description", d)); }

        var events = i.Events.Select(e =>
        {
            // Joins only the non-blank parts with " · ". An event with a description and a
            // recorder but no cost yields just those two parts.
            var words = string.Join(" · ",
                new[]
                {
                    e.Description,
                    e.Cost is { } cost ? ResidentialCentreRules.Money(cost) : null,
                    e.RecordedBy,
                }.Where(x => !string.IsNullOrWhiteSpace(x)));
            // Delete needs both the page-level CanDelete and the event's own CanDelete. Otherwise
            // the line gets an empty action list.
            IReadOnlyList<LineAct> action =
                p.CanDelete && e.CanDelete
                    ? [new LineAct(ItemEventDelete, "Delete", e.Id, Danger: true)]
                    : [];
            // Only repair events are flagged "warn".
            var flag = e.Type == AssetEventType.Repair ? "warn" : null;
            return new Line(PropertyRules.EventWord(e.Type) + " · " + ResidentialCentreRules.Day(e.Date),
                words, action, Flag: flag);
        }).ToList();

        // The section header shows the event count, and "No events logged." is its text when the
        // list is empty.
        return new Record(
            (belonging ? "Belonging" : "Asset") + " at " + Code(h),
            i.Name,
            facts,
            actions,
            Sections: [new Section("Events", events.Count.ToString(Inv), events, "No events logged.")],
            Heading: "Open profile");
    }
    /// <summary>The record for one maintenance task.</summary>
    public static Record TaskRecord(
        HouseDto h,
        HousePropertyDto p,
        MaintenanceTaskDto t)
    {
        var actions = new List<Act>();
        // Only NotStarted and InProgress count as open. Any other status is treated as closed and
        // offers Reactivate instead of Cancel.
        var open = t.Status is MaintenanceStatus.NotStarted or MaintenanceStatus.InProgress;
        if (p.CanChange)
        {
            // Action order matters for display: Complete, then Start (not-started tasks only),
            // then booking, then Edit, then Cancel or Reactivate.
            if (open) { actions.Add(new Act(TaskComplete, "Complete")); }
            if (t.Status == MaintenanceStatus.NotStarted) { actions.Add(new Act(TaskStart, "Start")); }
            // The booking label depends on whether a visit is already booked.
            if (open) { actions.Add(new Act(TaskBook, t.BookedDate is null ? "Book a visit" : "Change the booking")); }
            actions.Add(new Act(TaskEdit, "Edit task"));
            if (open) { actions.Add(new Act(TaskCancel, "Cancel task", Danger: true)); }
            else { actions.Add(new Act(TaskReactivate, "Reactivate")); }
        }
        // Delete depends only on CanDelete, so it can appear even without CanChange.
        if (p.CanDelete) { actions.Add(new Act(TaskDelete, "Delete task", Danger: true)); }

        // "Next due" pairs the date with its distance from p.Today. "Last done" appends the last
        // cost only when a last date exists; with no date it reads "Never" even if a cost is set.
        var facts = new List<(string, string)>
        {
            ("State", PropertyRules.StateWord(t.State)),
            (
                "Next due",
                t.NextDue is { } d
                    ? ResidentialCentreRules.Day(d) + " · " + ResidentialCentreRules.RelativeDays(d, p.Today)
                    : "No date"
            ),
            ("Category", t.Category),
            ("How often", PropertyRules.FrequencyWord(t.Frequency)),
            ("Booked", ResidentialCentreRules.Booking(t)),
            (
                "Last done",
                t.LastDone is { } last
                    ? ResidentialCentreRules.Day(last) + (t.LastCost is { } cost
                        ? " · " + ResidentialCentreRules.Money(cost)
                        : "")
                    : "Never"
            ),
            ("Estimated cost", ResidentialCentreRules.Money(t.EstimatedCost)),
            (
                "Contractor",
                t.Contractor is { } who
                    ? who + (t.ContractorPhone is { } ph ? " · " + ph : "")
                    : "Not recorded"
            ),
        };
        if (t.Notes is { } notes) { facts.Add(("Notes", notes)); }
        // The Houses fact is added only when HousesWords returns text for the task's houses.
        if (HousesWords(t.Houses) is { } others) { facts.Add(("Houses", others)); }

        var done = t.Completions.Select(c =>
        {
            var acts = new List<LineAct>();
            // CanChange gives Correct and an invoice action whose label depends on whether one is
            // attached.
            if (p.CanChange)
            {
                acts.Add(new LineAct(CompletionEdit, "Correct", c.Id));
                acts.Add(new LineAct(InvoiceAdd,
                    c.Invoice == null ? "Add invoice" : "Replace invoice", c.Id));
            }
            // Remove invoice needs CanDelete and an attached invoice. Delete needs CanDelete
            // alone.
            if (p.CanDelete && c.Invoice != null)
            {
                acts.Add(new LineAct(InvoiceRemove, "Remove invoice", c.Id, Danger: true));
            }
            if (p.CanDelete) { acts.Add(new LineAct(CompletionDelete, "Delete", c.Id, Danger: true)); }
            // For the source part, a legacy import wins over an Adjusted kind, which wins over the
            // recorder's name. So an adjusted legacy completion still reads as brought across.
            var words = string.Join(" · ", new[]
            {
                c.Cost is { } cost ? ResidentialCentreRules.Money(cost) : null, c.Contractor, c.Note,
                c.FromLegacy ? "Brought across from SiteTerminal"
                    : c.Kind == CompletionKind.Adjusted ? "Set by hand" : c.RecordedBy,
                c.Invoice is { } inv ? "Invoice " + inv.FileName : null,
            }.Where(x => !string.IsNullOrWhiteSpace(x)));
            // The invoice id, or null when there is none, is passed to the line along with the
            // completion date and its parts.
            return new Line(ResidentialCentreRules.Day(c.CompletedOn), words, acts, c.Invoice?.Id);
        }).ToList();

        return new Record(
            "Maintenance at " + Code(h),
            t.TaskName,
            facts,
            actions,
            Sections: [new Section("Completions", done.Count.ToString(Inv), done, "Not done yet.")],
            Heading: "Open profile");
    }
    /// <summary>The record for one utility.</summary>
    public static Record UtilityRecord(
        HouseDto h,
        HousePropertyDto p,
        HouseUtilityDto u)
    {
        var actions = new List<Act>();
        if (p.CanChange) { actions.Add(new Act(UtilityEdit, "Edit utility")); }
        if (p.CanDelete) { actions.Add(new Act(UtilityDelete, "Delete utility", Danger: true)); }

        // "Paid by" appends ", day N" only when a payment day is set, for example ", day 15".
        var facts = new List<(string, string)>
        {
            ("Provider", u.Provider),
            ("Account number", u.Account ?? "Not recorded"),
            ("Phone", u.Phone ?? "Not recorded"),
            (
                "Paid by",
                PropertyRules.PaymentWord(u.Method)
                    + (u.PaymentDay is { } day ? ", day " + day : "")
            ),
            ("Amount", u.Amount is { } amount ? ResidentialCentreRules.Money(amount) : "Not recorded"),
        };
        if (u.Notes is { } notes) { facts.Add(("Notes", notes)); }

        // The utility type serves as the record name. Utilities carry no history section.
        return new Record("Utility at " + Code(h), u.Type, facts, actions,
            Heading: "Open profile");
    }
    /// <summary>The record for one trades contact.</summary>
    public static Record TradeRecord(
        HouseDto h,
        HousePropertyDto p,
        HouseTradeDto t)
    {
        var actions = new List<Act>();
        if (p.CanChange) { actions.Add(new Act(TradeEdit, "Edit trade")); }
        if (p.CanDelete) { actions.Add(new Act(TradeDelete, "Delete trade", Danger: true)); }

        var facts = new List<(string, string)>
        {
            ("Type", t.Type),
            ("Contact", t.Contact ?? "Not recorded"),
            ("Phone", t.Phone ?? "Not recorded"),
            ("Emergency phone", t.EmergencyPhone ?? "Not recorded"),
            ("Email", t.Email ?? "Not recorded"),
        };
        if (t.Notes is { } notes) { facts.Add(("Notes", notes)); }

        // The company name is the record name, and like utilities a trade has no history section.
        return new Record("Trade at " + Code(h), t.Company, facts, actions,
            Heading: "Open profile");
    }
}
