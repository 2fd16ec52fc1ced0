using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms.Designs.Tabs;

// The whole Levels tab: the levels of this form's scale, and for each answer of the source
// question, the lowest level it brings this scale to.
public partial class FeLevelsTab
{
    /// The shared design context.
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

    private FormDraftEditor Ed => Ctx.Ed;

    // Every edit goes through here, so the preview redraws beside the change that made it.
    private void Change(Action edit)
    {
        // The edit runs before Changed, so the preview reads the new state.
        edit();
        Ctx.Changed();
    }

    /// The question whose answers set the lowest levels: the one the scale points at, otherwise the
    /// first yes-or-no question on the form.
    private FormFieldDef? Source(FormFieldDef scale)
    {
        var rule = scale.Minimums;
        return rule is null
            ? Ed.Body.AllFields().FirstOrDefault(f => f.Kind == FormFieldKind.YesNo && f.OptionsList is null && !f.Off)
            : Ed.Body.Field(rule.Field);
    }

    private void AddLevel() => Change(() => Ed.AddLevel("New level"));

    private void SetPair(FormFieldDef scale, int at, FormScaleMinimum pair) => Change(
        () => Ed.SetScale(f => f with
        {
            Minimums = f.Minimums! with
            {
                // The pair at position at is replaced and the rest kept in order; the scale must
                // already have a minimums rule, since SetPair is only reached from a listed pair.
                Pairs = f.Minimums!.Pairs.Select((p, i) => i == at ? pair : p).ToList()
            }
        }));

    private void RemovePair(FormFieldDef scale, int at) => Change(
        () => Ed.SetScale(f => f with
        {
            Minimums = f.Minimums! with
            {
                // Removing by position leaves the rule in place even when no pairs remain, so the
                // source question stays fixed.
                Pairs = f.Minimums!.Pairs.Where((_, i) => i != at).ToList()
            }
        }));

    // A newly picked answer starts on the top level.
    private void AddPair(FormFieldDef scale, FormFieldDef source, string? option)
    {
        // An empty pick is the placeholder option, and with no levels there is nothing to start an
        // answer on.
        if (string.IsNullOrEmpty(option) || scale.ScaleLevels.Count == 0) return;
        // The last level in the list counts as the top, so an answer with two levels keyed a and b
        // starts on b.
        var top = scale.ScaleLevels[^1].Key;
        Change(() => Ed.SetScale(f => f with
        {
            Minimums = f.Minimums is null
                ? new FormScaleMinimums(source.Key, [new FormScaleMinimum(option, top)])
                : f.Minimums with { Pairs = [.. f.Minimums.Pairs, new FormScaleMinimum(option, top)] }
        }));
    }
}
