/*
 * Reads back each consequence row as a headline, an optional detail line and a severity chip, and
 * adds an injury list for staff-hurt rows. FormConsequences supplies each row's kind, level and
 * headline. Scale finds the severity field in Body, so a level key can be shown by its label and
 * marked as serious. Meta and Injury turn raw answers into words through Words.
 */
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The things a report says happened - an incident, an injury, damage, or money
/// taken - read back, each with its severity.
/// </summary>
public class FormCausedRead : ComponentBase
{
    /// <summary>
    /// Each entry of Value.Rows is one consequence: a dictionary of its answers, keyed by field
    /// name.
    /// </summary>
    [Parameter, EditorRequired] public FormValue Value { get; set; } = new();
    [Parameter, EditorRequired] public FormDefinitionBody Body { get; set; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fm-cz");
        foreach (var row in Value.Rows)
        {
            var level = FormConsequences.LevelOf(row);
            // When no scale level matches, the raw key shows. When the row has no level, the
            // result is null, and the chip reads "Not graded".
            var levelName = Scale?.ScaleLevels.FirstOrDefault(l => l.Key == level)?.Name ?? level;

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fm-czr");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "fm-czh");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "fm-czw");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "fm-czt");
            builder.AddContent(10, FormConsequences.Headline(row));
            builder.CloseElement();
            // Meta returns an empty string for any row that is not damage, so this check skips the
            // span instead of rendering an empty one.
            var meta = Meta(row);
            if (!string.IsNullOrEmpty(meta))
            {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "fm-k");
                builder.AddContent(13, meta);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenComponent<DsChip>(15);
            builder.AddComponentParameter(16, "Label", levelName ?? "Not graded");
            // The tone is bad only when the scale marks this level as serious; an unknown or
            // missing level stays neutral.
            builder.AddComponentParameter(17, "Tone", Serious(level) ? "bad" : "neutral");
            builder.CloseComponent();
            builder.CloseElement();

            // A redacted staff-hurt row keeps only its headline and chip.
            if (FormConsequences.KindOf(row) == "staff-hurt" && !Redacted(row))
            {
                builder.OpenElement(18, "dl");
                builder.AddAttribute(19, "class", "fm-czd");
                foreach (var (label, value) in Injury(row))
                {
                    builder.OpenElement(20, "dt");
                    builder.AddContent(21, label);
                    builder.CloseElement();
                    builder.OpenElement(23, "dd");
                    builder.AddContent(24, value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>The severity scale, so a level reads as its label and not its key.</summary>
    private FormFieldDef? Scale => Body.Levels is null ? null : Body.Field(Body.Levels.Field);

    /// <summary>
    /// This is false for a null level, when the form has no scale, or when no scale level has this
    /// key.
    /// </summary>
    private bool Serious(string? level) =>
        level is not null && (Scale?.ScaleLevels.FirstOrDefault(l => l.Key == level)?.Serious ?? false);

    /// <summary>
    /// Only a Flag equal to true hides the details; false or an unset flag leaves them shown.
    /// </summary>
    private static bool Redacted(Dictionary<string, FormValue> row) =>
        row.TryGetValue("redacted", out var v) && v.Flag == true;

    /// <summary>A single-choice answer, as its label.</summary>
    private static string? Words(Dictionary<string, FormValue> row, string key, IReadOnlyList<FormOptionDef>? options = null)
    {
        // A missing or empty answer gives null, which Injury uses to drop the line and Meta uses
        // to leave out the owner.
        if (!row.TryGetValue(key, out var v) || v.IsEmpty) return null;
        // Each key maps to its option label when options are given. Otherwise yes and no are
        // capitalised and any other key shows as it stands.
        if (v.Keys.Count > 0)
        {
            return string.Join(" · ", v.Keys.Select(k =>
                options?.FirstOrDefault(o => o.Key == k)?.Label
                ?? k switch { "yes" => "Yes", "no" => "No", _ => k }));
        }
        // Uses invariant culture and at most two decimals: 2.5 reads "2.5", 3 reads "3", and 1.234
        // reads "1.23".
        if (v.Number is { } n) return n.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        if (v.Date is { } d) return FormRecordWords.Day(d);
        return v.Text;
    }

    /// <summary>
    /// One line under the headline, joining what the two optional fields add:
    /// whose it was, and what it cost. Empty when a row has neither, so
    /// the line does not render at all.
    /// </summary>
    private static string? Meta(Dictionary<string, FormValue> row)
    {
        if (FormConsequences.KindOf(row) != "damage") return "";
        var parts = new List<string>();
        if (Words(row, "whose", FormConsequences.Owners) is { } who) parts.Add(who);
        // The cost is rounded to whole units with thousands separators, so 1200 gives "about
        // $1,200". After an owner, the line reads "owner · about $1,200".
        if (row.TryGetValue("cost", out var cost) && cost.Number is { } c)
            parts.Add("about " + c.ToString("$#,0", System.Globalization.CultureInfo.InvariantCulture));
        return string.Join(" · ", parts);
    }

    private static IEnumerable<(string Label, string Value)> Injury(Dictionary<string, FormValue> row)
    {
        var pairs = new (string, string?)[]
        {
            ("Where on the body", Words(row, "inj_where", FormConsequences.BodyParts)),
            ("What the injury was", Words(row, "inj_nature", FormConsequences.Injuries)),
            ("Reported to a manager", Words(row, "inj_reported")),
            ("An ACC claim", Words(row, "inj_acc")),
            ("Days off work", Words(row, "inj_lost")),
            ("Treatment", Words(row, "inj_treatment")),
        };
        // Unanswered questions are dropped; the rest keep the order of the array above.
        return pairs.Where(x => x.Item2 is not null).Select(x => (x.Item1, x.Item2!));
    }
}
