/*
 * Finds the text a person has typed into an assessment since it was last saved, and supplies the
 * display words the assessment screens use. Snapshot serialises the assessment to JSON as a
 * baseline. PlacesSince later serialises the current assessment with the same options and walks
 * both trees together. It reports non-blank strings under the typed property names that are new or
 * changed, each tagged with the nearest enclosing life domain id. Since and CopyText reduce that
 * list to the words alone or to one block of text, while AssessmentWords maps statuses, types,
 * dates and review decisions to short labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;
namespace EvtaRel.UI.Profile.Assessment
{
public static class AssessmentTyped
{
    /// <summary>
    /// Property names, in PascalCase, whose string values count as typed text; Walk compares them
    /// ordinally after turning the serialised camelCase name back, so an entry must match the
    /// member name exactly.
    /// </summary>
    public static IReadOnlySet<string> TypedPlaces { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        "TriggerDetail",
        "InformationSources",
        "PersonsOwnWords",
        "PersonsView",
        "PersonsReflection",
        "SatisfactionWithSupport",
        "SatisfactionWithPlan",
        "OverallImpression",
        "ImmediatePriorities",
        "ChangesAgreed",
        "SuccessIndicator",
        "NewPriorities",
        "YearSummary",
        "Notes",
        "Content",
        "WorkingWell",
        "GetThere",
        "YearInReview",
        "SupportDetails",
        "Statement",
        "WhereWeAre",
        "WhatStaffDo",
        "Safeguards",
        "ClosingStatement",
        "WhenToReview",
        "AdjustedSupportActions",
        "InitialObservations",
        "ProgressComment",
        "Description",
        "ConversationNotes",
        "NotPresentReason",
        "CommunicationHelp",
        "NotesForApprover",
        "VoiceCapture",
        "Note",
        "Text",
        "ReopenReason",
        "ReopenNote",
        "MoveReason",
    };
    /// <summary>
    /// Properties whose whole subtree Walk skips, so nothing inside them is reported even when it
    /// sits under a typed name.
    /// </summary>
    private static readonly HashSet<string> ReadOnlyParts = new(StringComparer.Ordinal)
    {
        "Previous", "History",
        "Journals", "Stages",
        "ConversationStarters", "RiskCues",
        // And what they held last time.
        "PreviousSupportDetails",
        "PreviousWorkingWell",
        "PreviousGetThere",
        "PreviousContent",
        "Acts",
    };
    // Wire keys carry no JsonPropertyName, so a property's key is its member name as the server serialises it.
    private static readonly string[] ItemKeys =
    {
        "Key", "LifeDomainId",
        "SectionType", "LiveMilestoneId",
        "Id",
    };
    /// <summary>
    /// Web defaults write camelCase property names; Snapshot and PlacesSince both use these options
    /// so the saved and current trees carry the same names for lookup.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Take this before editing and pass it back to Since, PlacesSince or CopyText later; it is the
    /// baseline everything is compared against.
    /// </summary>
    public static JsonElement Snapshot(PlanAssessmentDto assessment) =>
        JsonSerializer.SerializeToElement(assessment, Web);

    /// <summary>What has been added to a saved record since it was last saved, in the words that were typed.</summary>
    public static IReadOnlyList<string> Since(JsonElement saved, PlanAssessmentDto current) =>
        [.. PlacesSince(saved, current).Select(p => p.Words)];

    /// <summary>The added words again, each with where it was typed.</summary>
    public static IReadOnlyList<TypedPlace> PlacesSince(JsonElement saved, PlanAssessmentDto current)
    {
        var typed = new List<TypedPlace>();
        // The root has no property name and no life domain, so nothing is reported until the walk
        // reaches a typed property.
        Walk(saved, JsonSerializer.SerializeToElement(current, Web), null, null, typed);
        return typed;
    }

    /// <summary>
    /// Added pieces are separated by a blank line; with nothing added the result is an empty
    /// string.
    /// </summary>
    public static string CopyText(JsonElement saved, PlanAssessmentDto current) =>
        string.Join("\n\n", Since(saved, current));

    /// <summary>
    /// before is the matching part of the saved tree, or null where there is none, in which case
    /// every typed string below counts as new. Array items inherit the property name of their
    /// array. Numbers, booleans and nulls are never reported.
    /// </summary>
    private static void Walk(JsonElement? before, JsonElement now, string? name, int? domain, List<TypedPlace> typed)
    {
        switch (now.ValueKind)
        {
            case JsonValueKind.Object:
                // Only a number that fits an int replaces the inherited domain; a missing, null or
                // non-numeric lifeDomainId keeps the parent's domain for this object and
                // everything below it.
                if (now.TryGetProperty(Camel("LifeDomainId"), out var d)
                    && d.ValueKind == JsonValueKind.Number && d.TryGetInt32(out var did))
                    domain = did;
                // The saved counterpart is looked up by the camelCase name as serialised, while
                // the read-only and typed checks use the Pascal form.
                foreach (var property in now.EnumerateObject())
                    if (!ReadOnlyParts.Contains(Pascal(property.Name)))
                        Walk(before is { ValueKind: JsonValueKind.Object } b && b.TryGetProperty(property.Name, out var br) ? br : null,
                            property.Value, Pascal(property.Name), domain, typed);
                break;
            case JsonValueKind.Array:
                // With no saved array, earlier is empty and every item in the current array counts
                // as new.
                var earlier = before is { ValueKind: JsonValueKind.Array } a ? a.EnumerateArray().ToList() : [];
                var index = 0;
                foreach (var item in now.EnumerateArray())
                {
                    // A string item is matched by value against any string in the saved array, not
                    // by position: reordering lines reports nothing, and a line already present
                    // anywhere is not reported again. Other items go to Match to find their saved
                    // counterpart.
                    if (item.ValueKind == JsonValueKind.String)
                    {
                        if (name is not null && AssessmentTyped.TypedPlaces.Contains(name) && item.GetString() is { Length: > 0 } line
                            && !earlier.Any(e => e.ValueKind == JsonValueKind.String && e.GetString() == line))
                            typed.Add(new TypedPlace(line, domain));
                    }
                    else
                        Walk(Match(item, earlier, index), item, name, domain, typed);
                    // The index counts string items too, so Match's positional fallback lines up
                    // with the item's place in the whole array.
                    index++;
                }
                break;
            // A changed value is reported whole, not only the added part: saved "Called family"
            // and current "Called family, will visit" yields the full new string. If the saved
            // value was missing or not a string, any non-blank text counts.
            case JsonValueKind.String:
                if (name is not null && AssessmentTyped.TypedPlaces.Contains(name))
                {
                    var current = now.GetString();
                    var was = before is { ValueKind: JsonValueKind.String } w ? w.GetString() : null;
                    if (!string.IsNullOrWhiteSpace(current) && current != was)
                        typed.Add(new TypedPlace(current, domain));
                }
                break;
        }
    }

    /// <summary>
    /// Which of the earlier items this one is today's version of. An item is matched on its key where it has
    /// one; where there is no key it is the item in the same place.
    /// </summary>
    private static JsonElement? Match(JsonElement item, List<JsonElement> earlier, int index)
    {
        // Keys are tried in ItemKeys order and the first one present with a non-null value
        // decides; later keys are not consulted.
        if (item.ValueKind == JsonValueKind.Object)
            foreach (var key in ItemKeys)
                if (item.TryGetProperty(Camel(key), out var k) && k.ValueKind is not (JsonValueKind.Undefined or JsonValueKind.Null))
                {
                    // Values are compared by raw JSON text, so the number 5 and the string "5" do
                    // not match.
                    var wanted = k.GetRawText();
                    foreach (var candidate in earlier)
                        if (candidate.ValueKind == JsonValueKind.Object
                            && candidate.TryGetProperty(Camel(key), out var ck) && ck.GetRawText() == wanted)
                            return candidate;
                    // A keyed item with no saved item carrying the same key is treated as new,
                    // with no fallback to position.
                    return null;
                }
        // Only items without any of the keys, including nested arrays, fall back to the saved item
        // at the same index.
        return index < earlier.Count ? earlier[index] : null;
    }

    /// <summary>
    /// Only the first character changes, so "lifeDomainId" and "LifeDomainId" convert into each
    /// other; an empty name is returned unchanged.
    /// </summary>
    static string Pascal(string camel) => camel.Length == 0 ? camel : char.ToUpperInvariant(camel[0]) + camel[1..];
    static string Camel(string pascal) => pascal.Length == 0 ? pascal : char.ToLowerInvariant(pascal[0]) + pascal[1..];
}

/// <summary>A typed line and the life domain it was typed under.</summary>
public sealed record TypedPlace(string Words, int? LifeDomainId);

/// <summary>
/// The words this section uses for what the service records, in one place.
/// </summary>
public static class AssessmentWords
{
    public static string TypeName(MyPlanAssessmentType type) => type switch
    {
        MyPlanAssessmentType.Comprehensive => "Comprehensive",
        MyPlanAssessmentType.Checkpoint => "Checkpoint",
        MyPlanAssessmentType.Review => "Annual reflection",
        _ => type.ToString(),
    };

    public static string SupportTypeName(string key) => Raldalio.Application.Plan.PlanSupportTypes.Name(key);

    /// <summary>
    /// Arms are tried top to bottom, so for a submitted record inReview wins over yours. The when
    /// on the Draft or Returned arm covers both statuses; without reviewState "returned", Draft
    /// reads "Draft" and Returned reads "Returned". For an approved record checkpoint wins over
    /// signed.
    /// </summary>
    public static string StatusWord(MyPlanAssessmentStatus status, bool signed, string? reviewState = null,
        bool inReview = false, bool yours = false, bool checkpoint = false) => status switch
    {
        MyPlanAssessmentStatus.Submitted when inReview => "In review",
        MyPlanAssessmentStatus.Submitted when yours => "Awaiting your review",
        MyPlanAssessmentStatus.Submitted => "Awaiting approval",
        MyPlanAssessmentStatus.Draft or MyPlanAssessmentStatus.Returned when reviewState == "returned" => "Returned for changes",
        MyPlanAssessmentStatus.Draft => "Draft",
        MyPlanAssessmentStatus.Approved when checkpoint => "Approved — ready to finalise",
        MyPlanAssessmentStatus.Approved when signed => "Approved — the service agreement is signed",
        MyPlanAssessmentStatus.Approved => "Approved — waiting for the service agreement to be signed",
        MyPlanAssessmentStatus.Returned => "Returned",
        // A checkpoint signs nothing, so it is finalised rather than signed.
        MyPlanAssessmentStatus.Done when checkpoint => "Finalised",
        MyPlanAssessmentStatus.Done => "Signed",
        _ => status.ToString(),
    };

    /// <summary>
    /// Draft and Returned are "warn", Submitted and Approved "info"; Done and any other status fall
    /// to "ok".
    /// </summary>
    public static string StatusTone(MyPlanAssessmentStatus status) => status switch
    {
        MyPlanAssessmentStatus.Draft or MyPlanAssessmentStatus.Returned => "warn",
        MyPlanAssessmentStatus.Submitted or MyPlanAssessmentStatus.Approved => "info",
        _ => "ok",
    };

    public static string MeetingTypeName(MyPlanAssessmentMeetingType type) => type switch
    {
        MyPlanAssessmentMeetingType.InitialPlanning => "Initial planning discussion",
        MyPlanAssessmentMeetingType.InitialReview => "Initial review discussion",
        MyPlanAssessmentMeetingType.Review => "Goal review meeting",
        MyPlanAssessmentMeetingType.FinalPlanning => "Final plan discussion",
        _ => "Other",
    };

    /// <summary>
    /// Month names come from the current culture; null gives a dash.
    /// </summary>
    public static string Day(DateTime? date) => date is { } d ? d.ToString("d MMM yyyy") : "—";
    public static string Stamp(DateTime? when) => Raldalio.Core.Time.NzStamp.ToStamp(when, "d MMM yyyy", "—");

    /// <summary>How long ago something was saved, in the words a person says.</summary>
    public static string Ago(DateTime? when)
    {
        if (when is not { } at) return "not yet";
        // Compares against local time; a future time gives a negative span and so reads "just
        // now".
        var ago = DateTime.Now - at;
        if (ago.TotalSeconds < 45) return "just now";
        // Math.Round rounds halves to even: 150 seconds is 2.5 minutes and reads "2 minutes ago",
        // while 50 seconds rounds to 1 and reads "a minute ago".
        if (ago.TotalMinutes < 60) { var minutes = Math.Max(1, (int)Math.Round(ago.TotalMinutes)); return minutes == 1 ? "a minute ago" : $"{minutes} minutes ago"; }
        // From an hour on, a time earlier today shows as lowercase clock time such as "at 3:05pm";
        // anything from another day shows day and month.
        return at.Date == DateTime.Today ? $"at {at:h:mmtt}".ToLowerInvariant() : "on " + Raldalio.Core.Time.NzStamp.ToStamp(at, "d MMM");
    }

    /// <summary>"goal" / "goals", or "support need" / "support needs", for an objective's type.</summary>
    public static string Noun(MyPlanObjectiveType type, bool plural = false) => type switch
    {
        MyPlanObjectiveType.Objective => plural ? "goals" : "goal",
        _ => plural ? "support needs" : "support need",
    };

    /// <summary>
    /// What this objective did at the review. An ended objective is ended as *achieved*, *not achieved* or
    /// *cancelled* and that is told here.
    /// </summary>
    public static string ReviewEvent(PlanAssessmentDto assessment, PlanAssessmentObjectiveDto objective)
    {
        // A new objective is reported as new before any extras or decision are looked at.
        if (objective.IsNew) return "New";
        // An action recorded in the extras under this objective's key takes precedence over its
        // decision; with no entry, action is null and the decision decides.
        var x = assessment.Extras.ObjectiveExtras.GetValueOrDefault(objective.Key);
        var action = x?.Action;
        if (action == "hold") return "Put on hold";
        if (action == "resume") return "Resumed";
        if (action == "reopen") return "Reopened";
        // x is non-null here because action came from it; an end outcome other than achieved or
        // not-achieved, including none, reads as cancelled.
        if (action == "end")
            return x!.EndOutcome switch { "achieved" => "Ended — Achieved", "not-achieved" => "Ended — Not achieved", _ => "Ended — Cancelled" };
        // When RestatesPastEnd holds for the record's creation date, the decision is not shown and
        // the objective reads as unchanged.
        if (Raldalio.Application.Plan.PlanAssessmentSubmitRules.RestatesPastEnd(objective, assessment.DateCreated))
            return "No change";
        // A participant's decline reads the same as a cancellation, and any decision not listed
        // reads "No change".
        return objective.Decision switch
        {
            MyPlanObjectiveDecision.Achieved => "Ended — Achieved",
            MyPlanObjectiveDecision.NotAchieved => "Ended — Not achieved",
            MyPlanObjectiveDecision.Cancelled or MyPlanObjectiveDecision.DeclinedByParticipant => "Ended — Cancelled",
            MyPlanObjectiveDecision.OnHold => "Put on hold",
            // Continue only says something when the objective was on hold or closed.
            MyPlanObjectiveDecision.Continue =>
                objective.LiveStatus == MyPlanObjectiveStatus.OnHold ? "Resumed"
                : objective.LiveStatus is MyPlanObjectiveStatus.ClosedAchieved or MyPlanObjectiveStatus.ClosedNotAchieved
                    or MyPlanObjectiveStatus.ClosedCancelled or MyPlanObjectiveStatus.ClosedRolledOver ? "Reopened"
                : "No change",
            MyPlanObjectiveDecision.ChangedWithApproval or MyPlanObjectiveDecision.ChangedByPlanManager => "Updated",
            _ => "No change",
        };
    }
}
}
