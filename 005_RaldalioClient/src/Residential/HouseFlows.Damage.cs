/*
 * Builds the form definition for each damage-report action on a house, chosen by action id. Each
 * case reads the house, property and current damage report from the context, fills its fields with
 * saved values or today's date, and returns a Spec. If a needed part of the context is missing,
 * the case breaks and the method returns null. The location fields come from ItemFields, narrowed
 * by WhereFields, and Title gives the subtitle shown on every form that works on an existing
 * report.
 */
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;

namespace Raldalio.Client.Residential;

public static partial class HouseFlows
{
    /// <summary>
    /// Every case either returns a finished Spec or breaks out of the switch. An id that matches no
    /// case, or a case whose context is missing, reaches the return of null at the end.
    /// </summary>
    static Spec? DamageFor(string id, Ctx c)
    {
        var h = c.House; var p = c.Property;
        // Today's date in ISO form is the default for the required date fields, such as the
        // reported date on a new report and the repaired date.
        var today = Iso(h.Today);

        switch (id)
        {
            case DamageAdd:
                {
                    // A new report needs a property. Without one there is no form and the method
                    // returns null.
                    if (p is null) break;
                    var fields = new List<Field>
                    {
                        new("reported", Kind.Date, "Reported on", Req: true, Init: today, Hint: "Not in the future.", Half: true),
                        new("severity", Kind.Seg, "How bad", Req: true, Init: nameof(DamageSeverity.Minor), Opts: Severities),
                        new("description", Kind.Area, "What is damaged", Req: true, Ph: "Spouting hit by a delivery truck"),
                    };
                    // Location fields sit between the description and the notes. With no earlier
                    // location, nothing is preselected.
                    fields.AddRange(WhereFields(h));
                    fields.Add(new("notes", Kind.Area, "Notes", Req: false));
                    return new(id, "Report damage", $"At {h.Name}", "Report damage", fields, false, "Damage reported", false);
                }

            case DamageEdit:
                {
                    // The edit form needs both parts of the context: the report for its values,
                    // and the property because ContractorFields takes it.
                    if (p is null || c.Damage is not { } d) break;
                    var fields = new List<Field>
                    {
                        new("reported", Kind.Date, "Reported on", Req: true, Init: Iso(d.ReportedOn), Half: true),
                        new("status", Kind.Select, "Status", Req: true, Init: d.Status.ToString(), Opts: DamageStatuses, Half: true),
                        new("severity", Kind.Seg, "How bad", Req: true, Init: d.Severity.ToString(), Opts: Severities),
                        new("description", Kind.Area, "What is damaged", Req: true, Init: d.Description),
                    };
                    // Passing the saved location makes the location fields start on the report's
                    // current place.
                    fields.AddRange(WhereFields(h, d.Location));
                    fields.Add(new("assessment", Kind.Area, "Assessment", Req: false, Init: d.AssessmentNotes));
                    fields.AddRange(ContractorFields(p, d.TradespersonName, d.TradespersonPhone));
                    fields.Add(new("quote", Kind.Money, "Quote", Req: false, Init: Cost(d.QuoteAmount), Half: true));
                    // The pattern unwraps a nullable date. An unset date gives a null Init, so the
                    // field opens empty instead of showing a default.
                    fields.Add(new("quoteOn", Kind.Date, "Quote received", Req: false, Init: d.QuoteOn is { } qo ? Iso(qo) : null, Half: true));
                    fields.Add(new("approvedOn", Kind.Date, "Approved on", Req: false, Init: d.ApprovedOn is { } ao ? Iso(ao) : null, Half: true));
                    fields.Add(new("repairOn", Kind.Date, "Repaired on", Req: false, Init: d.RepairOn is { } ro ? Iso(ro) : null, Half: true));
                    fields.Add(new("cost", Kind.Money, "Repair cost", Req: false, Init: Cost(d.RepairCost), Half: true));
                    fields.Add(new("paidOn", Kind.Date, "Paid on", Req: false, Init: d.PaidOn is { } po ? Iso(po) : null, Half: true));
                    fields.Add(new("repairNotes", Kind.Area, "Repair notes", Req: false, Init: d.RepairNotes));
                    fields.Add(new("claim", Kind.Text, "Insurance claim number", Req: false, Init: d.InsuranceClaimNumber, Half: true));
                    fields.Add(new("claimOn", Kind.Date, "Claimed on", Req: false, Init: d.InsuranceClaimOn is { } cl ? Iso(cl) : null, Half: true));
                    fields.Add(new("insurancePaid", Kind.Money, "Insurance paid", Req: false, Init: Cost(d.InsurancePaid), Half: true));
                    fields.Add(new("insurancePaidOn", Kind.Date, "Insurance paid on", Req: false, Init: d.InsurancePaidOn is { } ip ? Iso(ip) : null, Half: true));
                    fields.Add(new("notes", Kind.Area, "Notes", Req: false, Init: d.Notes));
                    return new(id, "Edit damage report", Title(d), "Save report", fields, false, "Report saved", false);
                }

            case DamageBook:
                {
                    if (p is null || c.Damage is not { } d) break;
                    // The visit day starts on the booked day if one exists, or today if not. The
                    // start and end times are filled only when already set.
                    var fields = new List<Field>
                    {
                        new("date", Kind.Date, "Visit day", Req: true, Init: d.BookedOn is { } bo ? Iso(bo) : today, Half: true),
                        new("start", Kind.Time, "From", Req: false, Init: d.BookedStart is { } s ? Iso(s) : null, Half: true),
                        new("end", Kind.Time, "To", Req: false, Init: d.BookedEnd is { } e ? Iso(e) : null, Half: true),
                    };
                    fields.AddRange(ContractorFields(p, d.TradespersonName, d.TradespersonPhone));
                    // The heading depends on BookedOn. Null means this is a first booking, and any
                    // date means an existing visit is being changed.
                    return new(id, d.BookedOn is null ? "Book a repair visit" : "Change the repair visit",
                               Title(d), "Save visit", fields, false, "Visit booked", false);
                }

            case DamageBookClear:
                {
                    // This form exists only while a visit is booked. The pattern binds the booked
                    // day, and with no booking the case breaks to null. The fact line reads as the
                    // day plus " · name" when a tradesperson is saved, or only the day otherwise.
                    if (c.Damage is { BookedOn: { } booked } d)
                    {
                        // no fields to fill in — just show what is being cleared.
                        return new(id, "Clear the repair visit", Title(d), "Clear visit",
                            [new("info", Kind.Warn, "", Req: false,
                                 Facts: [("Booked", $"{ResidentialCentreRules.Day(booked)}{(d.TradespersonName is { } n ? $" · {n}" : "")}")])],
                            false, "Visit cleared", false);
                    }
                    break;
                }

            case DamageRepair:
                {
                    // Unlike the edit and booking forms, recording a repair needs only the report,
                    // not the property.
                    if (c.Damage is { } d)
                    {
                        // The cost starts from the saved repair cost and falls back to the quote.
                        // For example, a quote of 450 with no repair cost yet opens the form at
                        // 450.
                        return new(id, "Record the repair", Title(d), "Save repair",
                        [
                            new("repairOn", Kind.Date, "Repaired on", Req: true, Init: today, Hint: "Not in the future.", Half: true),
                            new("cost", Kind.Money, "Cost", Req: false, Init: Cost(d.RepairCost ?? d.QuoteAmount), Half: true),
                            new("paidOn", Kind.Date, "Paid on", Req: false, Init: d.PaidOn is { } po ? Iso(po) : null, Half: true),
                            new("repairNotes", Kind.Area, "What was done", Req: false, Init: d.RepairNotes),
                        ], false, "Repair recorded", false);
                    }
                    break;
                }

            case DamageDocument:
                {
                    // The form has one required file field, and Accept limits which file types can
                    // be picked.
                    if (c.Damage is { } d)
                        return new(id, "Add documents", Title(d), "Upload documents",
                        [new("files", Kind.File, "Quote, invoice or photos", true, Hint: "PDF, JPEG or PNG, up to 10 MB each", Accept: AcceptDocuments)],
                        false, "Documents added", false);
                    break;
                }

            case DamageDelete:
                {
                    // Deleting asks for a reason below an info note, and there are no other
                    // inputs.
                    if (c.Damage is { } d)
                        return new(id, "Delete damage report", Title(d), "Delete report",
                        [
                            new("warn", Kind.Warn, "It stays in the house history.", Tone: "info"),
                            Reason("Reason"),
                        ], true, "Report deleted", false);
                    break;
                }
        }
        // Reached by every break above and by any id the switch does not list.
        return null;
    }

    /// <summary>Only the location fields <see cref="ItemFields"/> makes, on their own
    /// — a damage report asks only where the damage is.</summary>
    static List<Field> WhereFields(HouseDto h, string? was = null) =>
        ItemFields([], new HouseItemDto { Location = was }, null, h).Where(f => f.Key is "location" or "locationElse").ToList();

    /// <summary>
    /// Location "Roof" with description "Cracked tile" gives "Roof: Cracked tile". A null location
    /// gives the description alone.
    /// </summary>
    static string Title(DamageReportDto d) => d.Location is null ? d.Description : $"{d.Location}: {d.Description}";
}
