using Raldalio.Core.Forms;

namespace Raldalio.Client.Forms.Designs;

/// <summary>
/// What each answer can be asked to be, and what it offers to common information.
/// </summary>
public static class FormFieldTraits
{
    /// <summary>A record a form fills in adds nothing about itself, and a person's name onto a visitor's form is not what a sign-in form is for.</summary>
    public static readonly IReadOnlyList<FormFieldKind> Offered =
    [
        FormFieldKind.ShortText, FormFieldKind.Textarea, FormFieldKind.Integer, FormFieldKind.Decimal,
        FormFieldKind.Date, FormFieldKind.Age, FormFieldKind.Email, FormFieldKind.Phone,
        FormFieldKind.RadioGroup, FormFieldKind.Select, FormFieldKind.Checkbox, FormFieldKind.YesNo,
        FormFieldKind.Table, FormFieldKind.FileUpload, FormFieldKind.Statement, FormFieldKind.Practice,
        FormFieldKind.Score
    ];

    /// <summary>
    /// What a survey offers besides what an answer can be asked to be. A survey is
    /// anonymous and asks opinions, so a parts-and-overall score fits its rows as well
    /// as an incident's.
    /// </summary>
    public static readonly IReadOnlyList<FormFieldKind> SurveyKinds = [.. Offered, FormFieldKind.Score];

    /// <summary>What a list can be one grid of together; a table cannot be a row of another table.</summary>
    public static readonly IReadOnlyList<FormFieldKind> Columns =
    [
        FormFieldKind.ShortText, FormFieldKind.Textarea, FormFieldKind.Integer, FormFieldKind.Decimal,
        FormFieldKind.Date, FormFieldKind.Age, FormFieldKind.Email, FormFieldKind.Phone,
        FormFieldKind.YesNo, FormFieldKind.RadioGroup, FormFieldKind.Select
    ];

    /// <summary>Two answers share a page row at the half size only where there are not many to tell.</summary>
    public static bool Halfable(FormFieldKind k) =>
        k is FormFieldKind.ShortText or FormFieldKind.Integer or FormFieldKind.Decimal
            or FormFieldKind.Date or FormFieldKind.Time or FormFieldKind.Age or FormFieldKind.Email or FormFieldKind.Phone
            or FormFieldKind.YesNo or FormFieldKind.Select or FormFieldKind.Checkbox;

    /// <summary>What a picker is asked to pick from — the host's list or its own.</summary>
    public static bool HasOptions(FormFieldKind k) => k is FormFieldKind.Select or FormFieldKind.RadioGroup;

    /// <summary>What counts as too few or too many characters.</summary>
    public static bool IsText(FormFieldKind k) => k is FormFieldKind.ShortText or FormFieldKind.Textarea;

    /// <summary>How small or large a number may be, in whole numbers or to two places.</summary>
    public static bool NumberLimits(FormFieldKind k) => k is FormFieldKind.Integer or FormFieldKind.Decimal;

    /// <summary>What can be held to a range of dates.</summary>
    public static bool DateLimits(FormFieldKind k) => k is FormFieldKind.Date or FormFieldKind.Age;

    /// <summary>How many can be picked, attached or added as rows.</summary>
    public static bool CountLimits(FormFieldKind k) => k is FormFieldKind.RadioGroup or FormFieldKind.Table or FormFieldKind.FileUpload;

    /// <summary>Named for what the rows are, so nobody wonders whose count this is.</summary>
    public static string CountHead(FormFieldKind k) => k switch
    {
        FormFieldKind.RadioGroup => "How many can be picked",
        FormFieldKind.FileUpload => "How many files",
        _ => "How many rows"
    };

    /// <summary>The answers another answer's rule can boil down to: a picker's choices or a yes-or-no's two.</summary>
    public static bool CanDriveRule(FormFieldDef f) => !f.Off && f.Kind is FormFieldKind.Select or FormFieldKind.YesNo or FormFieldKind.RadioGroup;

    /// <summary>The answers a rule can be written against: a picker's choices, or a yes-or-no's two.</summary>
    public static IReadOnlyList<(string Key, string Label)> RuleValues(FormFieldDef f) =>
        f.Kind == FormFieldKind.YesNo ? [("yes", "Yes"), ("no", "No")] : f.Options.Select(o => (o.Key, o.Label)).ToList();

    /// <summary>
    /// What can be put into a pipe with what it was piped from.
    /// </summary>
    public static bool Fits(FormFieldDef from, FormFieldDef into) =>
        from.Kind == into.Kind
            || (IsText(into.Kind) && from.Kind is FormFieldKind.ShortText or FormFieldKind.Textarea
                or FormFieldKind.Date or FormFieldKind.Time or FormFieldKind.Age
                or FormFieldKind.Email or FormFieldKind.Phone or FormFieldKind.Select
                or FormFieldKind.Checkbox)
            || (from.Kind == FormFieldKind.Age && into.Kind is FormFieldKind.Date or FormFieldKind.Time);

    /// <summary>Whether the row is one a person's answers are FOR, so the words asking after the page being about them apply.</summary>
    public static bool Answers(FormFieldDef f) => f.Kind is not (FormFieldKind.Counter or FormFieldKind.Signature or FormFieldKind.Statement or FormFieldKind.Score);

    /// <summary>
    /// What the designer offers a section to hold. A held incident form is offered the
    /// risk matrix alone; a survey is offered its own kinds.
    /// </summary>
    public static IReadOnlyList<FormFieldKind> OfferedOn(FormDefinitionBody body) =>
        body.IsHeld
            ? [FormFieldKind.RiskMatrix]
            : [.. (SurveyRules.IsSurvey(body) ? SurveyKinds : Offered).Distinct()];

    /// <summary>Whether a row can carry rules — a quiz, a risk matrix, a statement and a score cannot.</summary>
    public static bool HasRules(FormFieldKind k) => k is not (FormFieldKind.Quiz
        or FormFieldKind.RiskMatrix or FormFieldKind.Statement or FormFieldKind.Score);

    /// <summary>Whether the designer must not let a row of this kind be changed to another.</summary>
    public static bool KindFixed(FormFieldKind k) => k is FormFieldKind.Practice or FormFieldKind.Score;
}
