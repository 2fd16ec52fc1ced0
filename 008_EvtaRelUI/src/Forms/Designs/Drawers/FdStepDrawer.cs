/*
 * Edits one step of a form draft in a drawer, or adds a new step when Index is null. OnInitialized
 * copies the stored step into _st, or seeds a default one, and also sets up the keys of the
 * sections the step fills, the unit used to show the target time, and the step's actions. Each
 * edit replaces _st through a record `with` copy and marks the drawer dirty. Nothing reaches the
 * editor until Save or Delete runs; each of them then calls Ctx.Changed and closes the drawer.
 * BuildRenderTree wraps DrawerBody in FdDrawer and takes the footer text and buttons from Foot.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>
/// Drawer that edits one step of a form's flow, or adds a new one: who acts, the decisions
/// offered, the target time and the sections the step fills in.
/// </summary>
public class FdStepDrawer : ComponentBase
{
    /// <summary>
    /// Working copy of the step. Set replaces it whole on every edit, so the stored step is never
    /// touched before Save.
    /// </summary>
    private FormStepDef _st = new();
    /// <summary>
    /// Keys of the sections this step fills. ToggleFill changes this set in place, and Save passes
    /// it to SaveStep beside the step.
    /// </summary>
    private HashSet<string> _fills = new();
    /// <summary>
    /// Unit used only for display, either "hours" or "days". TargetHours always holds hours,
    /// whichever unit is shown.
    /// </summary>
    private string _unit = "hours";
    /// <summary>
    /// Actions are edited apart from _st. FormStepActions.Stored folds them back into the step on
    /// Save.
    /// </summary>
    private List<FormStepAction> _actions = new();

    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

    /// <summary>Null to add a new step.</summary>
    [Parameter] public int? Index { get; set; }

    private FormDraftEditor Ed => Ctx.Ed;

    /// <summary>
    /// Null while adding. Otherwise Index is read straight into Body.Steps with no range check.
    /// </summary>
    private FormStepDef? Original => Index is int i ? Ed.Body.Steps[i] : null;

    private FormStepDef? StepBefore
    {
        get
        {
            // For a new step, the count of non-system steps stands in for its position. With steps
            // A, B and one system step, i is 2 and the step before is Steps[1], B. At 0 there is
            // no step before.
            var i = Index ?? Ed.Body.Steps.Count(s => !s.System);
            return i > 0 ? Ed.Body.Steps[i - 1] : null;
        }
    }

    /// <summary>
    /// Null when adding, when this is the last step, or when the next step is a system step. This
    /// is why a new step cannot be marked optional until it has been saved.
    /// </summary>
    private FormStepDef? StepAfter
        => Index is int i && i + 1 < Ed.Body.Steps.Count && Ed.Body.Steps[i + 1] is { System: false } next ? next : null;

    /// <summary>
    /// A draft that was never published reads "Name · draft". Once a published version exists, the
    /// next version number is added.
    /// </summary>
    private string Eyebrow => Ed.Published == null
        ? $"{Ed.Name} · draft"
        : $"{Ed.Name} · v{Ed.NextVersion} draft";

    private void SetActions(List<FormStepAction> actions)
    {
        _actions = actions;
        _dirty = true;
    }

    /// <summary>
    /// Set by every edit and passed to FdDrawer as Dirty. Nothing here clears it, because Save and
    /// Delete close the drawer.
    /// </summary>
    private bool _dirty;

    /// <summary>
    /// The callbacks are created with this component as receiver, so Blazor re-renders the drawer
    /// after each one runs. The sequence numbers are fixed per source position so that diffing
    /// stays stable.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FdDrawer>(0);
        builder.AddComponentParameter(1, "Eyebrow", Eyebrow);
        builder.AddComponentParameter(2, "Title", Original?.Name ?? "New step");
        builder.AddComponentParameter(3, "Foot", Foot);
        builder.AddComponentParameter(4, "Dirty", _dirty);
        builder.AddComponentParameter(5, "OnSave", EventCallback.Factory.Create(this, Save));
        builder.AddComponentParameter(6, "OnDelete", EventCallback.Factory.Create(this, Delete));
        // Closing without Save drops every edit held in _st, _fills and _actions.
        builder.AddComponentParameter(7, "OnClose", EventCallback.Factory.Create(this, () => Ctx.Open(null)));
        builder.AddComponentParameter(8, "Tour", "forms-step-drawer");
        // DrawerBody matches the RenderFragment signature, so it is passed as FdDrawer's child
        // content.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)DrawerBody);
        builder.CloseComponent();
    }

    private void DrawerBody(RenderTreeBuilder b)
    {
        // A system step shows one fixed sentence and returns early, so none of the edit fields
        // render. Foot likewise gives it no save label.
        if (Original is { System: true } sys)
        {
            b.OpenElement(10, "div");
            b.AddAttribute(11, "class", "fd-fixedline");
            b.AddContent(12, sys.Name);
            b.AddContent(13, " is done by ");
            b.AddContent(14, sys.Who.Label ?? "the system");
            b.AddContent(15, ". A person cannot edit or decide it.");
            b.CloseElement();
            return;
        }

        b.OpenElement(16, "div");
        b.AddAttribute(17, "class", "fd-f");
        b.AddMarkupContent(18, "<label class=\"fd-fl\" for=\"fd-st-name\">Name</label>");
        b.OpenElement(19, "input");
        b.AddAttribute(20, "id", "fd-st-name");
        b.AddAttribute(21, "class", "fd-in");
        b.AddAttribute(22, "value", _st.Name);
        // Fires on each keystroke. The name is only trimmed at Save, and Foot checks the trimmed
        // name.
        b.AddAttribute(23, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Set(_st with { Name = e.Value?.ToString() ?? string.Empty })));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(25, "div");
        b.AddAttribute(26, "class", "fd-f");
        b.AddMarkupContent(27, "<span class=\"fd-fl\">Who acts</span>");
        // When the editor says levels choose who acts, PerLevel shows a read-only summary. For
        // example, with levels Junior and Senior where only Senior has an actor, the line names
        // the step default for Junior and Senior's own actor. The picker below then edits only
        // that fallback.
        if (Original is { } o && Ed.WhoByLevel(o))
        {
            b.OpenElement(28, "span");
            b.AddAttribute(29, "class", "fd-fixedline");
            b.AddContent(30, PerLevel(t => t.Actors.TryGetValue(o.Key, out var who)
                ? FormDesignWords.Who(who, Ctx.Positions, Ctx.Tiers)
                : FormDesignWords.Who(o.Who, Ctx.Positions, Ctx.Tiers)));
            b.CloseElement();
            b.OpenElement(32, "span");
            b.AddAttribute(33, "class", "fd-fh");
            b.AddContent(34, "Where a level does not name someone: ");
            b.AddContent(35, FormDesignWords.Who(o.Who, Ctx.Positions, Ctx.Tiers));
            b.AddContent(36, ".");
            b.CloseElement();
            b.OpenComponent<FdWho>(38);
            b.AddComponentParameter(39, "Label", "Who acts where a level does not say");
            b.AddComponentParameter(40, "Value", _st.Who);
            b.AddComponentParameter(41, "Positions", Ctx.Positions);
            b.AddComponentParameter(42, "Tiers", Ctx.Tiers);
            b.AddComponentParameter(43, "People", Ed.RecordPeople);
            // If the picker reports null, the current Who is kept, so the step never loses its
            // actor.
            b.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<FormWho>(this,
                w => Set(_st with { Who = w ?? _st.Who })));
            b.CloseComponent();
            b.OpenElement(46, "button");
            b.AddAttribute(47, "type", "button");
            b.AddAttribute(48, "class", "fd-lnk");
            b.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.GoTab("levels")));
            b.AddContent(50, "Change who acts per level");
            b.CloseElement();
        }
        else
        {
            b.OpenComponent<FdWho>(51);
            b.AddComponentParameter(52, "Label", "Who acts");
            b.AddComponentParameter(53, "Value", _st.Who);
            b.AddComponentParameter(54, "Positions", Ctx.Positions);
            b.AddComponentParameter(55, "Tiers", Ctx.Tiers);
            b.AddComponentParameter(56, "People", Ed.RecordPeople);
            b.AddComponentParameter(57, "ValueChanged", EventCallback.Factory.Create<FormWho>(this,
                w => Set(_st with { Who = w ?? _st.Who })));
            b.CloseComponent();
        }
        b.CloseElement();

        b.OpenElement(59, "div");
        b.AddAttribute(60, "class", "fd-f");
        b.AddMarkupContent(61, "<span class=\"fd-fl\">Decisions offered</span>");
        b.OpenComponent<FdChips>(62);
        b.AddComponentParameter(63, "Label", "Decisions offered");
        b.AddComponentParameter(64, "Options", Decisions);
        // Selected keys are the enum names, the same strings used as option values in Decisions,
        // so ToggleDecision can parse them back.
        b.AddComponentParameter(65, "Selected", (IReadOnlyCollection<string>)_st.Decisions.Select(d => d.ToString()).ToList());
        b.AddComponentParameter(66, "Toggle", EventCallback.Factory.Create<string>(this, ToggleDecision));
        b.CloseComponent();
        b.CloseElement();

        b.OpenElement(67, "div");
        b.AddAttribute(68, "class", "fd-f");
        b.AddMarkupContent(69, "<span class=\"fd-fl\">Optional</span>");
        // The optional checkbox appears only when a non-system step follows. Otherwise a hint
        // explains why it is missing.
        if (StepAfter is { } after)
        {
            b.OpenComponent<DsInputCheckbox>(70);
            b.AddComponentParameter(71, "Label", "Whoever acts at " + after.Name + " may decide it here");
            b.AddComponentParameter(72, "Checked", _st.Optional);
            b.AddComponentParameter(73, "CheckedChanged", EventCallback.Factory.Create<bool>(this,
                v => Set(_st with { Optional = v })));
            b.CloseComponent();
            b.OpenElement(75, "span");
            b.AddAttribute(76, "class", "fd-fh");
            b.AddContent(77, "They fill in ");
            b.AddContent(78, after.Name);
            b.AddContent(79, "'s part without waiting, and their Approve sends the form past both steps.");
            b.CloseElement();
        }
        else
        {
            b.AddMarkupContent(80, "<span class=\"fd-fh\">Only a step with another person's step after it can be optional.</span>");
        }
        b.CloseElement();

        // Turning Approve off hides this field, but ApproveWord stays in _st as it was.
        if (_st.Decisions.Contains(FormDecision.Approve))
        {
            b.OpenElement(81, "div");
            b.AddAttribute(82, "class", "fd-f");
            b.AddMarkupContent(83, "<label class=\"fd-fl\" for=\"fd-st-approve\">Approve button reads</label>");
            b.OpenElement(84, "input");
            b.AddAttribute(85, "id", "fd-st-approve");
            b.AddAttribute(86, "class", "fd-in");
            b.AddAttribute(87, "maxlength", "40");
            b.AddAttribute(88, "placeholder", "Approve");
            b.AddAttribute(89, "value", _st.ApproveWord);
            b.AddAttribute(90, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SetApproveWord));
            b.CloseElement();
            b.AddMarkupContent(92, "<span class=\"fd-fh\">What the person at this step presses to send it on, such as Submit the week.</span>");
            b.CloseElement();
        }

        // Hiding the actions editor leaves _actions unchanged, and Save still passes them to
        // FormStepActions.Stored.
        if (_st.Decisions.Contains(FormDecision.Approve))
        {
            b.OpenComponent<FdStepActions>(93);
            b.AddComponentParameter(94, "Ctx", Ctx);
            b.AddComponentParameter(95, "Actions", _actions);
            b.AddComponentParameter(96, "ActionsChanged", EventCallback.Factory.Create<List<FormStepAction>>(this, SetActions));
            b.CloseComponent();
        }

        if (_st.Decisions.Contains(FormDecision.GiveOut))
        {
            b.OpenElement(97, "div");
            b.AddAttribute(98, "class", "fd-f");
            b.AddMarkupContent(99, "<span class=\"fd-fl\">Actions go to</span>");
            // With no step before this one there is no one to give the actions out to, so a
            // warning hint marked data-bad is shown instead.
            if (StepBefore is { } before)
            {
                b.OpenElement(100, "span");
                b.AddAttribute(101, "class", "fd-fixedline");
                b.AddContent(102, before.Name);
                b.AddContent(103, ", to give out");
                b.CloseElement();
                b.OpenElement(105, "span");
                b.AddAttribute(106, "class", "fd-fh");
                b.AddContent(107, "Whoever acts at ");
                b.AddContent(108, before.Name);
                b.AddContent(109, " gives each action to a person, or keeps it. When the required ones are done, the form is back with them to send on again.");
                b.CloseElement();
            }
            else
            {
                b.AddMarkupContent(110, "<span class=\"fd-fh\" data-bad=\"1\">There is no step before this one to give the actions out. Add one, or use Send back.</span>");
            }
            b.CloseElement();
        }

        b.OpenElement(111, "div");
        b.AddAttribute(112, "class", "fd-f");
        b.AddMarkupContent(113, "<span class=\"fd-fl\">Target time</span>");
        // Same pattern as Who acts. Each level's due hours are shown, and "skipped" appears where
        // the level has no entry for this step.
        if (Original is { } lo && Ed.TargetByLevel(lo))
        {
            b.OpenElement(114, "span");
            b.AddAttribute(115, "class", "fd-fixedline");
            b.AddContent(116, PerLevel(t => t.DueHours.TryGetValue(lo.Key, out var hours)
                ? FormDesignWords.Hours(hours)
                : "skipped"));
            b.CloseElement();
            b.OpenElement(118, "button");
            b.AddAttribute(119, "type", "button");
            b.AddAttribute(120, "class", "fd-lnk");
            b.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.GoTab("levels")));
            b.AddContent(122, "Change the times per level");
            b.CloseElement();
        }
        else
        {
            b.OpenElement(123, "div");
            b.AddAttribute(124, "class", "fd-two");
            b.OpenElement(125, "input");
            b.AddAttribute(126, "class", "fd-in");
            b.AddAttribute(127, "type", "number");
            b.AddAttribute(128, "min", "1");
            b.AddAttribute(129, "aria-label", "Target time");
            b.AddAttribute(130, "placeholder", "None");
            b.AddAttribute(131, "value", TargetNumber);
            // onchange fires when the value is committed, not on each keystroke. The number is
            // read in the unit selected at that moment.
            b.AddAttribute(132, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => SetTarget(e.Value?.ToString(), _unit)));
            b.CloseElement();
            b.OpenElement(134, "select");
            b.AddAttribute(135, "class", "fd-in");
            b.AddAttribute(136, "aria-label", "Target time in");
            // Switching the unit goes through SetUnit, which keeps the shown number but
            // reinterprets it in the new unit.
            b.AddAttribute(137, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => SetUnit(e.Value?.ToString())));
            b.OpenElement(138, "option");
            b.AddAttribute(139, "value", "hours");
            // A null value makes Blazor leave the selected attribute off, so only the current unit
            // is marked.
            b.AddAttribute(140, "selected", _unit == "hours" ? "selected" : null);
            b.AddContent(141, "hours");
            b.CloseElement();
            b.OpenElement(143, "option");
            b.AddAttribute(144, "value", "days");
            b.AddAttribute(145, "selected", _unit == "days" ? "selected" : null);
            b.AddContent(146, "days");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(148, "<span class=\"fd-fh\">Past it, the form reads Overdue in the list and the To do list.</span>");
        }
        b.CloseElement();

        b.OpenElement(150, "div");
        b.AddAttribute(151, "class", "fd-f");
        b.AddMarkupContent(152, "<span class=\"fd-fl\">Sections this step fills</span>");
        // One checkbox per section. Key is copied to a local so each callback toggles its own
        // section.
        foreach (var section in Ed.Body.Sections)
        {
            var key = section.Key;
            b.OpenComponent<DsInputCheckbox>(153);
            b.AddComponentParameter(154, "Label", section.Title);
            b.AddComponentParameter(155, "Checked", _fills.Contains(key));
            b.AddComponentParameter(156, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => ToggleFill(key, v)));
            b.CloseComponent();
        }
        b.CloseElement();
    }

    protected override void OnInitialized()
    {
        // A copy, so edits in the drawer leave the stored step untouched until Save. A new step
        // starts as a pool chosen by tiers, offering Approve and Decline, with a 72-hour target.
        _st = Original is { } o ? o with { } : new FormStepDef
        {
            Who = new FormWho { Kind = FormWhoKind.Tier },
            Decisions = [FormDecision.Approve, FormDecision.Decline],
            TargetHours = 72,
        };
        // Empty for a new step. Otherwise these are the sections whose Step points at the original
        // key.
        _fills = [.. Ed.Body.Sections.Where(s => Original is { } o && s.Step == o.Key).Select(s => s.Key)];
        // Days are chosen only for a whole multiple of 24: 72 shows as 3 days, while 36 or no
        // target shows in hours.
        _unit = _st.TargetHours is { } h && h >= 24 && h % 24 == 0 ? "days" : "hours";
        // Actions start from what FormStepActions.Of reads from the step and the form key.
        _actions = FormStepActions.Of(_st, Ed.Key);
    }

    /// <summary>
    /// A system step gets fixed text. A new step offers "Add step", with the third argument true
    /// only once the trimmed name is non-blank. An existing step offers "Save step" and a "Delete
    /// step" label.
    /// </summary>
    private FdFoot Foot
    {
        get
        {
            if (Original is { System: true })
            {
                return new FdFoot("Built into the product.", null, true, null);
            }

            if (Index is not int i)
            {
                return new FdFoot(
                    "It runs after the steps before it, in order.",
                    "Add step",
                    _st.Name.Trim().Length > 0,
                    null);
            }

            // A non-null reason from WhyStepStays replaces the hint and removes the delete label,
            // so the step cannot be deleted from here.
            var why = Ed.WhyStepStays(i);
            return new FdFoot(
                why ?? "Open forms at this step keep the target they started with.",
                "Save step",
                _st.Name.Trim().Length > 0,
                why == null ? "Delete step" : null);
        }
    }

    /// <summary>One line naming each level with what this step does at it, or "skipped" where the level skips it.</summary>
    private string PerLevel(Func<FormLevelTiming, string> words)
        => string.Join(" · ", (Ed.LevelField()?.ScaleLevels ?? [])
            .Select(l => $"{l.Name} {(Original is { } s && Ed.Timing(l.Key).Skips.Contains(s.Key) ? "skipped" : words(Ed.Timing(l.Key)))}"));

    /// <summary>The target time shown in hours or days.</summary>
    private string TargetNumber
        => _st.TargetHours is { } h ? _unit == "days" ? ((decimal)h / 24).ToString("0.##") : h.ToString() : "";

    /// <summary>
    /// Every field edit goes through here, so any change marks the drawer dirty.
    /// </summary>
    private void Set(FormStepDef st)
    {
        _st = st;
        _dirty = true;
    }

    /// <summary>Stores a target time as hours, whatever unit it was entered in. Blank removes it.</summary>
    private void SetTarget(string? raw, string unit)
    {
        // Blank input removes the target instead of being rejected.
        if (string.IsNullOrWhiteSpace(raw)) { Set(_st with { TargetHours = null }); return; }
        // Text that does not parse, or is zero or below, leaves TargetHours as it was. Days are
        // multiplied by 24 and rounded: 1.5 days becomes 36 hours.
        if (decimal.TryParse(raw, out var v) && v > 0)
            Set(_st with { TargetHours = (int)Math.Round(unit == "days" ? v * 24 : v) });
    }

    /// <summary>
    /// The shown text is read before the unit changes and then stored again in the new unit. So 72
    /// shown in hours becomes 72 days, or 1728 hours. With no target, only the unit changes and the
    /// drawer is not marked dirty.
    /// </summary>
    private void SetUnit(string? unit)
    {
        var shown = TargetNumber;
        _unit = unit == "days" ? "days" : "hours";
        if (shown.Length > 0) SetTarget(shown, _unit);
    }

    private void SetApproveWord(ChangeEventArgs e)
    {
        var word = e.Value?.ToString();
        // Cleared text is stored as null rather than an empty string.
        Set(_st with { ApproveWord = string.IsNullOrEmpty(word) ? null : word });
    }

    /// <summary>
    /// Built once from every FormDecision value, pairing its name with its display label, and
    /// shared by all instances.
    /// </summary>
    private static readonly IReadOnlyList<(string Value, string Label)> Decisions
        = [.. Enum.GetValues<FormDecision>().Select(d => (d.ToString(), FormDesignWords.Decision(d)))];

    private void ToggleDecision(string key)
    {
        // Keys come only from the Decisions list, so Enum.Parse receives names it knows.
        var d = Enum.Parse<FormDecision>(key);
        // Removing a decision filters it out. Adding one rebuilds the list in enum order, so the
        // order does not depend on click order: choosing Decline before Approve still stores them
        // in declaration order.
        Set(_st with
        {
            Decisions = _st.Decisions.Contains(d)
                ? [.. _st.Decisions.Where(x => x != d)]
                : [.. Enum.GetValues<FormDecision>().Where(x => x == d || _st.Decisions.Contains(x))],
        });
    }

    /// <summary>
    /// The set is changed in place rather than through Set, so _dirty is raised here directly.
    /// </summary>
    private void ToggleFill(string key, bool on)
    {
        if (on) _fills.Add(key); else _fills.Remove(key);
        _dirty = true;
    }

    private void Save()
    {
        // Index null adds the step, otherwise it replaces the step at Index. The name is trimmed
        // and the actions are folded into the step before it is stored.
        Ed.SaveStep(Index, FormStepActions.Stored(_st with { Name = _st.Name.Trim() }, _actions), _fills);
        // Changed is called before the drawer closes, so the rest of the designer sees the saved
        // step.
        Ctx.Changed();
        Ctx.Open(null);
    }

    private void Delete()
    {
        // For a new step there is nothing to delete, and Foot offers no delete label, but the
        // drawer still closes.
        if (Index is int i) Ed.DeleteStep(i);
        Ctx.Changed();
        Ctx.Open(null);
    }
}
