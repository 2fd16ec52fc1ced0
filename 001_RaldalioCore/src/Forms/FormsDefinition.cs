using System.Text.Json;
using System.Text.Json.Serialization;
using Raldalio.Core.Entities.Tenant.FormsEngine;

namespace Raldalio.Core.Forms;

/// <summary>The week structure of a form that is filled by the week.</summary>
public sealed record FormWeeksDef
{
    /// <summary>Seven days at a time.</summary>
    public int EveryDays { get; init; } = 7;
    /// <summary>
    /// The order matters: a week's number is its place in this list, counting from one, and that
    /// sets when it opens.
    /// </summary>
    public List<FormWeekDef> List { get; init; } = [];
}

public sealed record FormWeekDef
{
    /// <summary>
    /// Matched exactly against a section's Week and a record's WeekKey, so it must be unique on the
    /// form.
    /// </summary>
    public string Key { get; init; } = "";
    public string Name { get; init; } = "";
}

/// <summary>
/// A person the form's author is asked to name when they start it.
/// The key stands in for their details on the form and in who may fill it in.
/// </summary>
public sealed record FormNamedDef
{
    /// <summary>
    /// Matched exactly against a step's Who.Role when the step is done by a named person.
    /// </summary>
    public string Key { get; init; } = "";
    public string Label { get; init; } = "";
    public string? Help { get; init; }
}

/// <summary>What a form that is filled by the week means.</summary>
public static class FormWeeks
{
    /// <summary>
    /// The form as it is for one week. Sections that are not written for any week
    /// are on every week, the others only in the week they were written for.
    /// </summary>
    public static FormDefinitionBody ForWeek(FormDefinitionBody body, string? weekKey)
    {
        // A form not filled by the week, or a record with no week, keeps every section and step.
        if (body.Weeks == null || weekKey == null) {
            return body;
        }
        var sections = body.Sections
            .Where(s => s.Week == null || s.Week == weekKey)
            .ToList();
        // A step with no sections at all is always kept; a step whose sections all belong to other
        // weeks is dropped.
        var steps = body.Steps
            .Where(st => body.Sections.All(s => s.Step != st.Key) || sections.Any(s => s.Step == st.Key))
            .ToList();
        return body with { Sections = sections, Steps = steps };
    }

    /// <summary>The form as it is for this record.</summary>
    public static FormDefinitionBody For(this FormDefinitionBody design, FormRecord record) =>
        ForWeek(design, record.WeekKey);

    /// <summary>Which week number, of the weeks of this form, a week is.</summary>
    public static int NumberOf(FormDefinitionBody body, string? weekKey)
    {
        // An unknown or null week, or a form without weeks, gives 0 rather than an error.
        var i = body.Weeks?.List.FindIndex(w => w.Key == weekKey) ?? -1;
        // Numbers start at 1, so the first week opens on the day the form was started.
        return i < 0 ? 0 : i + 1;
    }

    /// <summary>When a week opens, counting from when the form was started.</summary>
    public static DateTime OpensOn(FormWeeksDef weeks, DateTime startsOn, int number) =>
        startsOn.Date.AddDays((number - 1) * Math.Max(1, weeks.EveryDays));

    /// <summary>When a week is due, the day before the next one opens.</summary>
    public static DateTime DueOn(FormWeeksDef weeks, DateTime startsOn, int number) =>
        OpensOn(weeks, startsOn, number + 1).AddDays(-1);

    /// <summary>
    /// These kinds point at a person tied to the record itself rather than to a role across the
    /// organisation.
    /// </summary>
    public static bool IsRecordPerson(FormWhoKind kind) =>
           kind == FormWhoKind.Subject
        || kind == FormWhoKind.ClientsTeamLeader
        || kind == FormWhoKind.Named;

    /// <summary>Things about the shape of a form that stop it working.</summary>
    public static IEnumerable<string> Problems(FormDefinitionBody body)
    {
        // Without weeks this list is empty, so any section written for a week is reported below.
        var weeks = body.Weeks?.List ?? [];
        if (body.Weeks is { } w) {
            if (weeks.Count == 0) {
                yield return "A form filled by the week needs at least one week.";
            }
            if (w.EveryDays < 1) {
                yield return "Weeks must open at least a day apart.";
            }
            if (weeks.GroupBy(x => x.Key).Any(g => g.Count() > 1)) {
                yield return "Two weeks share a key. Each week needs its own.";
            }
            // One message per unnamed week, so three unnamed weeks give the message three times.
            foreach (var x in weeks.Where(x => string.IsNullOrWhiteSpace(x.Name))) {
                yield return "Every week needs a name.";
            }
        }
        // Keys are compared exactly, so a difference in case counts as a week that is not on the
        // form.
        foreach (var s in body.Sections.Where(s => s.Week is { } k && weeks.All(x => x.Key != k))) {
            yield return $"The section {s.Title} belongs to a week that is not on this form.";
        }
        if (body.Named.GroupBy(n => n.Key).Any(g => g.Count() > 1)) {
            yield return "Two people asked for at the start share a key.";
        }
        foreach (var n in body.Named.Where(n => string.IsNullOrWhiteSpace(n.Label))) {
            yield return "Every person asked for at the start needs a name.";
        }
        // For a named step, Who.Role holds the key of a person asked for at the start.
        foreach (var step in body.Steps.Where(s => s.Who.Kind == FormWhoKind.Named
            && body.Named.All(n => n.Key != s.Who.Role))) {
            yield return $"The step {step.Name} is done by a person who is not asked for when the form is started.";
        }
    }
}
