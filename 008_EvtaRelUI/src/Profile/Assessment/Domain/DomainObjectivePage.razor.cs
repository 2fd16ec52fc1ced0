using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;
using EvtaRel.UI.Profile.Assessment.Controls;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// The whole page for one support need or goal on the assessment, reached from
/// the domain's list: what it says, its routines and the alerts that raise a
/// checkpoint on it, one collapsible section after another.
/// </summary>
public partial class DomainObjectivePage
{
    [Parameter, EditorRequired] public required AssessmentSession Session { get; set; }

    /// <summary>The record being reviewed, straight off the session.</summary>
    private PlanAssessmentObjectiveDto? Objective =>
        Session.Objective(Session.Place.ItemKey);

    /// <summary>Every scale the page renders, read once instead of once per pill.</summary>
    private static readonly List<string> LevelKeys =
        DomainVocab.Levels.Select(l => l.Value.ToString()).ToList();
    /// <summary>
    /// ToDictionary throws on a repeated key when the type initialises, so each level and each
    /// cadence must be distinct.
    /// </summary>
    private static readonly Dictionary<string, string> LevelLabels =
        DomainVocab.Levels.ToDictionary(l => l.Value.ToString(), l => l.Label);
    private static readonly Dictionary<string, string> LevelNotes =
        DomainVocab.Levels.ToDictionary(l => l.Value.ToString(), l => l.Hint);
    private static readonly List<string> CadenceKeys =
        DomainVocab.Cadences.Select(c => c.Months.ToString()).ToList();
    private static readonly Dictionary<string, string> CadenceLabels =
        DomainVocab.Cadences.ToDictionary(c => c.Months.ToString(), c => c.Label);
    private static readonly Dictionary<string, string> CadenceNotes =
        DomainVocab.Cadences.ToDictionary(c => c.Months.ToString(), c => c.Hint);

    /// <summary>One collapsible part of the record.</summary>
    private sealed record Section(string Key, string Label, string Icon, bool Has, string Ask,
        IReadOnlyList<AsmtFoldAnswer> Answers, bool Fill);

    /// <summary>One alert signal: On for this record, and where its number sits.</summary>
    private sealed record AlertRow(string Name, bool On, string? Unit, int? Threshold, int Max,
        Action Flip, Action<int?> SetThreshold);

    /// <summary>
    /// The sequence numbers are fixed literals, so the diff sees the same component on every
    /// render; keep them constant and increasing.
    /// </summary>
    private static RenderFragment Glyph(string kind) => builder =>
    {
        builder.OpenComponent<DomainGlyph>(0);
        builder.AddComponentParameter(1, "Kind", kind);
        builder.AddComponentParameter(2, "Size", "15px");
        builder.CloseComponent();
    };

    private (List<string> Options, Dictionary<string, string> Notes) AreaOptions(
        PlanAssessmentDomainDto domain) => DomainVocab.Areas(Session.Assessment, domain);

    /// <summary>
    /// Clearing ItemKey and SubKey stops the list page from reopening this record or one of its
    /// routines.
    /// </summary>
    private void Back() =>
        Session.GoTo(Session.Place with { Page = DomainPage.List, ItemKey = null, SubKey = null });

    /// <summary>
    /// This returns a Task so it can share the OnComplete delegate with SaveAsync.
    /// </summary>
    private Task Open(PlanAssessmentObjectiveDto o, string section)
    {
        DomainVocab.SetOpenSection(Session, o.Key, section);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The numbered sections, in the order the record reads down.
    /// </summary>
    private List<Section> Sections(PlanAssessmentObjectiveDto o, bool isNeed, bool isNew)
    {
        DomainVocab.Peek(Session, o.Key);
        var noun = isNeed ? "support need" : "goal";
        var list = new List<Section>();

        var statement = !string.IsNullOrWhiteSpace(o.Statement);
        var what = new List<AsmtFoldAnswer>();
        if (!string.IsNullOrWhiteSpace(o.Category))
        {
            what.Add(new(o.Category!, "Area"));
        }
        // The support level is listed only once a statement exists. This stops the level's stored
        // default from reading as an answer on an empty record.
        if (statement)
        {
            var word = DomainVocab.LevelLabel(o.SupportLevel);
            if (word != null)
            {
                what.Add(new(word, "Support level"));
            }
        }
        // A review interval with no label adds no line.
        var cadence = DomainVocab.CadenceLabel(o.ReviewCadenceMonths);
        if (cadence != null)
        {
            what.Add(new("Review every " + cadence, null));
        }
        foreach (var (label, text) in new[]
        {
            ("Where we are", o.WhereWeAre),
            ("What staff do", o.WhatStaffDo),
            ("Safeguards", o.Safeguards)
        })
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                what.Add(AsmtFoldAnswer.Heading(label));
                what.Add(new(text!, null, Muted: true));
            }
        }
        list.Add(new(
            isNeed ? "need" : "goal",
            isNeed ? "The support need" : "The goal",
            isNeed ? "people" : "flag",
            statement,
            "Nothing written about this " + noun + " yet",
            what,
            true));

        list.Add(new(
            "rout",
            "Routines",
            "time",
            o.Routines.Count > 0,
            isNeed ? "A support need needs at least one routine" : "No routines on this goal",
            o.Routines.Select(r =>
            {
                // A blank task name reads "New routine", the same as in the routine list on the
                // page.
                var name = string.IsNullOrWhiteSpace(r.TaskName) ? "New routine" : r.TaskName!;
                return new AsmtFoldAnswer(name,
                    DomainVocab.PriorityLead(r.Priority) + DomainVocab.WhenLabel(r.PreferredTime, r.PreferredTimeUntil)
                    + " · " + DomainVocab.DaysLabel(r.Days));
            }).ToList(),
            false));

