/*
 * Builds the form description for each property-related flow on a house page, keyed by flow id.
 * The form draws on the context `Ctx`: the house plus whichever property, item, task, utility,
 * trade or completion the page has selected. `PropertyFor` picks a case by id and checks that the
 * context holds what that case reads. It then assembles a `Spec` from field lists, some built here
 * and some by shared helpers such as `ItemFields`, `TaskFields` and `Reason`. The result carries
 * the title, subtitle, button label, fields, a flag and a success message. When the id is not
 * handled here, or the context lacks what the matching case needs, it returns null.
 */
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;
using Raldalio.Core.Time;

namespace Raldalio.Client.Residential;

/// <summary>
/// Every flow on the house pages: adding, logging an event, taking an item off the
/// register, editing, deleting. <see cref="Spec"/> gives the form for each and the
/// message shown once it is saved.
/// </summary>
public static partial class HouseFlows
{
    /// <summary>
    /// Returns null rather than throwing when no case fits. A case whose `when` guard fails falls
    /// through to later cases and finally to `default`. For example, `TaskEdit` with `c.Property`
    /// null yields null.
    /// </summary>
    private static Spec? PropertyFor(string id, Ctx c)
    {
        HouseDto house = c.House;
        // The house's own current day as an ISO string; date fields below use it as their default
        // value.
        string today = Iso(house.Today);

        switch (id)
        {
            // — adding ————————————————————————————————…

            case AssetAdd when c.Property is { } prop:
                // The sixth `Spec` argument is false for add and edit flows and true for the flows
                // that carry a `Reason` field: deletes, cancels, removals and take-offs.
                return new(id, "Add an asset", "At " + house.Name, "Add asset",
                    ItemFields(prop.AssetCategories, null, "Furniture", house), false, "Asset added");

            // The owner choice defaults to the first owner's id, formatted with `Inv` so the value
            // does not depend on culture; with no owners the default is null.
            case BelongingAdd when c.Property is { } prop:
                var belong = new List<Field>
                {
                    new("owner", Kind.Choice, "Belongs to", true,
                        prop.Owners.FirstOrDefault()?.Id.ToString(Inv), Choices(prop.Owners)),
                };
                belong.AddRange(ItemFields(prop.BelongingCategories, null, "Personal", house));
                // Value is optional and has no current value on add, unlike the edit form, which
                // fills it from `item.Value`.
                belong.Add(new("value", Kind.Money, "Value", placeholder: "Optional", optional: true));
                // The trailing argument is true exactly when the property lists no owners, so the
                // form can know no owner can be chosen.
                return new(id, "Add a belonging", "At " + house.Name, "Add belonging",
                    belong, false, "Belonging added", prop.Owners.Count == 0);

            case TaskAdd when c.Property is { } prop:
                return new(id, "Add a maintenance task", "At " + house.Name, "Add task",
                    TaskFields(prop, null, house).Concat(AlsoFields(house, null)).ToArray(),
                    false, "Task added");

            // The completion is found by `c.SubId` among the task's completions; if none matches,
            // the guard fails and the method returns null.
            case InvoiceAdd when c.Task is { } task &&
                                 task.Completions.FirstOrDefault(x => x.Id == c.SubId) is { } done:
                return new(id,
                    done.Invoice is null ? "Add invoice" : "Replace invoice",
                    task.TaskName + " · " + ResidentialCentreRules.Day(done.CompletedOn),
                    "Upload invoice",
                    new[]
                    {
                        new Field("files", Kind.File, "Invoice", true,
                            note: "PDF, JPEG or PNG, up to 10 MB" +
                                  (done.Invoice is null ? "" : ". The current one stays as an earlier version."),
                            accept: AcceptDocuments),
                    }, false, "Invoice uploaded");

            // One form covers two record kinds. A segmented "kind" choice defaults to trade, and
            // every other field is paired with one of its values.
            case UtilityOrTradeAdd when c.Property is { } prop:
                var type = new List<Field>
                {
                    new("kind", Kind.Seg, "Add a", current: KindTrade, options: Opts(KindTrade, KindUtility)),
                };
                // `with` copies each utility field and sets `When` to the utility choice, so
                // utility inputs belong to that segment only; trade fields get the trade value the
                // same way.
                type.AddRange(UtilityFields(prop, null).Select(f => f with
                {
                    When = ("kind", KindUtility),
                }));
                type.AddRange(TradeFields(prop, null).Select(f => f with { When = ("kind", KindTrade) }));
                // The option to add the trade to other houses exists only when the property has
                // other houses, and it is tied to the trade segment too.
                if (prop.OtherHouses.Count > 0)
                {
                    type.Add(new("also", Kind.Check, "Also add the trade to",
                        options: Choices(prop.OtherHouses), when: ("kind", KindTrade)));
                }

                return new(id, "Add a utility or trade", "At " + house.Name, "Add",
                    type, false, "Added");

            // — events on items ———————————————————————…

            case ItemEvent when c.Item is { } item:
                // The event type defaults to "Damaged"; the date defaults to the house's today and
                // is noted as not allowed in the future.
                return new(id, "Log an event", item.Name, "Log event",
                    new[]
                    {
                        new Field("type", Kind.Seg, "What happened", current: "Damaged", options: EventTypes),
                        new("date", Kind.Date, "Date", true, today, note: "Not in the future.", optional: true),
                        new("cost", Kind.Money, "Cost", optional: true, placeholder: "Optional"),
                        new("description", Kind.Area, "Description", true),
                        new("w1", Kind.Warn, "This takes it off the register.", when: ("type", "Disposed")),
                        new("w2", Kind.Warn, "This takes it off the register.", when: ("type", "Replaced")),
                        new("w3", Kind.Warn, "This takes it off the register.", when: ("type", "Removed")),
                    }, false, "Event logged");

            // Both the item and an event matching `c.SubId` are needed; the subtitle joins the
            // event's word and its day.
            case ItemEventDelete when c.Item is { } item && item.Events.FirstOrDefault(e => e.Id == c.SubId) is { } ev:
                return new(id, "Delete event",
                    PropertyRules.EventWord(ev.Type) + " · " + ResidentialCentreRules.Day(ev.Date), "Delete event",
                    new[] { Reason("Reason") }, true, "Event deleted");

            // The info row shows the removal day, converted from UTC with `NzClock`. If
            // `RemovedAt` is null it shows the word "Removed".
            case ItemRestore when c.Item is { } item:
                return new(id, "Return to use", item.Name, "Return to use",
                    new[]
                    {
                        new Field("info", Kind.Info, "",
                            rows: [("Removed", item.RemovedAt is { } at ? ResidentialCentreRules.Day(NzClock.FromUtc(at)) : "Removed")]),
                        new("date", Kind.Date, "Date", true, today, optional: true),
                        new("description", Kind.Area, "What changed", true, placeholder: "Repaired and back in the lounge"),
                    }, false, "Back in use");

            case AssetEdit when c.Property is { } prop && c.Item is { } item:
                return new(id, "Edit asset", item.Name, "Save asset",
                    ItemFields(prop.AssetCategories, item, null, house), false, "Asset saved");

            // The owner is shown as a read-only info row rather than a choice, so this form offers
            // no way to change it; a missing owner reads "A resident".
            case BelongingEdit when c.Property is { } prop && c.Item is { } item:
                var bel = new List<Field>
                {
                    new("info", Kind.Info, "", rows: [("Belongs to", item.Owner ?? "A resident")]),
                };
                bel.AddRange(ItemFields(prop.BelongingCategories, item, null, house));
                // The current value is passed through `Cost`, as completion costs are below, so
                // the form shows the stored amount.
                bel.Add(new("value", Kind.Money, "Value", optional: true, placeholder: "Optional",
                    current: Cost(item.Value)));
                return new(id, "Edit belonging", item.Name, "Save belonging",
                    bel, false, "Belonging saved");

            // Assets and belongings share one removal form, since it needs only the item name and
            // a reason.
            case AssetRemove or BelongingRemove when c.Item is { } item:
                return new(id, "Take off the register", item.Name, "Take off the register",
                    new[] { new Field("warn", Kind.Warn,
                        "It leaves the register and shows under removed items. It can be returned to use later.",
                        color: "info"),
                        Reason("Why it is coming off") }, true, "Taken off the register");

            // — tasks ——————————————————————————————————…

            case TaskEdit when c.Property is { } prop && c.Task is { } task:
                // `AlsoFields` receives the task's current houses here, where the add form passes
                // null.
                return new(id, "Edit task", task.TaskName, "Save task",
                    TaskFields(prop, task, house).Concat(AlsoFields(house, task.Houses)).ToArray(),
                    false, "Task saved");

            // The due row shows the next due day and the lower-cased state word, for example a day
            // followed by " · overdue"; with no `NextDue` it reads "No date".
            case TaskStart when c.Task is { } task:
                return new(id, "Start task", task.TaskName, "Mark in progress",
                    new[]
                    {
                        new Field("info", Kind.Info, "",
                            rows: [("Due", task.NextDue is { } due
                                ? ResidentialCentreRules.Day(due) + " · " + PropertyRules.StateWord(task.State).ToLowerInvariant()
                                : "No date")]),
                    }, false, "Task in progress");

            // The done date defaults to today and cost starts empty; contractor fields are
            // prefilled from the task's contractor and phone.
            case TaskComplete when c.Property is { } prop && c.Task is { } task:
                var doneOn = new List<Field>
                {
                    new("done", Kind.Date, "Done on", true, today, note: "Not in the future.", optional: true),
                    new("cost", Kind.Money, "Cost", optional: true, current: "", placeholder: "Optional"),
                };
                doneOn.AddRange(ContractorFields(prop, task.Contractor, task.ContractorPhone));
                doneOn.Add(new("note", Kind.Area, "Notes"));
                // The preview is computed from the frequency and the house's today, not from the
                // date entered. A null result means the task has no next date and the note says a
                // one-off is completed.
                var next = PropertyRules.NextDue(task.Frequency, house.Today);
                doneOn.Add(new("warn", Kind.Warn,
                    next is { } n
                        ? "Done today, the next due date becomes " + ResidentialCentreRules.Day(n) + "."
                        : "A one-off task is then completed.", color: "info"));
                return new(id, "Complete task", task.TaskName, "Complete", doneOn, false, "Task completed");

            // Booking defaults come from the existing booking where set. Otherwise the day is
            // tomorrow by house time and the window runs from 09:00 to 11:00.
            case TaskBook when c.Task is { } task:
                var book = new List<Field>();
                // The clear toggle appears only when a booking already exists, since there is
                // nothing to clear otherwise.
                if (task.BookedDate is not null)
                {
                    book.Add(new("clear", Kind.Toggle, "Clear the booking instead"));
                }

                book.Add(new("day", Kind.Date, "Day", true,
                    task.BookedDate is { } d ? Iso(d) : Iso(house.Today.AddDays(1)), optional: true));
                book.Add(new("start", Kind.Time, "Starts", false,
                    task.BookedStart is { } st ? Iso(st) : "09:00", optional: true));
                book.Add(new("end", Kind.Time, "Ends", false,
                    task.BookedEnd is { } en ? Iso(en) : "11:00", note: "After the start.", optional: true));
                return new(id, "Book a visit", task.TaskName, "Save booking",
                    book, false, "Visit booked");

            // The next due date starts a week after the house's today, for example today plus 7
            // days.
            case TaskReactivate when c.Task is { } task:
                return new(id, "Reactivate task", task.TaskName, "Reactivate",
                    new[] { new Field("due", Kind.Date, "Next due", true, Iso(house.Today.AddDays(7))) },
                    false, "Task reactivated");

            case TaskCancel when c.Task is { } task:
                return new(id, "Cancel task", task.TaskName, "Cancel task",
                    new[] { Reason("Reason") }, true, "Task cancelled");

            // The error-coloured warning spells out that completions go too and that only a
            // deletion row stays in house history.
            case TaskDelete when c.Task is { } task:
                return new(id, "Delete task", task.TaskName, "Delete task",
                    new[]
                    {
                        new Field("warn", Kind.Warn,
                            "The task and its completions leave the schedule. House history keeps a row saying it was deleted.", color: "error"),
                        Reason("Reason"),
                    }, true, "Task deleted");

            // Like the invoice flows, this needs a completion matching `c.SubId`; the fields are
            // prefilled from that completion rather than from the task.
            case CompletionEdit when c.Property is { } prop && c.Task is { } task &&
                                     task.Completions.FirstOrDefault(x => x.Id == c.SubId) is { } done:
                var edit = new List<Field>
                {
                    new("done", Kind.Date, "Done on", true, Iso(done.CompletedOn), optional: true),
                    new("cost", Kind.Money, "Cost", optional: true, current: Cost(done.Cost)),
                };
                edit.AddRange(ContractorFields(prop, done.Contractor, done.ContractorPhone));
                edit.Add(new("note", Kind.Area, "Notes", current: done.Note));
                // Only the latest completion of a recurring task drives the next due date. Earlier
                // completions and one-off tasks get no such warning.
                if (done.Latest && task.Frequency != MaintenanceFrequency.OneOff)
                {
                    edit.Add(new("warn", Kind.Warn, "A new date also moves the next due date on from it.",
                        color: "info"));
                }

                return new(id, "Correct completion", task.TaskName + " · " + ResidentialCentreRules.Day(done.CompletedOn),
                    "Save completion", edit, false, "Completion saved");

            // The warning depends on `done.Latest`. Deleting the latest completion rolls the task
            // back to its earlier due date, while deleting any other completion leaves the dates
            // as they are.
            case CompletionDelete when c.Task is { } task &&
                                       task.Completions.FirstOrDefault(x => x.Id == c.SubId) is { } done:
                return new(id, "Delete completion", task.TaskName + " · " + ResidentialCentreRules.Day(done.CompletedOn),
                    "Delete completion", new[]
                    {
                        new Field("warn", Kind.Warn,
                            done.Latest
                                ? "The task goes back to how it was before this completion, with the due date it met."
                                : "The task's dates do not change.", color: "info"),
                        Reason("Reason"),
                    }, true, "Completion deleted");

            // — invoices ———————————————————————————————…

            case InvoiceRemove when c.Task is { } task &&
                                     task.Completions.FirstOrDefault(x => x.Id == c.SubId) is { } done:
                return new(id, "Remove invoice", task.TaskName + " · " + ResidentialCentreRules.Day(done.CompletedOn),
                    "Remove invoice", new[] { Reason("Reason") }, true, "Invoice removed");

            // — utilities and trades ——————————————————…

            case UtilityEdit when c.Property is { } prop && c.Utility is { } u:
                // The subtitle joins the utility type and provider; `UtilityFields` is given the
                // utility, so its inputs start from the stored values.
                return new(id, "Edit utility", u.Type + " · " + u.Provider, "Save utility",
                    UtilityFields(prop, u), false, "Utility saved");

            // Deleting a utility needs only the utility itself, not the property, because the form
            // is just a reason.
            case UtilityDelete when c.Utility is { } u:
                return new(id, "Delete utility", u.Type + " · " + u.Provider, "Delete utility",
                    new[] { Reason("Reason") }, true, "Utility deleted");

            // Editing a trade needs the property as well, since `TradeFields` takes it along with
            // the trade.
            case TradeEdit when c.Property is { } prop && c.Trade is { } t:
                return new(id, "Edit trade", t.Company, "Save trade", TradeFields(prop, t), false, "Trade saved");

            // Like the other deletes, the form is a single reason field and the flag is true.
            case TradeDelete when c.Trade is { } t:
                return new(id, "Delete trade", t.Company, "Delete trade",
                    new[] { Reason("Reason") }, true, "Trade deleted");

            // Ids belonging to other flow groups land here too and get null from this method.
            default:
                return null;
        }
    }
}
