/*
 * A Blazor drawer that edits one section of a form draft, either an existing one picked by Index
 * from the draft body or a new one. Each input replaces the working copy `_s` with a
 * with-expression through Set, which also marks the drawer dirty. The draft itself changes only
 * when Save hands the copy to `Ed.SaveSection` or Delete removes the section; both then call
 * `Ctx.Changed` and close the drawer. When the draft is held, the fields offered are the title and
 * the line under it. Otherwise they are the title, a week picker when weeks exist, the filling
 * step, and who may read the section.
 */
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Forms.Designs.Controls;
using EvtaRel.UI.Forms.Designs.Drawers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Designs.Drawers;

/// <summary>A section's writing head: the part of the form one group of fields shows, and the step whose
/// answer carries them onward.</summary>
public class FdSectionDrawer : ComponentBase
{
    /// <summary>
    /// The ids here are the exact strings SetReaders and the Value passed to FdSeg compare against,
    /// so renaming one means renaming both.
    /// </summary>
    private static readonly IReadOnlyList<(string Id, string Label)> Readers =
        [("everyone", "Everyone who can open it"), ("chosen", "Chosen positions")];

    /// <summary>
    /// The working copy; for an existing section it starts as the stored element, but every later
    /// edit builds a new value, so the stored one is left alone until Save.
    /// </summary>
    private FormSectionDef _s = new();
    /// <summary>
    /// Set turns this on and nothing in this class turns it off; it is only passed to the drawer as
    /// Dirty.
    /// </summary>
    private bool _dirty;
    /// <summary>
    /// Remembers that "Chosen positions" was picked even while no position is ticked yet, so the
    /// chips stay visible with an empty list.
    /// </summary>
    private bool _chosen;

    [Parameter, EditorRequired]
    public FeContext Ctx { get; set; } = null!;

    /// <summary>Null when the section is being added in this edit.</summary>
    [Parameter]
    public int? Index { get; set; }

    private FormDraftEditor Ed => Ctx.Ed;

    /// <summary>
    /// A section saved with ids, e.g. [3, 7], counts as restricted without `_chosen`. If `_chosen`
    /// was never set and both ids are then unticked, the list empties and this turns false, hiding
    /// the chips.
    /// </summary>
    private bool Restricted => _chosen || (_s.RestrictedToPositionIds is { Count: > 0 });

    /// <summary>
    /// With a published version this gives "Name · v3 draft" when NextVersion is 3, and otherwise
    /// just "Name · draft".
    /// </summary>
    private string Eyebrow => Ed.Published is not null
        ? $"{Ed.Name} · v{Ed.NextVersion} draft"
        : Ed.Name + " · draft";

    /// <summary>
    /// Ids become strings so they match what FdChips hands back to ToggleReader.
    /// </summary>
    private IReadOnlyList<(string Id, string Name)> Positions
        => [.. Ctx.Positions.Select(p => (p.Id.ToString(), p.Name))];

    /// <summary>
    /// Runs once, so a later change of Index does not reload `_s`.
    /// </summary>
    protected override void OnInitialized() => _s = Index is int i ? Ed.Body.Sections[i] : new FormSectionDef();

    private FdFoot Foot
    {
        get
        {
            // A new section has no delete entry. The third argument is true only when the trimmed
            // title has at least one character.
            if (Index is not int i) return new FdFoot("Add fields to it once it is saved.", "Add section", _s.Title.Trim().Length > 0, null);
            // A non-null reason is shown in the foot, and in that case no delete label is passed.
            string? why = Ed.WhySectionStays(i);
            return new FdFoot(why ?? "Nobody has answered anything in it yet.", "Save section", _s.Title.Trim().Length > 0, why is null ? "Delete section" : null);
        }
    }

    private void Set(FormSectionDef s) { _s = s; _dirty = true; }

    private void SetReaders(string v)
    {
        _chosen = v == "chosen";
        // Picking "everyone" drops any chosen ids. Picking "chosen" keeps the list as it is.
        if (!_chosen) Set(_s with { RestrictedToPositionIds = null });
    }

