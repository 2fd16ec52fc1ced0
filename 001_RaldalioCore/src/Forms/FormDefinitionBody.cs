using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Forms;

/// <summary>One form's worth of definition: its sections, steps, outcomes and everything
/// else authored alongside them.</summary>
public sealed record FormDefinitionBody
{
    /// <summary>
    /// The init setters store the caller's list as is, so the record and the caller share one list.
    /// A with-expression copies only the reference, so the copy shares these lists too.
    /// </summary>
    private List<FormSectionDef> sections = [];

    private readonly List<FormStepDef> steps = [];

    private List<FormOutcomeDef> outcomes = [];

    private readonly List<FormSuggestionDef> suggestions = [];

    private readonly List<FormLinkDef> links = [];

    private FormLevelsDef? levels;

    private FormSettingsDef settings = new();

    /// <summary>
    /// This has no initializer, so it stays null unless an initializer sets Sending, even though
    /// the type is non-nullable.
    /// </summary>
    private readonly FormSendingDef sending;

    private List<FormMessageTemplateDef> templates = [];

    private readonly FormQuizDef? quiz;

    private readonly FormWeeksDef? weeks;

    private readonly List<FormNamedDef> named = [];

    private readonly FormSurveyDef? survey;

    /// <summary>
    /// The default comparer is ordinal and case-sensitive, so "Mood" and "mood" are two different
    /// scales.
    /// </summary>
    private readonly Dictionary<string, List<FormRatingDef>> scales = new();
    /// <summary>Sections in order.</summary>
    public List<FormSectionDef> Sections
    {
        // Record equality compares list and dictionary references, not their contents. Two bodies
        // with equal items in separate lists are not equal.
        get => this.sections;
        set
        {
            this.sections = value;
        }
    }

    /// <summary>Walkthrough steps, in order.</summary>
    public List<FormStepDef> Steps
    {
        get => this.steps;
        init
        {
            this.steps = value;
        }
    }

    /// <summary>Every way this form can come out the other end. Empty for a form that only
    /// collects answers.</summary>
    public List<FormOutcomeDef> Outcomes
    {
        get => this.outcomes;
        set
        {
            this.outcomes = value;
        }
    }

    public List<FormSuggestionDef> Suggestions
    {
        get => this.suggestions;
        init
        {
            this.suggestions = value;
        }
    }

    public List<FormLinkDef> Links
    {
        get => this.links;
        init
        {
            this.links = value;
        }
    }

    public FormLevelsDef? Levels
    {
        get => this.levels;
        set
        {
            this.levels = value;
        }
    }

    public FormSettingsDef Settings
    {
        get => this.settings;
        set
        {
            this.settings = value;
        }
    }

    public FormSendingDef Sending
    {
        get => this.sending;
        init
        {
            this.sending = value;
        }
    }

    public List<FormMessageTemplateDef> Templates
    {
        get => this.templates;
        set
        {
            this.templates = value;
        }
    }

    public FormQuizDef? Quiz
    {
        get => this.quiz;
        init
        {
            this.quiz = value;
        }
    }

    public FormWeeksDef? Weeks
    {
        get => this.weeks;
        init
        {
            this.weeks = value;
        }
    }

    public List<FormNamedDef> Named
    {
        get => this.named;
        init
        {
            this.named = value;
        }
    }

    public FormSurveyDef? Survey
    {
        get => this.survey;
        init
        {
            this.survey = value;
        }
    }

    /// <summary>Named rating scales, keyed by name.</summary>
    public Dictionary<string, List<FormRatingDef>> Scales
    {
        get => this.scales;
        init
        {
            this.scales = value;
        }
    }

    /// <summary>Every question on the form, in form order.</summary>
    public IEnumerable<FormFieldDef> AllFields() => this.Sections.SelectMany(s => s.Fields);

    /// <summary>Looks a question up by key.</summary>
    public FormFieldDef? Field(string key) => this.AllFields().FirstOrDefault(f => f.Key == key);

    /// <summary>Looks a walkthrough step up by key. <c>null</c> when the key is null or unknown.</summary>
    public FormStepDef? Step(string? key) => key is null ? null : this.Steps.FirstOrDefault(s => s.Key == key);

    /// <summary>Looks an outcome up by key.</summary>
    public FormOutcomeDef? Outcome(string? key) => key is null ? null : this.Outcomes.FirstOrDefault(o => o.Key == key);

    /// <summary>True when the form starts with an agreement.</summary>
    public bool IsHeld => this.Settings.Start == FormStart.Agreement;
}

/// <summary>One section of a form, owning its own list of questions.</summary>
public sealed record FormSectionDef
{
    public string Key { get; init; } = "";

    public string Title { get; init; } = "";

    public string? Sub { get; init; }

    public int? StoreId { get; init; }

    public string? Step { get; init; }

    public string? Week { get; init; }

    public List<int> RestrictedToPositionIds { get; init; } = [];

    public List<FormWho> ReadBy { get; init; } = [];

    /// <summary>
    /// Each section owns its questions. AllFields and Field see them only through Sections.
    /// </summary>
    public List<FormFieldDef> Fields { get; init; } = [];
}
