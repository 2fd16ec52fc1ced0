/*
 * Builds the form specs for a house's safety operations: hazards, the evacuation plan and access
 * codes. SafetyFor switches on the operation id, and each case's `when` guard checks that the
 * context carries what that form reads, such as safety data, a hazard, a matching photo or a
 * stored plan document. An id with no case, or one whose guard fails, ends at the final `return
 * null`. Each returned Spec carries the id, a title, a subtitle, a submit label, the fields and a
 * success message, and the removal forms also set Danger. Fields are prefilled from the stored
 * values and from the house's Today date.
 */
namespace Raldalio.Client.Residential;

using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;

/// <summary>
/// The operational forms of a house, written out as data.
/// </summary>
public static partial class HouseFlows
{
    /// <summary>
    /// The spec for a safety operation. The id is the operation's id
    /// (<c>haz.…</c>, <c>fire.…</c>, <c>codes.…</c>); null when the id or the
    /// context does not fit.
    /// </summary>
    private static HouseFlows.Spec SafetyFor(string id, HouseFlows.Ctx c)
    {
        var h = c.House;
        // The ISO form of Today is computed once and used as the default "Reviewed on" value in
        // both review forms.
        var today = HouseFlows.Iso(h.Today);
        // Safety data may be null, and cases that read it test `s is not null`. The hazard review,
        // photo, close, reopen and delete cases test only c.Hazard, so they can still match when
        // Safety is null.
        var s = c.Safety;
        switch (id)
        {
            // If Safety is null, the guard fails, no other case carries this id, and the switch
            // falls through to the null result.
            case HouseFlows.HazardRaise when s is not null:
                {
                    // The fields from AlsoFields are spread in after the hazard fields, so they
                    // come second in the form.
                    var also = HouseFlows.AlsoFields(h);
                    return new(
                        id, "Raise a hazard", "At " + h.Name, "Raise hazard",
                        Fields: [.. HouseFlows.HazardFields(s, null, h, raise: true), .. also],
                        Success: "Hazard raised");
                }

            case HouseFlows.HazardEdit when s is not null && c.Hazard is { } ed:
                {
                    // Unlike raising, editing passes the hazard's own Houses to AlsoFields.
                    var also = HouseFlows.AlsoFields(h, ed.Houses);
                    var fields = HouseFlows.HazardFields(s, ed, h, raise: false);
                    // HazardFields returns a list that is extended in place here, so these extra
                    // fields follow the hazard's own.
                    fields.AddRange(also);
                    // The warning is added last, so it sits at the foot of the form below every
                    // editable field.
                    fields.Add(new HouseFlows.Field(
                        "warn", HouseFlows.Kind.Warn,
                        "Saving returns it to the briefing of everyone who has read it. Re-rate it with a review.",
                        false, null, null, null, null, null, "info"));
                    return new(
                        id, "Edit hazard", ed.Code + " " + ed.Area, "Save hazard",
                        fields, Success: "Hazard saved");
                }

            // The info row shows the current rating in words as "risk · likelihood, consequence".
            // Likelihood and consequence are prefilled as their enum integers, formatted with the
            // invariant culture, and "Next review" defaults to Today plus 28 days.
            case HouseFlows.HazardReview when c.Hazard is { } rv:
                return new(
                    id, "Review hazard", rv.Code + " " + rv.Area, "Save review",
                    [
                        new HouseFlows.Field("info", HouseFlows.Kind.Warn, "", false, null, null, null, null, null, null,
                                [("Rated now", PropertyRules.RiskWord(rv.Rating) + " · " +
                                    PropertyRules.LikelihoodWord(rv.Likelihood) + ", " + PropertyRules.ConsequenceWord(rv.Consequence))]),
                        new HouseFlows.Field("reviewed", HouseFlows.Kind.Date, "Reviewed on", Required: true,
                            Value: today, Hint: "Not in the future.", Optional: true),
                        new HouseFlows.Field("next", HouseFlows.Kind.Date, "Next review", Required: true,
                            Value: HouseFlows.Iso(h.Today.AddDays(28)), Optional: true),
                        new HouseFlows.Field("likelihood", HouseFlows.Kind.Seg, "Likelihood",
                            Value: ((int)rv.Likelihood).ToString(HouseFlows.Inv),
                            Choices: HouseFlows.Likelihoods),
                        new HouseFlows.Field("consequence", HouseFlows.Kind.Seg, "Consequence",
                            Value: ((int)rv.Consequence).ToString(HouseFlows.Inv),
                            Hint: HouseFlows.RatingNote,
                            Choices: HouseFlows.Consequences),
                        new HouseFlows.Field("controls", HouseFlows.Kind.Area, "Controls",
                            Required: true, Value: rv.Controls),
                        new HouseFlows.Field("note", HouseFlows.Kind.Area, "What the review found"),
                    ],
                    Success: "Review saved");

            // The form has one required File field, and AcceptPhotos limits which files can be
            // picked.
            case HouseFlows.HazardPhoto when c.Hazard is { } ph:
                return new(
                    id, "Add photos", ph.Code + " " + ph.Area, "Upload photos",
                    [new HouseFlows.Field("files", HouseFlows.Kind.File, "Photos",
                        Required: true, Hint: "JPEG or PNG, up to 10 MB each",
                        Accept: HouseFlows.AcceptPhotos)],
                    Success: "Photos added");

            // This matches only when the hazard has a photo whose Id equals c.SubId. With no such
            // photo the pattern fails and the method returns null, so a stale SubId yields no
            // form.
            case HouseFlows.HazardPhotoDelete when c.Hazard is { } pd && pd.Photos
                .FirstOrDefault(f => f.Id == c.SubId) is { } photo:
                return new(
                    id, "Delete photo", photo.FileName, "Delete photo",
                    [HouseFlows.Reason("Reason")], Danger: true, Success: "Photo deleted");

            // "Action taken" is prefilled from the hazard's FurtherAction, so closing can reuse
            // the text already recorded.
            case HouseFlows.HazardClose when c.Hazard is { } hc:
                return new(
                    id, "Close hazard", hc.Code + " " + hc.Area, "Close hazard",
                    [new HouseFlows.Field("action", HouseFlows.Kind.Area,
                        "Action taken", Required: true, Value: hc.FurtherAction)],
                    Success: "Hazard closed");

            // The info row reads the closing day in New Zealand time when ClosedAt is set, and the
            // bare word "Closed" otherwise. It appends " · " and ClosedBy only when ClosedBy is
            // present, so with ClosedAt null and ClosedBy set to X the row reads "Closed · X".
            case HouseFlows.HazardReopen when c.Hazard is { } ro:
                return new(
                    id, "Reopen hazard", ro.Code + " " + ro.Area, "Reopen hazard",
                    [
                        new HouseFlows.Field("info", HouseFlows.Kind.Warn, "", false, null, null, null, null, null, null,
                            [("Closed", (ro.ClosedAt is { } at
                                ? ResidentialCentreRules.Day(Raldalio.Core.Time.NzClock.FromUtc(at))
                                : "Closed") +
                            (ro.ClosedBy is { } by ? " · " + by : ""))]),
                        HouseFlows.Reason("Reason"),
                    ],
                    Success: "Hazard reopened");

            // The warning states that the reviews are kept, and a reason is still asked for before
            // a delete marked as Danger.
            case HouseFlows.HazardDelete when c.Hazard is { } hd:
                return new(
                    id, "Delete hazard", hd.Code + " " + hd.Area, "Delete hazard",
                    [
                        new HouseFlows.Field("warn", HouseFlows.Kind.Warn, "Its reviews stay in history.",
                            false, null, null, null, null, null, "info"),
                        HouseFlows.Reason("Reason"),
                    ],
                    Danger: true, Success: "Hazard deleted");

            // Only the assembly point is required. The exits and details are prefilled from the
            // stored plan, so saving unchanged keeps them.
            case HouseFlows.PlanEdit when s is not null:
                return new(
                    id, "Edit evacuation plan", h.Name, "Save plan",
                    [
                        new HouseFlows.Field("assembly", HouseFlows.Kind.Text, "Assembly point",
                            Required: true, Value: s.Plan.AssemblyPoint, Placeholder: "Letterbox at the front gate"),
                        new HouseFlows.Field("primary", HouseFlows.Kind.Text, "Main exit",
                            Value: s.Plan.PrimaryExit, Optional: true),
                        new HouseFlows.Field("secondary", HouseFlows.Kind.Text, "Other exits",
                            Value: s.Plan.SecondaryExit, Optional: true),
                        new HouseFlows.Field("details", HouseFlows.Kind.Area, "Details",
                            Value: s.Plan.Details),
                    ],
                    Success: "Plan saved");

            // "Next review due" defaults to Today plus 12 months. "Reviewed by" starts on staff
            // only when the house has at least one staff member, and otherwise on someone else.
            // The reviewer select defaults to the first staff id, or to null when there is no
            // staff. ShowWhen pairs a field key with a value: the staff select appears only for
            // ByStaff, and the free-text name only for BySomeoneElse.
            case HouseFlows.PlanReview when s is not null:
                return new(
                    id, "Record a plan review", h.Name, "Save review",
                    [
                        new HouseFlows.Field("reviewed", HouseFlows.Kind.Date, "Reviewed on", Required: true,
                            Value: today, Hint: "Not in the future.", Optional: true),
                        new HouseFlows.Field("next", HouseFlows.Kind.Date, "Next review due", Required: true,
                            Value: HouseFlows.Iso(h.Today.AddMonths(12)), Optional: true),
                        new HouseFlows.Field("by", HouseFlows.Kind.Seg, "Reviewed by",
                            Value: s.Staff.Count > 0 ? HouseFlows.ByStaff : HouseFlows.BySomeoneElse,
                            Choices: HouseFlows.Opts(HouseFlows.ByStaff, HouseFlows.BySomeoneElse)),
                        new HouseFlows.Field("reviewer", HouseFlows.Kind.Select, "Staff member",
                            Required: true, Value: s.Staff.FirstOrDefault()?.Id.ToString(HouseFlows.Inv),
                            Choices: HouseFlows.Choices(s.Staff),
                            ShowWhen: new System.ValueTuple<string, string>("by", HouseFlows.ByStaff)),
                        new HouseFlows.Field("name", HouseFlows.Kind.Text, "Name",
                            Required: true, Placeholder: "Landlord",
                            ShowWhen: new System.ValueTuple<string, string>("by", HouseFlows.BySomeoneElse)),
                        new HouseFlows.Field("note", HouseFlows.Kind.Area, "Notes"),
                    ],
                    Success: "Review saved");

            // The title and hint depend on whether a document is already stored. When one exists
            // the hint says it is kept as an earlier version.
            case HouseFlows.PlanDocument when s is not null:
                return new(
                    id, s.Plan.Document is null ? "Plan document" : "Replace the plan document", h.Name,
                    "Upload document",
                    [new HouseFlows.Field("files", HouseFlows.Kind.File, "Document",
                        Required: true,
                        Hint: "PDF, JPEG or PNG, up to 10 MB" +
                            (s.Plan.Document is null ? "" : ". The current one stays as an earlier version."),
                        Accept: HouseFlows.AcceptDocuments)],
                    Success: "Document uploaded");

            // `s?.Plan.Document` is null both when Safety is null and when no document is stored,
            // so in either case this form is not offered.
            case HouseFlows.PlanDocumentRemove when s?.Plan.Document is { } d:
                return new(
                    id, "Remove the plan document", d.FileName, "Remove document",
                    [HouseFlows.Reason("Reason")], Danger: true, Success: "Document removed");

            // The block braces give this case's locals their own scope, apart from the `fields` in
            // the hazard edit case.
            case HouseFlows.CodesChange when s is not null:
                {
                    var fields = new System.Collections.Generic.List<HouseFlows.Field>();

                    // One row per code, typed straight into it — blank keeps the
                    // stored value. Each change is one audit row; the code itself
                    // never is.
                    foreach (var c2 in s.Codes)
                    {
                        // Only the "notes" slot becomes a multi-line area, and it is not marked
                        // Optional. Every other slot is a single-line text field marked Optional.
                        // Keys take the form "code:" plus the slot, so each value can be traced
                        // back to its code.
                        var wide = c2.Slot == "notes";
                        fields.Add(new HouseFlows.Field(
                            "code:" + c2.Slot, wide ? HouseFlows.Kind.Area : HouseFlows.Kind.Text, c2.Label,
                            Placeholder: c2.Set ? "Set · type to replace" : "Not set",
                            Hint: wide ? "Up to 2000 characters" : null,
                            Optional: !wide));
                    }

                    // Clearing stays separate from typing a blank, so a slip cannot
                    // wipe a code out.
                    var stored = s.Codes.Where(x => x.Set).ToList();
                    // The Clear checklist is offered only when at least one code is stored. Its
                    // options are the stored slots with their labels, so an unset code cannot be
                    // picked for clearing.
                    if (stored.Count > 0)
                    {
                        fields.Add(new HouseFlows.Field(
                            "clear", HouseFlows.Kind.Check, "Clear",
                            Choices: stored.Select(x => new HouseFlows.Option(x.Slot, x.Label)).ToList()));
                    }

                    // The warning goes last, after every code field and the Clear list.
                    fields.Add(new HouseFlows.Field(
                        "warn", HouseFlows.Kind.Warn,
                        "A blank keeps the code as it is. Each change is written to the house history; the code itself never is.",
                        false, null, null, null, null, null, "info"));
                    return new(
                        id, "Change codes", h.Name, "Save codes",
                        fields, Success: "Codes saved");
                }
        }

        // Reached for any id this method does not handle, or when the guard for its id rejects the
        // context.
        return null;
    }
}