    private void ToggleReader(string id)
    {
        // The id comes from Positions, so it is an int written as text.
        int n = int.Parse(id);
        var ids = _s.RestrictedToPositionIds ?? [];
        // Toggling builds a new list either way. With [3, 7], toggling "3" gives [7] and toggling
        // "5" gives [3, 7, 5].
        Set(_s with { RestrictedToPositionIds = ids.Contains(n) ? [.. ids.Where(x => x != n)] : [.. ids, n] });
    }

    private void Save()
    {
        // The title is trimmed and an empty restriction list is stored as null, so "no
        // restriction" has one stored form.
        Ed.SaveSection(Index, _s with
        {
            Title = _s.Title.Trim(),
            RestrictedToPositionIds = _s.RestrictedToPositionIds is { Count: > 0 } ids ? ids : null
        });
        // The change is reported before the drawer closes.
        Ctx.Changed();
        Ctx.Open(null);
    }

    private void Delete()
    {
        // A new section has nothing to remove, yet the change is still reported and the drawer
        // still closes.
        if (Index is int i) Ed.DeleteSection(i);
        Ctx.Changed();
        Ctx.Open(null);
    }

    /// <summary>
    /// An empty value is stored as null. The same rule holds for week and step, so the empty "Every
    /// week" and "The author" options become null.
    /// </summary>
    private void SetSub(ChangeEventArgs e) => Set(_s with { Sub = e.Value?.ToString() is { Length: > 0 } v ? v : null });

    private void SetWeek(ChangeEventArgs e) => Set(_s with { Week = e.Value?.ToString() is { Length: > 0 } v ? v : null });

