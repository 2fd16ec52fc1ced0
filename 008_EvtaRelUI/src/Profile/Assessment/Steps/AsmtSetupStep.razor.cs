/*
 * Renders the setup page of an assessment as a column of folds and writes each answer straight
 * onto the session's assessment DTO and its extras object, calling Session.MarkChanged after each
 * accepted edit. On every parameter set it first copies older helper names into the helper list,
 * then hands the current fold keys to an AsmtProgression that tracks which folds are open and
 * answered. BuildRenderTree walks the folds in order and, for each key, asks Required, Answers,
 * HeaderFor and BodyFor for its gate, its summary, its header links and its body, so all four
 * switches must use the same keys. Adding or editing meetings, participants and helpers is handed
 * to Session.RequestFlow with a flow name and, for edits, the row's index as text.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Assessment.Controls;

namespace EvtaRel.UI.Profile.Assessment.Steps;

/// <summary>
/// Setup step: one page of folds covering the checkpoint trigger, the meetings, who took part,
/// how it was conducted, how the person was involved, how their voice was captured and how the plan is written.
/// Every answer is written onto the assessment and marks the session as changed.
/// </summary>
public class AsmtSetupStep : ComponentBase
{
    /// <summary>
    /// The API client is only used here to run the grammar check on free-text answers.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = default!;
    /// <summary>
    /// These shortcuts read through Session on every access, so they always see the current
    /// parameter's assessment, extras and view-only flag.
    /// </summary>
    private PlanAssessmentDto A => Session.Assessment;
    private PlanAssessmentExtrasDto X => Session.Assessment.Extras;
    private bool ReadOnly => Session.IsViewOnly;

    /// <summary>
    /// Created on the first parameter set and kept for the life of the component; later parameter
    /// sets only swap its keys.
    /// </summary>
    private AsmtProgression? _progression;

    /// <summary>
    /// Key ties a fold to the Answers, Required, HeaderFor and BodyFor switches; Label is also
    /// reused for the "Next:" footer of the fold before it, and Icon is passed on as the fold's
    /// IconKind.
    /// </summary>
    private sealed record FoldDef(string Key, string Label, string Icon, string Ask);

    private IReadOnlyList<FoldDef> Folds
    {
        get
        {
            // Rebuilt on each access so the trigger fold and the first name in the wording follow
            // the current session; the order here is both the render order and the order handed to
            // the progression.
            var list = new List<FoldDef>();
            // The trigger fold exists only for checkpoints, so a plain assessment has six folds
            // and a checkpoint has seven.
            if (Session.IsCheckpoint)
            {
                list.Add(new("trigger", "Why this checkpoint", "warn",
                    "What raised it, how urgent it is, and what " + Session.FirstName + " says about it"));
            }
            list.Add(new("meetings", "Meetings", "cal", "The conversations this plan came out of"));
            list.Add(new("participants", "Who took part", "people", "Everybody in the conversations, with " + Session.FirstName + " pinned"));
            list.Add(new("conducted", "How it was conducted", "people", "When it was held, and in person, by phone, over video, or in writing"));
            list.Add(new("involved", "How " + Pronoun + " was involved", "speak2", "Their part in the conversation, and whether they were there at all"));
            list.Add(new("captured", "How " + Possessive + " voice was captured", "speak", "Whose words this plan is in, and who helped give them"));
            list.Add(new("written", "How the plan is written", "speak", "First person or third person, part by part, for everything Raldalio drafts"));
            return list;
        }
    }

    private string Pronoun => Session.FirstName;
    /// <summary>
    /// A first name ending in a lowercase 's' gets a bare apostrophe appended, any other name gets
    /// apostrophe-s; EndsWith with a char is case-sensitive, so a trailing capital S takes the
    /// apostrophe-s form.
    /// </summary>
    private string Possessive => Session.FirstName.EndsWith('s') ? Session.FirstName + "'" : Session.FirstName + "'s";

    protected override void OnParametersSet()
    {
        // Legacy helper names are copied before anything else so the helper list is already filled
        // when summaries and required rules read it.
        MigrateHelpers();
        // Keys are recomputed on every parameter set because the checkpoint flag decides whether
        // 'trigger' is among them.
        var keys = Folds.Select(f => f.Key).ToList();
        if (_progression is null)
            _progression = new AsmtProgression(keys, () => Session.Assessment.Extras.Answered, "setup:");
        else _progression.SetKeys(keys);
    }

    /// <summary>
    /// The null-forgiving access relies on OnParametersSet having created the progression, which
    /// Blazor runs before the first render.
    /// </summary>
    private AsmtProgression P => _progression!;

    private string FooterNote(string key)
    {
        // NextAfter gives null after the last fold, which produces the closing sentence; otherwise
        // the next key is looked up in Folds with First, so the progression's keys must be ones
        // Folds still contains.
        var next = P.NextAfter(key);
        if (next is null) return "That is everything on this page.";
        return "Next: " + Folds.First(f => f.Key == next).Label;
    }

    private void Open(string key) => P.Open(key);

    private void Complete(string key)
    {
        // In view-only mode nothing is recorded: the button just opens the next fold, or reopens
        // the same one when it is the last.
        if (ReadOnly) { P.Open(P.NextAfter(key) ?? key); return; }
        // The session is marked changed only when the progression reports that completing this key
        // made a difference.
        if (P.Complete(key)) Session.MarkChanged();
    }

    private void Changed() => Session.MarkChanged();

    // ---- How it was conducted -----------------------------------------

    private static readonly IReadOnlyList<(string Key, MyPlanParticipationLevel Level)> PartLevels = new[]
    {
        ("led", MyPlanParticipationLevel.VeryGood),
        ("part", MyPlanParticipationLevel.Reasonable),
        ("told", MyPlanParticipationLevel.Minimal),
        ("absent", MyPlanParticipationLevel.NotPresent),
    };

    /// <summary>
    /// Card keys here must match the keys in PartLevels, since PartKey maps the stored level to one
    /// of them and InvolvedAnswers finds the card with First. Rebuilt per access because the titles
    /// carry the first name.
    /// </summary>
    private IReadOnlyList<SetupOptionCards.Option> PartOptions => new[]
    {
        new SetupOptionCards.Option("led", Session.FirstName + " led it", "Set what it covered, and answered for themselves.", "speak"),
        new SetupOptionCards.Option("part", Session.FirstName + " took part", "Was there, and answered in places.", "speak2"),
        new SetupOptionCards.Option("told", Session.FirstName + " was told separately", "Written without them, gone through after.", "handover"),
        new SetupOptionCards.Option("absent", Session.FirstName + " was not present", "Took no part. You will be asked why.", "absent"),
    };

    /// <summary>
    /// Maps the stored participation level back to its card key through PartLevels, for example
    /// NotPresent gives 'absent'; First expects the level to be one of the four listed.
    /// </summary>
    private string PartKey => PartLevels.First(p => p.Level == A.ParticipationLevel).Key;
    private bool NotPresent => A.ParticipationLevel == MyPlanParticipationLevel.NotPresent;

    private void PickPart(string key)
    {
        A.ParticipationLevel = PartLevels.First(p => p.Key == key).Level;
        // Presence is a second, string form of the same answer kept in step here: the 'absent'
        // card stores "not-present" and each of the other three stores "present".
        X.Presence = A.ParticipationLevel == MyPlanParticipationLevel.NotPresent ? "not-present" : "present";
        Changed();
    }

    /// <summary>
    /// Two-way map between contact card keys and the stored method; its keys must match those in
    /// ContactOptions.
    /// </summary>
    private static readonly IReadOnlyList<(string Key, MyPlanContactMethod Method)> Contacts = new[]
    {
        ("person", MyPlanContactMethod.Person),
        ("phone", MyPlanContactMethod.Phone),
        ("video", MyPlanContactMethod.Video),
        ("email", MyPlanContactMethod.Email),
        ("none", MyPlanContactMethod.None),
    };

    /// <summary>
    /// Static because none of this wording uses the person's name, unlike PartOptions.
    /// </summary>
    private static readonly IReadOnlyList<SetupOptionCards.Option> ContactOptions =
        new[]
        {
            new SetupOptionCards.Option("person", "In person", "Face to face, wherever they chose.", "people"),
            new SetupOptionCards.Option("phone", "Phone call", "The conversation happened on a call.", "phone"),
            new SetupOptionCards.Option("video", "Video call", "Over video, with or without support.", "video"),
            new SetupOptionCards.Option("email", "Email", "Sent and answered in writing.", "mail"),
            new SetupOptionCards.Option("none", "Not discussed", "No conversation was held for this.", "none"),
        };

    /// <summary>
    /// Empty while no contact method is stored, so no card shows as picked; otherwise a one-item
    /// set holding the card key for the stored method.
    /// </summary>
    private IReadOnlyCollection<string> ContactSelected =>
        A.ContactMethod is not MyPlanContactMethod m ? Array.Empty<string>()
        : new[] { Contacts.First(c => c.Method == m).Key };

    private void PickContact(string key)
    {
        // The key always comes from one of the cards above, so the lookup in Contacts finds a
        // match.
        A.ContactMethod = Contacts.First(c => c.Key == key).Method;
        Changed();
    }

    /// <summary>
    /// The values 'first' and 'third' are what the segment hands back to PickVoice; each label
    /// comes from PlanWritingVoice.Words for that value.
    /// </summary>
    private static readonly IReadOnlyList<EvtaRel.UI.Components.DsSegment.Option> VoiceOptions =
        new[]
        {
            new EvtaRel.UI.Components.DsSegment.Option("first", PlanWritingVoice.Words("first")),
            new EvtaRel.UI.Components.DsSegment.Option("third", PlanWritingVoice.Words("third")),
        };

    /// <summary>
    /// Falls back to the assessment's creation date until a date is picked, so the conducted
    /// summary and the date field always have a value.
    /// </summary>
    private DateTime HeldOn => X.AssessmentDate ?? A.DateCreated;

    private void SetHeldOn(ChangeEventArgs e)
    {
        // Input that does not parse as a date is ignored, leaving the stored date and the changed
        // flag untouched.
        if (!DateTime.TryParse(e.Value?.ToString(), out var d)) return;
        // Only the date part is kept, so any time of day in the parsed value is dropped.
        X.AssessmentDate = d.Date;
        Changed();
    }

    // ---- How they were involved / how they took part -------------------

    private IReadOnlyList<SetupOptionCards.Option> VoiceSelf => new[]
    {
        new SetupOptionCards.Option("self", "Spoke for themselves", "Their own words, as they said them.", "speak"),
        new SetupOptionCards.Option("other", "Another communication method", "Picture cards, symbols, or their device.", "cards"),
    };

    /// <summary>
    /// These three keys are the ones RefersOther checks for, so a key added here must also be added
    /// there for the helper fields to appear.
    /// </summary>
    private IReadOnlyList<SetupOptionCards.Option> VoiceOther => new[]
    {
        new SetupOptionCards.Option("supported", "Somebody supported them", "Somebody they know helped them say it.", "people"),
        new SetupOptionCards.Option("rep", "A representative gave it", "Their representative answered for them.", "rep"),
        new SetupOptionCards.Option("obs", "Observation and people who know them", "Taken from shifts and people near them.", "eye"),
    };

    /// <summary>
    /// True as soon as any of 'supported', 'rep' or 'obs' is ticked; the 'self' and 'other' cards
    /// never count towards it.
    /// </summary>
    private bool RefersOther => X.VoiceCapture.Any(k => k is "supported" or "rep" or "obs");

    /// <summary>
    /// Helpers are asked for when a voice came through somebody else or when the person was not
    /// present; an absent person with only 'self' ticked still needs them.
    /// </summary>
    private bool NeedHelpers => RefersOther || NotPresent;

    private void ToggleVoice(string key)
    {
        // Remove returns false when the key was not there, and the key is then added, so each
        // press flips one card on or off without adding a key twice.
        if (!X.VoiceCapture.Remove(key)) X.VoiceCapture.Add(key);
        Changed();
    }

    /// <summary>The writing voice of one part, read from this assessment.</summary>
    private string VoiceOf(PlanWritingVoice.Part part) => PlanWritingVoice.Of(X, part);

    /// <summary>
    /// Fires when somebody picks a voice. Picking the one that is already in
    /// force writes nothing.
    /// </summary>
    private void PickVoice(PlanWritingVoice.Part part, string voice)
    {
        // Returning early means that re-picking the voice already in force, or any pick in
        // view-only mode, neither writes to the extras nor marks the session changed.
        if (ReadOnly || VoiceOf(part) == voice) return;
        PlanWritingVoice.Set(X, part, voice);
        Changed();
    }

    // ---- Who helped them communicate -----------------------------------

    /// <summary>The roles somebody who helped them communicate can have.</summary>
    internal static readonly IReadOnlyList<(string Key, string Label, string Hint)> HelperRoles = new[]
    {
        ("supported", "Supported communication", "Helped them say it in their own words."),
        ("represented", "Represented the person", "Answered for them, as their representative."),
        ("observed", "Gave observations", "Said what they have seen, from shifts or from home."),
    };

    internal static readonly string[] Relationships =
    {
        "Mum", "Dad", "Parent", "Husband", "Wife", "Partner", "Brother", "Sister", "Sibling",
        "Son", "Daughter", "Grandmother", "Grandfather", "Aunt", "Uncle", "Cousin", "Whānau",
        "Caregiver", "Friend", "Neighbour", "Support Worker", "Service Manager", "Team Leader",
        "Advocate", "Other",
    };

    /// <summary>The helper's relationship and role, read as one line.</summary>
    internal static string HelperLine(PlanAssessmentHelperDto helper)
    {
        // A Role that matches no entry yields a default tuple whose Label is null, so the ?? falls
        // back to the first role: 'observed' gives "Gave observations", while an empty or unknown
        // Role gives "Supported communication".
        var role = HelperRoles.FirstOrDefault(r => r.Key == helper.Role).Label ?? HelperRoles[0].Label;
        // Lowercases only the first letter so the role reads inside a line, turning "Gave
        // observations" into "gave observations".
        var lower = char.ToLowerInvariant(role[0]) + role[1..];
        // With a relationship the line reads like "Brother · represented the person"; with a blank
        // one it is just the capitalised role.
        return string.IsNullOrWhiteSpace(helper.Relationship) ? role : helper.Relationship + " · " + lower;
    }

    /// <summary>From the role a way of communicating implies, for people named before this field had a picker.</summary>
    internal static string DefaultRole(PlanAssessmentExtrasDto extras)
    {
        // Maps the older voice keys onto a helper role, with 'supported' outranking both others
        // and 'rep' checked before 'obs': {rep} gives represented, {obs} gives observed, {rep,
        // obs} gives represented, and {rep, supported} or an empty set gives supported.
        if (extras.VoiceCapture.Contains("rep") && !extras.VoiceCapture.Contains("supported")) return "represented";
        if (extras.VoiceCapture.Contains("obs") && !extras.VoiceCapture.Contains("supported")) return "observed";
        return "supported";
    }

    private string HelperWhy
    {
        get
        {
            // Takes the first ticked card in VoiceOther's own order to name in the explanation.
            var other = VoiceOther.FirstOrDefault(v => X.VoiceCapture.Contains(v.Key));
            // The not-present sentence is used only when no other-voice card is ticked; in any
            // other case where helpers are shown, RefersOther is true, so a card is found and its
            // name fills the quotes.
            return NotPresent && other is null
                ? Session.FirstName + " was not present and somebody else gave their views."
                : "“" + other?.Name + "” was picked above.";
        }
    }

    /// <summary>
    /// An assessment started before <see cref="PlanAssessmentExtrasDto.Helpers"/>
    /// existed only has the names, with no role or relationship. Copy them across
    /// once, so they can be edited or removed along with everyone else.
    /// </summary>
    private void MigrateHelpers()
    {
        // Runs only while the new list is empty and the old name list has entries, so once names
        // are copied later parameter sets do nothing here.
        if (X.Helpers.Count > 0 || X.CommunicationHelpers.Count == 0) return;
        foreach (var name in X.CommunicationHelpers)
        {
            X.Helpers.Add(new PlanAssessmentHelperDto
            {
                Name = name,
                Relationship = X.Participants.FirstOrDefault(p => p.Name == name)?.Relationship ?? string.Empty,
                Role = DefaultRole(X),
            });
        }
    }

    /// <summary>Keeps the plain list of helper names in step with the helpers.</summary>
    internal static void SyncHelperNames(PlanAssessmentExtrasDto extras)
    {
        // Rebuilds the name list from scratch in helper order, so removals, renames and repeated
        // names in Helpers are mirrored exactly.
        extras.CommunicationHelpers.Clear();
        extras.CommunicationHelpers.AddRange(extras.Helpers.Select(h => h.Name));
    }

    private void RemoveHelper(PlanAssessmentHelperDto helper)
    {
        X.Helpers.Remove(helper);
        // Without this resync, removing the last helper would leave its name in
        // CommunicationHelpers, and MigrateHelpers would copy it back on the next parameter set.
        SyncHelperNames(X);
        Changed();
    }

    private void RemoveParticipant(PlanAssessmentParticipantDto participant)
    {
        // Removal is by reference; a helper with the same name as this participant stays in the
        // helper list.
        X.Participants.Remove(participant);
        Changed();
    }

    // ---- Why this checkpoint -------------------------------------------

    private static readonly IReadOnlyList<(string Key, MyPlanCheckpointTrigger Trigger)> TriggerKeys = new[]
    {
        ("stalled", MyPlanCheckpointTrigger.GoalStalled),
        ("barrier", MyPlanCheckpointTrigger.BarrierPersisting),
        ("consistency", MyPlanCheckpointTrigger.ConsistencyDropping),
        ("support", MyPlanCheckpointTrigger.SupportNotWorking),
        ("risk", MyPlanCheckpointTrigger.RiskConcern),
        ("due", MyPlanCheckpointTrigger.ScheduledDateDue),
        ("asked", MyPlanCheckpointTrigger.PersonRequest),
        ("other", MyPlanCheckpointTrigger.Other),
    };

    /// <summary>
    /// Each option is paired with its trigger so the list can be filtered: when the session holds
    /// no objectives, only the scheduled date, the person's request and Other remain. Keys must
    /// match TriggerKeys.
    /// </summary>
    private IReadOnlyList<SetupOptionCards.Option> TriggerOptions =>
        new[]
        {
            (MyPlanCheckpointTrigger.GoalStalled, new SetupOptionCards.Option("stalled", "Goal stalled", "It has not moved for long enough.", "pause")),
            (MyPlanCheckpointTrigger.BarrierPersisting, new SetupOptionCards.Option("barrier", "Repeated barrier", "The same thing keeps getting in the way.", "wall")),
            (MyPlanCheckpointTrigger.ConsistencyDropping, new SetupOptionCards.Option("consistency", "Consistency dropping", "The journals show the support slipping.", "falling")),
            (MyPlanCheckpointTrigger.SupportNotWorking, new SetupOptionCards.Option("support", "Support not working", "What is in the plan is not working.", "tool")),
            (MyPlanCheckpointTrigger.RiskConcern, new SetupOptionCards.Option("risk", "Risk concern", "Something about their safety has changed.", "warn")),
            (MyPlanCheckpointTrigger.ScheduledDateDue, new SetupOptionCards.Option("due", "Domain due for review", "It reached the date set last review.", "cal")),
            (MyPlanCheckpointTrigger.PersonRequest, new SetupOptionCards.Option("asked", Session.FirstName + " asked for it", "They asked for it to be looked at again.", "hand")),
            (MyPlanCheckpointTrigger.Other, new SetupOptionCards.Option("other", "Other", "Something else. Say what below.", "dots")),
        }
        .Where(x => Session.HoldsObjectives ||
            x.Item1 is MyPlanCheckpointTrigger.ScheduledDateDue or MyPlanCheckpointTrigger.PersonRequest or MyPlanCheckpointTrigger.Other)
        .Select(x => x.Item2)
        .ToList();

    /// <summary>
    /// Built from the stored trigger rather than the filtered options, so a stored trigger that is
    /// filtered out still yields a key.
    /// </summary>
    private IReadOnlyCollection<string> TriggerSelected =>
        A.TriggerType is not MyPlanCheckpointTrigger t ? Array.Empty<string>()
        : new[] { TriggerKeys.First(k => k.Trigger == t).Key };

    private void PickTrigger(string key)
    {
        // The key always comes from a trigger card, and every card key is in TriggerKeys, so the
        // lookup finds a match.
        A.TriggerType = TriggerKeys.First(k => k.Key == key).Trigger;
        Changed();
    }

    private static readonly IReadOnlyList<SetupOptionCards.Option> PriorityOptions = new[]
    {
        new SetupOptionCards.Option("low", "Low", "Fits in with the next review.", "b1"),
        new SetupOptionCards.Option("med", "Medium", "Within the next few weeks.", "b2"),
        new SetupOptionCards.Option("high", "High", "Before the next review cycle.", "b3"),
        new SetupOptionCards.Option("urgent", "Urgent", "Now. It is why this was raised.", "bang"),
    };
    /// <summary>
    /// Paired with PriorityOptions by key; all four keys appear in both lists, which TriggerAnswers
    /// relies on when it uses First.
    /// </summary>
    private static readonly IReadOnlyList<(string Key, MyPlanCheckpointPriority Priority)> PriorityKeys = new[]
    {
        ("low", MyPlanCheckpointPriority.Low),
        ("med", MyPlanCheckpointPriority.Medium),
        ("high", MyPlanCheckpointPriority.High),
        ("urgent", MyPlanCheckpointPriority.Urgent),
    };

    private IReadOnlyCollection<string> PrioritySelected =>
        A.Priority is not MyPlanCheckpointPriority p ? Array.Empty<string>()
        : new[] { PriorityKeys.First(k => k.Priority == p).Key };

    private void PickPriority(string key)
    {
        // Stores the enum value for the picked card; no priority card leaves Priority null, which
        // hides the priority line in the summary.
        A.Priority = PriorityKeys.First(k => k.Key == key).Priority;
        Changed();
    }

    /// <summary>When the goal that raised this checkpoint is not named, it still says which one.</summary>
    private string? RaisedByGoal
    {
        get
        {
            // No goal id means the summary line and the notice in the trigger body are both left
            // out.
            if (A.TriggerObjectiveId is not int id) return null;
            var hit = A.Objectives.FirstOrDefault(o => o.ObjectiveId == id)?.Statement;
            // Falls back to "Goal " plus the id when the id is not among the assessment's
            // objectives or its statement is null, for example "Goal 12".
            return hit ?? "Goal " + id;
        }
    }

    // ---- Meetings -------------------------------------------------------

    private static string MeetingName(MyPlanAssessmentMeetingType type) => type switch
    {
        MyPlanAssessmentMeetingType.Initial => "Initial planning discussion",
        MyPlanAssessmentMeetingType.Preparation => "Initial review discussion",
        MyPlanAssessmentMeetingType.Objective => "Goal review meeting",
        MyPlanAssessmentMeetingType.Final => "Final plan discussion",
        _ => "Other meeting",
    };

    /// <summary>
    /// Removal is by reference, so the right meeting is taken out even though the summary lists
    /// meetings sorted by date rather than in stored order.
    /// </summary>
    private void RemoveMeeting(PlanAssessmentMeetingDto meeting)
    {
        A.Meetings.Remove(meeting);
        Changed();
    }

    // ---- Summaries + required rules -------------------------------------

    private IReadOnlyList<AsmtFoldAnswer> Answers(string key) => key switch
    {
        "trigger" => TriggerAnswers,
        "meetings" => A.Meetings.Count == 0 ? new List<AsmtFoldAnswer>()
            : A.Meetings.OrderBy(m => m.MeetingDate).Select(m => new AsmtFoldAnswer(
                MeetingName(m.MeetingType),
                ProfileFormat.Day(m.MeetingDate) + (string.IsNullOrWhiteSpace(m.Notes) ? "" : " · " + m.Notes))).ToList(),
        "participants" => new[] { new AsmtFoldAnswer(Session.Assessment.ClientName, "The person this plan is for") }
            .Concat(X.Participants.Select(p => new AsmtFoldAnswer(p.Name, p.Relationship))).ToList(),
        "conducted" => new[] { new AsmtFoldAnswer("Held " + ProfileFormat.Day(HeldOn)) }
            .Concat(ContactOptions.Where(c => ContactSelected.Contains(c.Key)).Take(1)
                .Select(c => new AsmtFoldAnswer(c.Name, c.Note)))
            .ToList(),
        "involved" => InvolvedAnswers,
        "captured" => CapturedAnswers,
        "written" => Session.VoiceParts
            .Select(p => new AsmtFoldAnswer(PlanWritingVoice.Name(p), PlanWritingVoice.Words(VoiceOf(p)))).ToList(),
        _ => Array.Empty<AsmtFoldAnswer>(),
    };

    /// <summary>
    /// Builds the trigger summary from whichever of trigger, priority, goal, detail and the
    /// person's words are set, in that order; an untouched checkpoint gives an empty list.
    /// </summary>
    private IReadOnlyList<AsmtFoldAnswer> TriggerAnswers
    {
        get
        {
            var list = new List<AsmtFoldAnswer>();
            if (A.TriggerType is not null)
            {
                // FirstOrDefault rather than First, because a stored trigger can be missing from
                // TriggerOptions when the session holds no objectives; such a trigger is then left
                // out of the summary.
                var trigger = TriggerOptions.FirstOrDefault(t => TriggerSelected.Contains(t.Key));
                if (trigger is not null) list.Add(new AsmtFoldAnswer(trigger.Name, trigger.Note));
            }
            if (A.Priority is not null)
            {
                // The priority cards and keys cover the same four values, so First always finds
                // the picked card here.
                var priority = PriorityOptions.First(p => PrioritySelected.Contains(p.Key));
                list.Add(new AsmtFoldAnswer(priority.Name + " priority", priority.Note));
            }
            if (RaisedByGoal is { } goal) list.Add(new AsmtFoldAnswer("Raised by a goal", goal));
            if (!string.IsNullOrWhiteSpace(A.TriggerDetail))
                list.Add(new AsmtFoldAnswer("Trigger detail", A.TriggerDetail, true));
            // The person's words are trimmed and wrapped in curly quotes only for the summary; the
            // stored text is not changed.
            if (!string.IsNullOrWhiteSpace(A.PersonsOwnWords))
                list.Add(new AsmtFoldAnswer("What " + Session.FirstName + " says about this", "“" + A.PersonsOwnWords.Trim() + "”", true));
            return list;
        }
    }

    private IReadOnlyList<AsmtFoldAnswer> InvolvedAnswers
    {
        get
        {
            // The chosen card is always listed first; when the person was absent a second line
            // shows the reason or flags it as still required.
            var part = PartOptions.First(p => p.Key == PartKey);
            var list = new List<AsmtFoldAnswer> { new AsmtFoldAnswer(part.Name, part.Note) };
            if (NotPresent)
            {
                list.Add(new AsmtFoldAnswer("Why " + Session.FirstName + " was not present",
                    string.IsNullOrWhiteSpace(X.NotPresentReason) ? "Required — not written yet" : X.NotPresentReason, true));
            }
            return list;
        }
    }

    private IReadOnlyList<AsmtFoldAnswer> CapturedAnswers
    {
        get
        {
            var list = new List<AsmtFoldAnswer>();
            var self = VoiceSelf.Where(v => X.VoiceCapture.Contains(v.Key)).ToList();
            var other = VoiceOther.Where(v => X.VoiceCapture.Contains(v.Key)).ToList();
            // Each group gets its heading only when at least one of its cards is ticked, and cards
            // appear in list order rather than the order they were ticked.
            if (self.Count > 0)
            {
                list.Add(AsmtFoldAnswer.Heading("In their own voice"));
                list.AddRange(self.Select(v => new AsmtFoldAnswer(v.Name, v.Note)));
            }
            if (other.Count > 0)
            {
                list.Add(AsmtFoldAnswer.Heading("Through somebody else"));
                list.AddRange(other.Select(v => new AsmtFoldAnswer(v.Name, v.Note)));
            }
            // Follows the same NeedHelpers rule as CapturedBody, so the summary shows the helper
            // block exactly when the form does, and an empty helper list is flagged as required.
            if (NeedHelpers)
            {
                list.Add(AsmtFoldAnswer.Heading("Who helped them communicate"));
                if (X.Helpers.Count == 0) list.Add(new AsmtFoldAnswer("Nobody named yet", "Required"));
                foreach (var helper in X.Helpers)
                    list.Add(new AsmtFoldAnswer(helper.Name + " helped", HelperLine(helper)));
                if (!string.IsNullOrWhiteSpace(X.CommunicationHelp))
                    list.Add(new AsmtFoldAnswer("Which parts came from whom", X.CommunicationHelp, true));
            }
            return list;
        }
    }

    /// <summary>
    /// What needs saying before a fold can be closed, and why. The problem is null when it can.
    /// </summary>
    private (bool Ok, string? Problem) Required(string key)
    {
        // Only 'involved' and 'captured' have rules; every other fold can always be completed.
        switch (key)
        {
            case "involved":
                // Blocks the involved fold when the person was absent but no reason is written;
                // whitespace alone counts as nothing.
                if (NotPresent && string.IsNullOrWhiteSpace(X.NotPresentReason))
                    return (false, "Say why " + Session.FirstName + " was not present before moving on.");
                break;
            case "captured":
                // With no voice ticked the fold is blocked unless the person was absent; an absent
                // person with no ticks passes this check but still meets the helper checks below,
                // because absence alone makes NeedHelpers true.
                if (X.VoiceCapture.Count == 0 && !NotPresent) return (false, "Tick at least one way the voice was captured.");
                // These checks run in order, so the first unmet one is the message shown in the
                // fold's footer.
                if (NeedHelpers && X.Helpers.Count == 0) return (false, "Name who helped them communicate.");
                if (NeedHelpers && string.IsNullOrWhiteSpace(X.CommunicationHelp)) return (false, "Say which parts came from whom.");
                break;
        }
        return (true, null);
    }

    /// <summary>
    /// Runs the shared grammar check with this component's API client; DsGrammar receives this
    /// method as its Check callback.
    /// </summary>
    private Task<DsGrammarProposal> GrammarCheck(string text, string label) =>
        AsmtGrammarCheck.RunAsync(Api, text, label);

    // ---- Layout -----------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The page is an outer div tagged data-step="setup", a column inside it, a header with the
        // answered count, then one AsmtFold per fold.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pg");
        builder.AddAttribute(2, "data-step", "setup");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "col");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "hdr");
        builder.OpenElement(7, "u");
        // Shows DoneCount over the number of progression keys, for example "3 of 7 answered" on a
        // checkpoint.
        builder.AddContent(8, P.DoneCount);
        builder.AddContent(9, " of ");
        builder.AddContent(10, P.Keys.Count);
        builder.AddContent(11, " answered");
        builder.CloseElement();
        builder.CloseElement();

        foreach (var fold in Folds)
        {
            // Each iteration's key is captured by the OnOpen and OnComplete lambdas below, so
            // every fold opens and completes itself.
            var key = fold.Key;
            // The required rule is evaluated on every render, so CanComplete and the footer follow
            // the answers as they change.
            var (ok, problem) = Required(key);
            builder.OpenComponent<AsmtFold>(12);
            builder.AddComponentParameter(13, "Key", key);
            builder.AddComponentParameter(14, "Label", fold.Label);
            builder.AddComponentParameter(15, "IconKind", fold.Icon);
            builder.AddComponentParameter(16, "State", P.StateOf(key));
            builder.AddComponentParameter(17, "Ask", fold.Ask);
            builder.AddComponentParameter(18, "Answers", Answers(key));
            builder.AddComponentParameter(19, "OnOpen", EventCallback.Factory.Create(this, () => Open(key)));
            builder.AddComponentParameter(20, "OnComplete", EventCallback.Factory.Create(this, () => Complete(key)));
            // Read-only folds show "Next"; otherwise a fold already answered shows "Keep this
            // answer" and one not yet answered shows "Answered".
            builder.AddComponentParameter(21, "CompleteLabel", ReadOnly ? "Next" : P.IsDone(key) ? "Keep this answer" : "Answered");
            builder.AddComponentParameter(22, "CanComplete", ok);
            // A blocking problem replaces the usual footer, so the user sees what is missing
            // instead of what comes next.
            builder.AddComponentParameter(23, "FooterNote", problem ?? FooterNote(key));
            builder.AddComponentParameter(24, "HeaderActions", HeaderFor(key));
            builder.AddComponentParameter(25, "ChildContent", BodyFor(key));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Only the meetings and participants folds get header content, and only when editing is
    /// allowed; every other fold, and both of these in view-only mode, get null.
    /// </summary>
    private RenderFragment? HeaderFor(string key) => key switch
    {
        "meetings" when !ReadOnly => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "cnt");
            builder.AddContent(2, A.Meetings.Count);
            builder.CloseElement();
            // Adding passes null to the meeting flow, while editing a row passes its index as
            // text.
            AddLink(builder, 3, "Add a meeting", () => Session.RequestFlow("meeting", null));
        },
        "participants" when !ReadOnly => builder =>
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "cnt");
            // Adds one for the person the plan is for, who is always listed first but is not
            // stored in Participants.
            builder.AddContent(2, X.Participants.Count + 1);
            builder.CloseElement();
            AddLink(builder, 3, "Add a person", () => Session.RequestFlow("participant", null));
        },
        _ => null,
    };

    /// <summary>
    /// Any key without a body gets an empty span, so ChildContent is never null.
    /// </summary>
    private RenderFragment BodyFor(string key) => key switch
    {
        "trigger" => TriggerBody,
        "meetings" => MeetingsBody,
        "participants" => ParticipantsBody,
        "conducted" => ConductedBody,
        "involved" => InvolvedBody,
        "captured" => CapturedBody,
        "written" => WrittenBody,
        _ => builder => builder.AddMarkupContent(0, "<span></span>"),
    };

    private RenderFragment TriggerBody => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fld");
        builder.AddMarkupContent(2, "<span class=\"lbl\">What triggered it</span>");
        // Single-choice cards; the choices may be cut down to three when the session holds no
        // objectives.
        OptionCards(builder, 3, TriggerOptions, TriggerSelected, true, "What triggered it", PickTrigger);
        builder.CloseElement();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "two");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "fld");
        builder.AddMarkupContent(8, "<span class=\"lbl\">Priority</span>");
        OptionCards(builder, 9, PriorityOptions, PrioritySelected, true, "Priority", PickPriority);
        builder.CloseElement();
        // The goal notice appears only when the checkpoint carries a goal id.
        if (RaisedByGoal is { } goal)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "fld");
            builder.AddMarkupContent(12, "<span class=\"lbl\">Raised by a goal's alert</span>");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "raised");
            builder.AddContent(15, goal);
            builder.CloseElement();
            builder.AddMarkupContent(16, "<span class=\"mut\">Before you submit, this goal has to be updated or ended.</span>");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "fld");
        builder.AddMarkupContent(19, "<label class=\"lbl\" for=\"asmt-trigger-detail\">Trigger detail</label>");
        TextArea(builder, 20, "asmt-trigger-detail", "What happened, when, and who raised it.",
            A.TriggerDetail, v => A.TriggerDetail = v);
        // Trigger detail gets a grammar check, while the person's own words below get none,
        // matching the note that their spelling and grammar are left alone.
        Grammar(builder, 21, A.TriggerDetail, "Trigger detail");
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "fld");
        builder.OpenElement(24, "label");
        builder.AddAttribute(25, "class", "lbl");
        builder.AddAttribute(26, "for", "asmt-trigger-says");
        builder.AddContent(27, "What " + Session.FirstName + " says about this");
        builder.CloseElement();
        TextArea(builder, 28, "asmt-trigger-says", "In their own words, about the thing that triggered this checkpoint.",
            A.PersonsOwnWords, v => A.PersonsOwnWords = v);
        builder.AddMarkupContent(29, "<span class=\"mut\">Quoted as they said it. Spelling and grammar are left alone.</span>");
        builder.CloseElement();
    };

    private RenderFragment MeetingsBody => builder =>
    {
        // The empty-state message sits beside the loop, which simply renders nothing when there
        // are no meetings.
        if (A.Meetings.Count == 0)
            builder.AddMarkupContent(0, "<span class=\"mut\">No meetings recorded yet. Add each conversation this plan came out of.</span>");
        for (var i = 0; i < A.Meetings.Count; i++)
        {
            // The loop variable is copied because a for loop shares one i across iterations;
            // without the copy every edit button would send the final count.
            var index = i;
            // Rows follow the stored order, which is what the edit index refers to, while the
            // summary in Answers sorts by date instead.
            var meeting = A.Meetings[i];
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "rc");
            RecordText(builder, 3, MeetingName(meeting.MeetingType), ProfileFormat.Day(meeting.MeetingDate), meeting.Notes);
            if (!ReadOnly)
            {
                // Edit sends the row index as text to the meeting flow; remove passes the DTO
                // itself.
                RowActions(builder, 4,
                    "Edit this meeting", "Edit this meeting", () => Session.RequestFlow("meeting", index.ToString()),
                    "Remove this meeting", "Remove this meeting", () => RemoveMeeting(meeting));
            }
            builder.CloseElement();
        }
    };

    private RenderFragment ParticipantsBody => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rc");
        // The person the plan is for is always the first row and never gets edit or remove
        // actions.
        RecordText(builder, 2, A.ClientName, "The person this plan is for · always included", null);
        builder.CloseElement();
        for (var i = 0; i < X.Participants.Count; i++)
        {
            var index = i;
            var participant = X.Participants[i];
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rc");
            RecordText(builder, 5, participant.Name, participant.Relationship, null);
            if (!ReadOnly)
            {
                RowActions(builder, 6,
                    "Edit " + participant.Name, "Edit " + participant.Name, () => Session.RequestFlow("participant", index.ToString()),
                    "Remove " + participant.Name, "Remove " + participant.Name, () => RemoveParticipant(participant));
            }
            builder.CloseElement();
        }
    };

    private RenderFragment ConductedBody => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fld");
        builder.AddAttribute(2, "style", "max-width: 240px");
        builder.AddMarkupContent(3, "<label class=\"lbl\" for=\"asmt-held-on\">When it was held</label>");
        // The date field takes its value as text formatted yyyy-MM-dd, which SetHeldOn parses back
        // when it changes.
        builder.OpenComponent<DsDateField<string>>(4);
        builder.AddComponentParameter(5, "id", "asmt-held-on");
        builder.AddComponentParameter(6, "class", "inp");
        builder.AddComponentParameter(7, "readonly", ReadOnly);
        builder.AddComponentParameter(8, "Value", HeldOn.ToString("yyyy-MM-dd"));
        builder.AddComponentParameter(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetHeldOn));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "fld");
        builder.AddMarkupContent(12, "<span class=\"lbl\">How it was conducted</span>");
        OptionCards(builder, 13, ContactOptions, ContactSelected, true, "How it was conducted", PickContact);
        builder.CloseElement();
    };

    private RenderFragment InvolvedBody => builder =>
    {
        // The selected set always holds exactly one key, because every stored level maps to a
        // card.
        OptionCards(builder, 0, PartOptions, new[] { PartKey }, true, "How they were involved", PickPart);
        // Choosing 'absent' reveals the reason field that the involved fold's Required rule
        // checks.
        if (NotPresent)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "fld");
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", "lbl");
            builder.AddAttribute(5, "for", "asmt-why-absent");
            builder.AddContent(6, "Why was " + Session.FirstName + " not present? ");
            builder.AddMarkupContent(7, "<span class=\"req\">Required</span>");
            builder.CloseElement();
            TextArea(builder, 8, "asmt-why-absent", "What was tried, and why the assessment went ahead without them.",
                X.NotPresentReason, v => X.NotPresentReason = v);
            Grammar(builder, 9, X.NotPresentReason, "Why " + Session.FirstName + " was not present");
            builder.CloseElement();
        }
    };

    private RenderFragment WrittenBody => builder =>
    {
        builder.AddMarkupContent(0, "<span class=\"mut\">Everything Raldalio drafts in this assessment follows these: the write-up, a domain's draft, Draft with Raldalio on a goal, and About me's assist. Staff are always described from the outside. Anything in quotation marks stays word for word.</span>");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "wv-rows");
        // One row per part the session lists in VoiceParts; the same list drives the written
        // fold's summary.
        foreach (var part in Session.VoiceParts)
        {
            var voice = VoiceOf(part);
            // The id gives the segment control a label to point at through LabelledBy, one per
            // part.
            var labelId = $"asmt-wv-{part}";
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "wv-row");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "wv-name");
            builder.OpenElement(7, "b");
            builder.AddAttribute(8, "id", labelId);
            builder.AddContent(9, PlanWritingVoice.Name(part));
            builder.CloseElement();
            if (PlanWritingVoice.Hint(part) is { } hint)
            {
                builder.OpenElement(10, "span");
                builder.AddContent(11, hint);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenComponent<DsSegment>(12);
            builder.AddComponentParameter(13, "Options", VoiceOptions);
            builder.AddComponentParameter(14, "Value", voice);
            // Each row's callback captures its own part, so picking in one row changes only that
            // part's voice.
            builder.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string>(this, v => PickVoice(part, v)));
            builder.AddComponentParameter(16, "LabelledBy", labelId);
            builder.AddComponentParameter(17, "Disabled", ReadOnly);
            builder.AddComponentParameter(18, "Small", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(19, "<span class=\"mut\">Changing one later changes what is drafted from then on. Adjust's First person, Third person and Switch voice still change one field at a time.</span>");
    };

    private RenderFragment CapturedBody => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fld");
        builder.AddMarkupContent(2, "<span class=\"lbl\">In their own voice</span>");
        // Both card groups share X.VoiceCapture as their selection and ToggleVoice as their
        // handler, and neither is single-choice, so any mix of cards can be ticked.
        OptionCards(builder, 3, VoiceSelf, X.VoiceCapture, false, "In their own voice", ToggleVoice);
        builder.CloseElement();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "fld");
        builder.AddMarkupContent(6, "<span class=\"lbl\">Through somebody else</span>");
        OptionCards(builder, 7, VoiceOther, X.VoiceCapture, false, "Through somebody else", ToggleVoice);
        builder.CloseElement();

        // With no voice from somebody else and the person present, the helper fields stay hidden,
        // matching the captured fold's Required rule.
        if (!NeedHelpers) return;

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "fld");
        builder.OpenElement(10, "label");
        builder.AddAttribute(11, "class", "lbl");
        builder.AddAttribute(12, "for", "asmt-which-parts");
        builder.AddContent(13, "Which parts " + Session.FirstName + " spoke for themselves on, and which parts somebody else gave ");
        builder.AddMarkupContent(14, "<span class=\"req\">Required</span>");
        builder.CloseElement();
        TextArea(builder, 15, "asmt-which-parts",
            "Spoke for themselves about the flat and their money. Used picture cards for the choices. A brother gave the dates over the phone.",
            X.CommunicationHelp, v => X.CommunicationHelp = v);
        Grammar(builder, 16, X.CommunicationHelp, "Which parts came from whom");
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "fld");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "grh");
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "lbl");
        builder.AddContent(23, "Who helped " + Session.FirstName + " communicate ");
        builder.AddMarkupContent(24, "<span class=\"req\">Required</span>");
        builder.CloseElement();
        if (!ReadOnly)
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "gra");
            AddLink(builder, 27, "Add a person", () => Session.RequestFlow("helper", null));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "mut");
        // Explains why helpers are being asked for: either the ticked other-voice card or the
        // person's absence.
        builder.AddContent(30, HelperWhy);
        builder.CloseElement();
        if (X.Helpers.Count == 0)
            builder.AddMarkupContent(31, "<span class=\"mut\">Nobody named yet. Add a person picks from who took part, or names somebody new.</span>");
        for (var i = 0; i < X.Helpers.Count; i++)
        {
            // index is copied for the edit callback, while aide is declared inside the loop body,
            // so each remove callback keeps its own helper.
            var index = i;
            var aide = X.Helpers[i];
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "rc");
            RecordText(builder, 34, aide.Name, HelperLine(aide), aide.Note);
            if (!ReadOnly)
            {
                RowActions(builder, 35,
                    "Edit this person", "Edit " + aide.Name, () => Session.RequestFlow("helper", index.ToString()),
                    "Remove this person", "Remove " + aide.Name, () => RemoveHelper(aide));
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    // ---- Layout pieces ----------------------------------------------------

    private void OptionCards(RenderTreeBuilder builder, int sequence, IReadOnlyList<SetupOptionCards.Option> options,
        IReadOnlyCollection<string> selected, bool single, string label, Action<string> onToggle)
    {
        // A region starts its own sequence numbering, so this helper can number its frames from 0
        // and be called from any body with the caller's sequence.
        builder.OpenRegion(sequence);
        builder.OpenComponent<SetupOptionCards>(0);
        builder.AddComponentParameter(1, "Options", options);
        builder.AddComponentParameter(2, "Selected", selected);
        // Single is only added when true, so multi-choice groups leave the component's own default
        // in place.
        if (single) builder.AddComponentParameter(3, "Single", true);
        builder.AddComponentParameter(4, "Label", label);
        builder.AddComponentParameter(5, "ReadOnly", ReadOnly);
        builder.AddComponentParameter(6, "OnToggle", EventCallback.Factory.Create<string>(this, onToggle));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void TextArea(RenderTreeBuilder builder, int sequence, string id, string placeholder, string? value, Action<string?> set)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "textarea");
        builder.AddAttribute(1, "id", id);
        builder.AddAttribute(2, "class", "ta");
        builder.AddAttribute(3, "readonly", ReadOnly);
        builder.AddAttribute(4, "placeholder", placeholder);
        builder.AddAttribute(5, "value", value);
        // Every keystroke writes the text back through the setter and marks the session changed;
        // the value attribute only feeds the box when it renders.
        builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            set(e.Value?.ToString());
            Changed();
        }));
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void Grammar(RenderTreeBuilder builder, int sequence, string? value, string label)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DsGrammar>(0);
        builder.AddComponentParameter(1, "Value", value);
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "Disabled", ReadOnly);
        // The method group is cast to the delegate type because AddComponentParameter takes an
        // object and a bare method group has no type of its own.
        builder.AddComponentParameter(4, "Check", (Func<string, string, Task<DsGrammarProposal>>)GrammarCheck);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void RecordText(RenderTreeBuilder builder, int sequence, string? name, string? line, string? note)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "tx");
        builder.OpenElement(2, "b");
        builder.AddContent(3, name);
        builder.CloseElement();
        builder.OpenElement(4, "span");
        builder.AddContent(5, line);
        builder.CloseElement();
        // The italic note is rendered only when the note has text; a null name or line renders an
        // empty element.
        if (!string.IsNullOrEmpty(note))
        {
            builder.OpenElement(6, "i");
            builder.AddContent(7, note);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RowActions(RenderTreeBuilder builder, int sequence,
        string editTitle, string editLabel, Action onEdit,
        string removeTitle, string removeLabel, Action onRemove)
    {
        // Edit and remove buttons sit side by side in one span, each with its own title and
        // screen-reader label.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ac");
        IconButton(builder, 2, editTitle, editLabel, "pen", onEdit);
        IconButton(builder, 3, removeTitle, removeLabel, "bin", onRemove);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void IconButton(RenderTreeBuilder builder, int sequence, string title, string label, string kind, Action onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "pen");
        builder.AddAttribute(3, "title", title);
        builder.AddAttribute(4, "aria-label", label);
        // Creating the callback with this component as receiver makes Blazor re-render it after
        // the click handler runs.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        Glyph(builder, 6, kind, "13px", 1.6);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddLink(RenderTreeBuilder builder, int sequence, string text, Action onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "asmt-lk");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        // Header links use a slightly smaller, heavier plus glyph than the row buttons.
        Glyph(builder, 4, "plus", "12px", 1.8);
        builder.AddContent(5, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void Glyph(RenderTreeBuilder builder, int sequence, string kind, string size, double stroke)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<AsmtGlyph>(0);
        builder.AddComponentParameter(1, "Kind", kind);
        builder.AddComponentParameter(2, "Size", size);
        builder.AddComponentParameter(3, "Stroke", stroke);
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
