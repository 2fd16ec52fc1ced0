using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Forms.Designs.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Tabs;

/// <summary>One level of the scale field. The block holds the level's name, what counts as it,
/// and whether it is serious. For each step it holds whether the step runs at this level, who
/// acts and how long that person has before the step is overdue. It also holds who is told, and
/// whether the level shows as urgent. A level that is already in use on filed forms can only be
/// taken off new forms, not removed.</summary>
public class FeLevelBlock : ComponentBase
{
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;
    [Parameter, EditorRequired] public int Index { get; set; }

    private FormDraftEditor Ed => Ctx.Ed;

    /// <summary>The level at this block's index in the scale field, or null when there is no
    /// scale field or no level at that index.</summary>
    private FormLevelDef? Level
    {
        get
        {
            var f = Ed.LevelField();
            // Index can point past the end once a level is removed. In that case this returns
            // null, and the block renders nothing.
            return f == null ? null : f.ScaleLevels.ElementAtOrDefault(Index);
        }
    }

    private static readonly IReadOnlyList<(string, string)> RunOptions =
        [(Runs, "Runs"), ("skip", "Skipped")];
    private static readonly IReadOnlyList<(string, string)> UrgentOptions =
        [(Urgent, "Urgent"), ("normal", "Normal")];
    /// <summary>
    /// Runs and Urgent are the stored option keys. The segment values are compared against them.
    /// </summary>
    private const string Runs = "runs", Urgent = "urgent";