    private void SetStep(ChangeEventArgs e) => Set(_s with { Step = e.Value?.ToString() is { Length: > 0 } v ? v : null });

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<FdDrawer>(0);
        __builder.AddComponentParameter(1, "Eyebrow", Eyebrow);
        // The heading uses the stored title, not `_s`, so it does not follow typing until the
        // section is saved.
        __builder.AddComponentParameter(2, "Title", Index is null ? "New section" : Ed.Body.Sections[Index.Value].Title);
        __builder.AddComponentParameter(3, "Foot", Foot);
        __builder.AddComponentParameter(4, "Dirty", _dirty);
        __builder.AddComponentParameter(5, "OnSave", EventCallback.Factory.Create(this, Save));
        __builder.AddComponentParameter(6, "OnDelete", EventCallback.Factory.Create(this, Delete));
        // Closing without saving drops `_s` along with any unsaved edits.
        __builder.AddComponentParameter(7, "OnClose", EventCallback.Factory.Create(this, () => Ctx.Open(null)));
        __builder.AddAttribute(8, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(9, "div");
            __builder2.AddAttribute(10, "class", "fd-f");
            __builder2.AddMarkupContent(11, "<label class=\"fd-fl\" for=\"fd-sec-title\">Title</label>\r\n        ");
            __builder2.OpenElement(12, "input");
            __builder2.AddAttribute(13, "id", "fd-sec-title");
            __builder2.AddAttribute(14, "class", "fd-in");
            __builder2.AddAttribute(15, "value", _s.Title);
            __builder2.AddAttribute(16, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Set(_s with { Title = e.Value?.ToString() ?? string.Empty })));
            __builder2.CloseElement();
            __builder2.CloseElement();
            if (Ed.IsHeld)
            {
                __builder2.OpenElement(17, "div");
                __builder2.AddAttribute(18, "class", "fd-f");
                __builder2.AddMarkupContent(19, "<label class=\"fd-fl\" for=\"fd-sec-sub\">Line under the title</label>\r\n            ");
                __builder2.OpenElement(20, "input");
                __builder2.AddAttribute(21, "id", "fd-sec-sub");
                __builder2.AddAttribute(22, "class", "fd-in");
                __builder2.AddAttribute(23, "maxlength", "500");
                __builder2.AddAttribute(24, "value", _s.Sub);
                __builder2.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SetSub));
                __builder2.CloseElement();
                __builder2.CloseElement();
                // This leaves the content lambda, so a held draft shows no week, filled-by or
                // reader fields.
                return;
            }
            else if (Ed.HasWeeks)
            {
                __builder2.OpenElement(26, "div");
                __builder2.AddAttribute(27, "class", "fd-f");
                __builder2.AddMarkupContent(28, "<label class=\"fd-fl\" for=\"fd-sec-week\">Week</label>\r\n            ");
                __builder2.OpenElement(29, "select");
                __builder2.AddAttribute(30, "id", "fd-sec-week");
                __builder2.AddAttribute(31, "class", "fd-in");
                __builder2.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetWeek));
                __builder2.OpenElement(33, "option");
                __builder2.AddAttribute(34, "value", "");
                // A null attribute value leaves `selected` off the option.
                __builder2.AddAttribute(35, "selected", _s.Week is null ? "selected" : null);
                __builder2.AddContent(36, "Every week");
                __builder2.CloseElement();
                foreach (var w in Ed.Weeks)
                {
                    __builder2.OpenElement(37, "option");
                    __builder2.AddAttribute(38, "value", w.Key);
                    __builder2.AddAttribute(39, "selected", _s.Week == w.Key ? "selected" : null);
                    __builder2.AddContent(40, Ed.WeekLabel(w.Key));
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(41, "\r\n            ");
                __builder2.OpenElement(42, "span");
                __builder2.AddAttribute(43, "class", "fd-fh");
                // The hint follows the current, unsaved week choice.
                __builder2.AddContent(44, _s.Week is null ? "On every week. A section on every week that nobody's step fills is answered when the form is started." : "Only on this week's form.");
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            __builder2.OpenElement(45, "div");
            __builder2.AddAttribute(46, "class", "fd-f");
            __builder2.AddMarkupContent(47, "<label class=\"fd-fl\" for=\"fd-sec-by\">Filled by</label>\r\n        ");
            __builder2.OpenElement(48, "select");
            __builder2.AddAttribute(49, "id", "fd-sec-by");
            __builder2.AddAttribute(50, "class", "fd-in");
            __builder2.AddAttribute(51, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetStep));
            __builder2.OpenElement(52, "option");
            __builder2.AddAttribute(53, "value", "");
            __builder2.AddAttribute(54, "selected", _s.Step is null ? "selected" : null);
            __builder2.AddContent(55, "The author");
            __builder2.CloseElement();
            // Steps marked System are never offered. The empty option stands for the author.
            foreach (var st in Ed.Body.Steps.Where(s => !s.System))
            {
                __builder2.OpenElement(56, "option");
                __builder2.AddAttribute(57, "value", st.Key);
                __builder2.AddAttribute(58, "selected", _s.Step == st.Key ? "selected" : null);
                __builder2.AddContent(59, st.Name);
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            __builder2.AddMarkupContent(60, "\r\n        ");
            __builder2.AddMarkupContent(61, "<span class=\"fd-fh\">Nobody fills a section before their step. The author does not see later sections while writing.</span>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(62, "\r\n    ");
            __builder2.OpenElement(63, "div");
            __builder2.AddAttribute(64, "class", "fd-f");
            __builder2.AddMarkupContent(65, "<span class=\"fd-fl\">Who may read it</span>\r\n        ");
            __builder2.OpenComponent<FdSeg>(66);
            __builder2.AddComponentParameter(67, "Full", true);
            __builder2.AddComponentParameter(68, "Label", "Who may read it");
            __builder2.AddComponentParameter(69, "Options", Readers);
            // The segment reads from Restricted, so a section that already has ids opens on
            // "Chosen positions".
            __builder2.AddComponentParameter(70, "Value", Restricted ? "chosen" : "everyone");
            __builder2.AddComponentParameter(71, "ValueChanged", EventCallback.Factory.Create<string>(this, SetReaders));
            __builder2.CloseComponent();
            if (Restricted)
            {
                __builder2.OpenComponent<FdChips>(72);
                __builder2.AddComponentParameter(73, "Label", "Positions that may read it");
                __builder2.AddComponentParameter(74, "Options", Positions);
                // The stored ints are turned back into strings to match the option ids from
                // Positions.
                __builder2.AddComponentParameter(75, "Selected", (IReadOnlyCollection<string>)(_s.RestrictedToPositionIds ?? []).Select(i => i.ToString()).ToList());
                __builder2.AddComponentParameter(76, "Toggle", EventCallback.Factory.Create<string>(this, ToggleReader));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(77, "\r\n            ");
                __builder2.AddMarkupContent(78, "<span class=\"fd-fh\">Others see the section's title and nothing under it.</span>");
            }
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
    }
}