        // Only switched-on alerts are summarised. For example, Stalled goal with a threshold of 8
        // reads "8 weeks"; with a blank threshold it reads "On".
        var alerts = Alerts(o).Where(a => a.On).ToList();
        list.Add(new(
            "alert",
            "Alerts",
            "well",
            alerts.Count > 0,
            "No alerts set on this " + noun,
            alerts.Select(a =>
            {
                string right;
                if (a.Threshold is { } n)
                {
                    right = $"{n} {a.Unit}";
                }
                else
                {
                    right = "On";
                }
                return new AsmtFoldAnswer(a.Name, right);
            }).ToList(),
            false));
        return list;
    }

    /// <summary>
    /// The section that opens on this record: the one last opened, else the first
    /// section with nothing in it, else the first.
    /// </summary>
    private string OpenKey(PlanAssessmentObjectiveDto o, List<Section> sections)
    {
        // Sections always builds three entries, so sections[0] exists. For example, if the
        // statement is written but there are no routines, the fallback is "rout".
        var fallback = (sections.FirstOrDefault(s => !s.Has) ?? sections[0]).Key;
        var open = DomainVocab.OpenSection(Session, o.Key);
        // A remembered section this record does not have goes back to the default.
        if (open != null && sections.All(s => s.Key != open))
        {
            DomainVocab.SetOpenSection(Session, o.Key, fallback);
        }
        return DomainVocab.OpenSectionOr(Session, o.Key, fallback);
    }

    private void Edit(PlanAssessmentObjectiveDto o, Action apply)
    {
        if (Session.IsViewOnly)
        {
            return;
        }
        // Returning before apply() means a view-only session never changes the record and never
        // marks it edited or changed.
        apply();
        // A record already on the plan notes that it was edited; one new within
        // this assessment has nothing on record to correct.
        if (!o.IsNew && o.ObjectiveId.HasValue)
        {
            var extras = Session.ObjectiveExtras(o.Key);
            // "edited" is added at most once, however many edits follow.
            if (!extras.Recorded.Contains("edited"))
            {
                extras.Recorded.Add("edited");
            }
            DomainVocab.ApplyDecision(Session, o);
        }
        Session.MarkChanged();
    }

    /// <summary>
    /// The routine not written yet, or a new one; adding a new one counts as an
    /// edit of the record.
    /// </summary>
    private void AddRoutine(PlanAssessmentObjectiveDto o)
    {
        var (index, fresh) = RoutineWalk.NewOrBlank(o);
        if (fresh)
        {
            // The empty action makes a fresh routine count as an edit of the record without
            // touching any field. Reopening the blank routine that already exists does not count.
            Edit(o, () => { });
        }
        OpenRoutine(o, index);
    }

    /// <summary>
    /// A routine on its own page, somewhere to go back from.
    /// </summary>
    private void OpenRoutine(PlanAssessmentObjectiveDto o, int index) =>
        Session.GoTo(Session.Place with
        {
            Page = DomainPage.Routine,
            ItemKey = o.Key,
            SubKey = index.ToString()
        });

    /// <summary>
    /// Only the alerts that mean anything here: a support need carries the risk
    /// concern alone.
    /// </summary>
    private static List<AlertRow> Alerts(PlanAssessmentObjectiveDto o)
    {
        // Risk concern has no threshold: Unit and Threshold are null, Max is 0 and SetThreshold
        // does nothing. Because Unit is null, the page shows On/Off and never a number box. The
        // same row is shared by both lists.
        AlertRow Risk() => new("Risk concern", o.AlertRiskConcernEnabled, null, null, 0,
            () => o.AlertRiskConcernEnabled = !o.AlertRiskConcernEnabled, _ => { });

        // A support need returns only Risk concern. Its other alert flags are left as they are and
        // are not shown.
        if (o.ObjectiveType == MyPlanObjectiveType.NeedForSupport)
        {
            return [Risk()];
        }
        return
        [
            new("Repeated barriers", o.AlertBarrierEnabled, "barriers", o.AlertBarrierThreshold, 50,
                () => o.AlertBarrierEnabled = !o.AlertBarrierEnabled, t => o.AlertBarrierThreshold = t),
            new("No journals", o.AlertNoJournalsEnabled, "weeks", o.AlertNoJournalsWeeks, 52,
                () => o.AlertNoJournalsEnabled = !o.AlertNoJournalsEnabled, t => o.AlertNoJournalsWeeks = t),
            Risk(),
            new("Stalled goal", o.AlertStalledEnabled, "weeks", o.AlertStalledWeeks, 52,
                () => o.AlertStalledEnabled = !o.AlertStalledEnabled, t => o.AlertStalledWeeks = t),
            new("Consistency drop", o.AlertConsistencyEnabled, "% drop", o.AlertConsistencyDropPercent, 100,
                () => o.AlertConsistencyEnabled = !o.AlertConsistencyEnabled, t => o.AlertConsistencyDropPercent = t),
            new("No evidence", o.AlertNoEvidenceEnabled, null, null, 0,
                () => o.AlertNoEvidenceEnabled = !o.AlertNoEvidenceEnabled, _ => { })
        ];
    }
}