    /// <summary>The unit each step's due time is shown and typed in, once it has been chosen.
    /// The stored value is always whole hours. The choice is kept for the life of the block.</summary>
    private readonly Dictionary<string, string> _units = [];

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var level = Level;
        if (level == null) return;
        var t = Ed.Timing(level.Key);
        // Steps marked System have no clock, so they get no row here. The indexes below count only
        // the steps that do, so "first" means the first step that is not a system step.
        var clocks = Ed.Body.Steps.Where(s => !s.System).ToList();

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fd-lv");
        __builder.AddAttribute(2, "data-off", level.Off ? "1" : "0");
        __builder.AddAttribute(3, "role", "group");
        __builder.AddAttribute(4, "aria-label", level.Name);

        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "fd-lvh");

        __builder.OpenElement(7, "input");
        __builder.AddAttribute(8, "class", "fd-in");
        __builder.AddAttribute(9, "aria-label", "Level name");
        __builder.AddAttribute(10, "value", level.Name);
        // The event captures the level as it was at render, and "with" copies it, so any field
        // changed elsewhere since then is overwritten. A null value leaves the name as it is.
        __builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => SetLevel(level with { Name = e.Value?.ToString() ?? level.Name })));
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\n        ");

        __builder.OpenElement(13, "input");
        __builder.AddAttribute(14, "class", "fd-in");
        __builder.AddAttribute(15, "aria-label", "What counts as " + level.Name);
        __builder.AddAttribute(16, "placeholder", "What counts");
        __builder.AddAttribute(17, "value", level.Note);
        // A null value here clears the note, unlike the name, which is kept.
        __builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => SetLevel(level with { Note = e.Value?.ToString() })));
        __builder.CloseElement();
        __builder.AddMarkupContent(19, "\n        ");

        __builder.OpenComponent<EvtaRel.UI.Components.DsInputCheckbox>(20);
        __builder.AddComponentParameter(21, "Label", "Counts as serious");
        __builder.AddComponentParameter(22, "Checked", level.Serious);
        __builder.AddComponentParameter(23, "CheckedChanged", EventCallback.Factory.Create<bool>(this,
            v => SetLevel(level with { Serious = v })));
        __builder.CloseComponent();

        // A level already used on filed forms cannot be removed. It can only be switched off or on
        // for new forms.
        if (Ed.LevelIsFiled(level.Key))
        {
            __builder.OpenElement(24, "button");
            __builder.AddAttribute(25, "type", "button");
            __builder.AddAttribute(26, "class", "fd-tbtn");
            __builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => SetLevel(level with { Off = !level.Off })));
            __builder.AddContent(28, level.Off ? "Put back on new forms" : "Take off new forms");
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(29, "button");
            __builder.AddAttribute(30, "type", "button");
            __builder.AddAttribute(31, "class", "fd-tbtn");
            __builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Change(() => Ed.RemoveLevel(level.Key))));
            __builder.AddContent(33, "Remove");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(34, "\n    ");

        __builder.OpenElement(35, "div");
        __builder.AddAttribute(36, "class", "fd-lvt");
        for (var i = 0; i < clocks.Count; i++)
        {
            var st = clocks[i];
            var firstClock = i == 0;
            // The first step that has a clock always runs, whatever is in the skips. It has no run
            // or skip control, so the level always has a starting step.
            var running = firstClock || !t.Skips.Contains(st.Key);
            // This is the step whose approval closes this one when it is skipped. It is only shown
            // in that case.
            var up = PreviousRunning(clocks, i, t);
            var at = st.Name + " at " + level.Name;

            __builder.OpenElement(37, "span");
            __builder.AddAttribute(38, "class", "fd-cell fd-lvstep");
            __builder.OpenElement(39, "span");
            __builder.AddAttribute(40, "class", "fd-k");
            __builder.AddContent(41, st.Name);
            __builder.CloseElement();

            if (!firstClock)
            {
                __builder.OpenComponent<FdSeg>(42);
                __builder.AddComponentParameter(43, "Label", at);
                __builder.AddComponentParameter(44, "Options", RunOptions);
                __builder.AddComponentParameter(45, "Value", running ? Runs : "skip");
                __builder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<string>(this,
                    v => SetRuns(t, st, v == Runs)));
                __builder.CloseComponent();
            }

            if (running)
            {
                __builder.OpenComponent<FdWho>(47);
                __builder.AddComponentParameter(48, "Label", at + ", who acts");
                __builder.AddComponentParameter(49, "Positions", Ctx.Positions);
                __builder.AddComponentParameter(50, "Tiers", Ctx.Tiers);
                __builder.AddComponentParameter(51, "AllowNone", true);
                __builder.AddComponentParameter(52, "NoneLabel", "As the step says");
                __builder.AddComponentParameter(53, "IsNone", !t.Actors.ContainsKey(st.Key));
                // With no override for this level, the step's own actor is shown, with IsNone
                // marking that nothing has been set.
                __builder.AddComponentParameter(54, "Value", t.Actors.TryGetValue(st.Key, out var actor) ? actor : st.Who);
                __builder.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<FormWho>(this,
                    who => SetActor(t, st, who)));
                __builder.CloseComponent();
                __builder.AddMarkupContent(56, "\n                    ");

                __builder.OpenElement(57, "span");
                __builder.AddAttribute(58, "class", "fd-nrow");

                __builder.OpenElement(59, "input");
                __builder.AddAttribute(60, "class", "fd-in fd-in-num");
                __builder.AddAttribute(61, "type", "number");
                __builder.AddAttribute(62, "min", "1");
                __builder.AddAttribute(63, "aria-label", at + ", due");
                // Every element in the loop reuses the same sequence numbers. This is needed
                // because the builder's diffing is based on the source position, not on the step.
                __builder.AddAttribute(64, "value", DueNumber(t, st));
                __builder.AddAttribute(65, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => SetDue(t, st, e.Value?.ToString(), UnitOf(t, st))));
                __builder.CloseElement();
                __builder.AddMarkupContent(66, "\n                        ");

                __builder.OpenElement(67, "select");
                __builder.AddAttribute(68, "class", "fd-in fd-in-unit");
                __builder.AddAttribute(69, "aria-label", at + ", due in");
                __builder.AddAttribute(70, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => SetUnit(t, st, e.Value?.ToString())));
                __builder.OpenElement(71, "option");
                __builder.AddAttribute(72, "value", "hours");
                __builder.AddAttribute(73, "selected", UnitOf(t, st) == "hours" ? "selected" : null);
                __builder.AddContent(74, "hours");
                __builder.CloseElement();
                __builder.AddMarkupContent(75, "\n                            ");
                __builder.OpenElement(76, "option");
                __builder.AddAttribute(77, "value", "days");
                __builder.AddAttribute(78, "selected", UnitOf(t, st) == "days" ? "selected" : null);
                __builder.AddContent(79, "days");
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(80, "span");
                __builder.AddAttribute(81, "class", "fd-cv");
                __builder.AddContent(82, "Closes when ");
                __builder.AddContent(83, up);
                __builder.AddContent(84, " approves");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        __builder.OpenElement(85, "span");
        __builder.AddAttribute(86, "class", "fd-cell");
        __builder.AddMarkupContent(87, "<span class=\"fd-k\">Told on submission</span>\n            ");
        __builder.OpenComponent<FdChips>(88);
        __builder.AddComponentParameter(89, "Label", "Told on submission at " + level.Name);
        __builder.AddComponentParameter(90, "Options", FormToldChoices.Options(Ctx.Positions, Ctx.Tiers, t.Told));
        __builder.AddComponentParameter(91, "Selected", FormToldChoices.Selected(t.Told, Ctx.Tiers));
        __builder.AddComponentParameter(92, "Toggle", EventCallback.Factory.Create<string>(this,
            k => Set(t with { Told = FormToldChoices.Toggle(t.Told, k, Ctx.Tiers) })));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(93, "\n        ");

        __builder.OpenElement(94, "span");
        __builder.AddAttribute(95, "class", "fd-cell");
        __builder.AddMarkupContent(96, "<span class=\"fd-k\">Told when overdue</span>\n            ");
        __builder.OpenComponent<FdWho>(97);
        __builder.AddComponentParameter(98, "Label", "Told when overdue at " + level.Name);
        __builder.AddComponentParameter(99, "Positions", Ctx.Positions);
        __builder.AddComponentParameter(100, "Tiers", Ctx.Tiers);
        __builder.AddComponentParameter(101, "AllowNone", true);
        __builder.AddComponentParameter(102, "IsNone", t.Overdue == null);
        // An empty FormWho is passed only so the control has a value. IsNone is what marks that
        // nobody is set.
        __builder.AddComponentParameter(103, "Value", t.Overdue ?? new FormWho());
        __builder.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<FormWho>(this,
            w => Set(t with { Overdue = w })));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(105, "\n        ");

        __builder.OpenElement(106, "span");
        __builder.AddAttribute(107, "class", "fd-cell");
        __builder.AddMarkupContent(108, "<span class=\"fd-k\">In lists and the To do list</span>\n            ");
        __builder.OpenComponent<FdSeg>(109);
        __builder.AddComponentParameter(110, "Label", level.Name + " in lists and the To do list");
        __builder.AddComponentParameter(111, "Options", UrgentOptions);
        __builder.AddComponentParameter(112, "Value", t.Urgent ? Urgent : "normal");
        __builder.AddComponentParameter(113, "ValueChanged", EventCallback.Factory.Create<string>(this,
            v => Set(t with { Urgent = v == Urgent })));
        __builder.CloseComponent();
        __builder.CloseElement();

        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>The nearest step above this one that runs at this level. The first step always
    /// runs. When there is no step above, the result is the author.</summary>
    private string PreviousRunning(List<FormStepDef> steps, int i, FormLevelTiming t)
    {
        for (var j = i - 1; j >= 0; j--)
        {
            // Index 0 counts as running even when its key is in the skips, which matches the rule
            // that the first step always runs.
            if (j == 0 || !t.Skips.Contains(steps[j].Key)) return steps[j].Name;
        }
        return "the author";
    }

    /// <summary>A skipped step has no clock at this level. Letting the step run again takes it
    /// out of the skips.</summary>
    private void SetRuns(FormLevelTiming t, FormStepDef st, bool runs)
    {
        // This copies the timing record so the new Skips list can be set without touching the
        // record being rendered.
        // The key is filtered out first in both branches, so it never appears twice in the skips.
        var n = t with
        {
            Skips = runs
                ? [.. t.Skips.Where(s => s != st.Key)]
                : [.. t.Skips.Where(s => s != st.Key), st.Key]
        };
        Set(n);
    }

    /// <summary>Each level can name somebody other than the one the step names. A blank choice
    /// goes back to the step's own actor.</summary>
    private void SetActor(FormLevelTiming t, FormStepDef st, FormWho? who)
    {
        // This builds a new dictionary so the earlier timing record keeps its own actors.
        var d = new Dictionary<string, FormWho>(t.Actors);
        if (who == null) d.Remove(st.Key); else d[st.Key] = who;
        Set(t with { Actors = d });
    }

    /// <summary>The unit a due time is shown in. When the unit has been chosen, that choice is
    /// used. Otherwise a time stored in whole days shows as days, and anything else as hours.</summary>
    private string UnitOf(FormLevelTiming t, FormStepDef st) => _units.TryGetValue(st.Key, out var u)
        ? u : (t.DueHours.TryGetValue(st.Key, out var h) && h >= 24 && h % 24 == 0) ? "days" : "hours";

    private string DueNumber(FormLevelTiming t, FormStepDef st)
        => t.DueHours.TryGetValue(st.Key, out var h)
            ? (UnitOf(t, st) == "days" ? (h / 24m).ToString("0.##") : h.ToString())
            : "";

    private void SetDue(FormLevelTiming t, FormStepDef st, string? raw, string unit)
    {
        var d = new Dictionary<string, int>(t.DueHours);
        // Clearing the field takes the due time off this step at this level.
        if (string.IsNullOrWhiteSpace(raw)) d.Remove(st.Key);
        else if (decimal.TryParse(raw, out var v) && v > 0) d[st.Key] = (int)Math.Round(unit == "days" ? v * 24 : v);
        else return;
        Set(t with { DueHours = d });
    }

    private void SetUnit(FormLevelTiming t, FormStepDef st, string? unit)
    {
        // This must be read before the new unit goes into the dictionary, because DueNumber
        // formats with the unit that is current at the time of the call.
        var shown = DueNumber(t, st);
        var was = UnitOf(t, st);
        _units[st.Key] = unit == "days" ? "days" : "hours";
        // Changing the unit keeps the same stored duration and only changes how it is shown. The
        // number on screen is read back in the unit it was shown in, so 48 shown in hours becomes
        // 2 days and is stored again as 48 hours. An empty field stores nothing.
        if (shown.Length > 0) SetDue(t, st, shown, was);
    }

    /// <summary>Replaces the level at this block's index in the scale field.</summary>
    private void SetLevel(FormLevelDef l) => Change(() => Ed.SetScale(f
        => f with { ScaleLevels = [.. f.ScaleLevels.Select((x, i) => i == Index ? l : x)] }));
    /// <summary>
    /// Level cannot be null here. These handlers are only created while rendering a level that is
    /// not null.
    /// </summary>
    private void Set(FormLevelTiming t) => Change(() => Ed.SetTiming(Level!.Key, t));

    /// <summary>
    /// Ctx.Changed runs after every edit so the owner can react to the draft changing.
    /// </summary>
    private void Change(Action edit) { edit(); Ctx.Changed(); }

}
