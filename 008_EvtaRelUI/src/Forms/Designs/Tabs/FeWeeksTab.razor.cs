/*
 * Edits two lists in the form draft editor reached through Ctx: the weeks the form runs over, with
 * how many days apart they open, and the people asked for when the form starts. Every edit goes
 * through Change, which applies the mutation to Ed and then calls Ctx.Changed. Rows are rebuilt
 * from Ed on each render, and each row's inputs and buttons act on that row's index at the time of
 * that render. Remove buttons appear only where WhyWeekStays or WhyNamedStays return null;
 * otherwise the returned reason is shown as a tooltip.
 */
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using EvtaRel.UI.Components;

namespace EvtaRel.UI.Forms.Designs.Tabs;

public class FeWeeksTab : ComponentBase
{
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = default!;

    private FormDraftEditor Ed => Ctx.Ed;

    /// <summary>
    /// Runs the edit first and only then calls Ctx.Changed, so whatever reacts to that call sees
    /// the draft already updated; a handler that bypassed this wrapper would mutate without that
    /// call.
    /// </summary>
    private void Change(Action edit) { edit(); Ctx.Changed(); }

    /// <summary>
    /// The name comes from the count before the add, so with two weeks the new one is called Week
    /// 3; it is a plain string and does not follow later moves or removals.
    /// </summary>
    private void AddWeek() => Change(() => Ed.AddWeek($"Week {Ed.Weeks.Count + 1}"));
    /// <summary>
    /// The first person gets Buddy as a starting name, and every later one gets Another person,
    /// which the user can then rename.
    /// </summary>
    private void AddNamed() => Change(() => Ed.AddNamed(Ed.Named.Count == 0 ? "Buddy" : "Another person"));

    private void OnEveryDaysChanged(ChangeEventArgs e) => Change(() => Ed.SetEveryDays(Int(e)));

    /// <summary>
    /// Falls back to 7 when the value is missing or not an integer, so "abc" or an empty box sends
    /// 7 while "14" sends 14; any value that parses, zero or negative included, is passed on
    /// unchanged.
    /// </summary>
    private static int Int(ChangeEventArgs e)
        => int.TryParse(e.Value?.ToString(), out var n) ? n : 7;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fd-setg");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "fd-setr");
        builder.AddMarkupContent(4, "<label class=\"fd-setl\" for=\"fd-wk-every\">Weeks open</label>\r\n        ");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "fd-affix");
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "id", "fd-wk-every");
        builder.AddAttribute(9, "class", "fd-in fd-in-short");
        builder.AddAttribute(10, "inputmode", "numeric");
        // Shows the stored value, not the typed text, so after a fallback the box reads 7 once the
        // component re-renders after the change handler.
        builder.AddAttribute(11, "value", Ed.Body.Weeks.EveryDays);
        builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnEveryDaysChanged));
        builder.CloseElement();
        builder.AddMarkupContent(13, "<span class=\"fd-k\">days apart</span>");
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n        ");
        builder.AddMarkupContent(15, "<span class=\"fd-k\">Week 1 opens on the start date. Each week's answers are due the day before the next one opens.</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n\r\n");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "fd-rows");
        // Rows have no @key, so Blazor's diff matches them by position; after a move, the elements
        // at each position are updated in place from the reordered list.
        for (var i = 0; i < Ed.Weeks.Count; i++)
        {
            // Copies the loop counter because a for loop shares one variable across iterations;
            // closures that captured i directly would all see Ed.Weeks.Count when clicked.
            var at = i;
            var week = Ed.Weeks[at];
            // A null reason means the week may be removed; any other string becomes the tooltip of
            // the Holds sections label shown in place of the remove button.
            var why = Ed.WhyWeekStays(at);
            // Collects, in section order, the titles of sections whose Week key matches this week,
            // so sections titled Intro and Goals show as "Intro, Goals".
            var titles = Ed.Body.Sections
                .Where(s => s.Week == week.Key)
                .Select(s => s.Title)
                .ToList();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "fd-row fd-row-tall");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "fd-chip-s");
            builder.AddContent(23, at + 1);
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n            ");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "fd-rmain");
            builder.OpenElement(27, "input");
            builder.AddAttribute(28, "class", "fd-in");
            builder.AddAttribute(29, "aria-label", $"Week {at + 1} name");
            builder.AddAttribute(30, "value", week.Name);
            builder.AddAttribute(31, "maxlength", "80");
            // Passes the text as typed, with a null value becoming an empty string.
            builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Change(() => Ed.RenameWeek(at, e.Value?.ToString() ?? string.Empty))));
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n                ");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "fd-k");
            builder.AddContent(36, titles.Count == 0 ? "No sections yet" : string.Join(", ", titles));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n            ");

            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "class", "fd-ico");
            builder.AddAttribute(41, "title", "Move up");
            builder.AddAttribute(42, "aria-label", $"Move week {at + 1} up");
            // The first week cannot move up and the last cannot move down; with a single week,
            // both buttons are disabled.
            builder.AddAttribute(43, "disabled", at == 0);
            builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Change(() => Ed.MoveWeek(at, -1))));
            builder.OpenComponent<DsStrokeIcon>(45);
            builder.AddComponentParameter(46, "Kind", "chev-up");
            builder.AddComponentParameter(47, "Size", "14px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n            ");

            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "type", "button");
            builder.AddAttribute(51, "class", "fd-ico");
            builder.AddAttribute(52, "title", "Move down");
            builder.AddAttribute(53, "aria-label", $"Move week {at + 1} down");
            builder.AddAttribute(54, "disabled", at == Ed.Weeks.Count - 1);
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Change(() => Ed.MoveWeek(at, 1))));
            builder.OpenComponent<DsStrokeIcon>(56);
            builder.AddComponentParameter(57, "Kind", "chev-down");
            builder.AddComponentParameter(58, "Size", "14px");
            builder.CloseComponent();
            builder.CloseElement();

            if (why == null)
            {
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "type", "button");
                builder.AddAttribute(61, "class", "fd-ico");
                builder.AddAttribute(62, "title", "Remove week");
                builder.AddAttribute(63, "aria-label", $"Remove week {at + 1}");
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Change(() => Ed.RemoveWeek(at))));
                builder.AddMarkupContent(65, "✕");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(66, "span");
                builder.AddAttribute(67, "class", "fd-k");
                builder.AddAttribute(68, "title", why);
                builder.AddContent(69, "Holds sections");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(70, "button");
        builder.AddAttribute(71, "type", "button");
        builder.AddAttribute(72, "class", "fd-add");
        builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddWeek));
        builder.OpenComponent<DsStrokeIcon>(74);
        builder.AddComponentParameter(75, "Kind", "plus");
        builder.AddComponentParameter(76, "Size", "13px");
        builder.CloseComponent();
        builder.AddContent(77, " Add a week");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(78, "\r\n\r\n");
        builder.AddMarkupContent(79, "<div class=\"fd-setg\"><div class=\"fd-setr\"><span class=\"fd-setl\">Asked for at the start</span>\r\n        <span class=\"fd-k\">People named when the form is started, such as a buddy. A step can be done by them, whatever their rank.</span></div></div>\r\n");

        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "fd-rows");
        for (var i = 0; i < Ed.Named.Count; i++)
        {
            var at = i;
            // person is the record as rendered; each save below builds a copy with one field
            // replaced, so the Label and Help inputs each carry the other field's value from this
            // render.
            var person = Ed.Named[at];
            var why = Ed.WhyNamedStays(at);

            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "fd-row fd-row-tall");
            builder.OpenElement(84, "span");
            builder.AddAttribute(85, "class", "fd-rmain");
            builder.OpenElement(86, "input");
            builder.AddAttribute(87, "class", "fd-in");
            builder.AddAttribute(88, "aria-label", "Name of the person asked for");
            builder.AddAttribute(89, "value", person.Label);
            builder.AddAttribute(90, "maxlength", "60");
            builder.AddAttribute(91, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Change(() => Ed.SaveNamed(at, person with { Label = e.Value?.ToString() ?? string.Empty }))));
            builder.CloseElement();
            builder.AddMarkupContent(92, "\r\n                ");
            builder.OpenElement(93, "input");
            builder.AddAttribute(94, "class", "fd-in");
            // Lower-cases the current name into the label, so a person called Buddy gives "What
            // the buddy does".
            builder.AddAttribute(95, "aria-label", "What the " + person.Label.ToLowerInvariant() + " does");
            builder.AddAttribute(96, "placeholder", "What they do, in a line");
            builder.AddAttribute(97, "value", person.Help);
            builder.AddAttribute(98, "maxlength", "200");
            builder.AddAttribute(99, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Change(() =>
                {
                    var text = e.Value?.ToString();
                    // An empty box stores null for Help, not an empty string.
                    Ed.SaveNamed(at, person with { Help = string.IsNullOrEmpty(text) ? null : text });
                })));
            builder.CloseElement();
            builder.CloseElement();

            // Same rule as for weeks: a null reason allows removal, and any other reason becomes
            // the tooltip of the Does a step label.
            if (why == null)
            {
                builder.OpenElement(100, "button");
                builder.AddAttribute(101, "type", "button");
                builder.AddAttribute(102, "class", "fd-ico");
                builder.AddAttribute(103, "title", "Remove");
                builder.AddAttribute(104, "aria-label", "Remove " + person.Label);
                builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Change(() => Ed.RemoveNamed(at))));
                builder.AddMarkupContent(106, "✕");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(107, "span");
                builder.AddAttribute(108, "class", "fd-k");
                builder.AddAttribute(109, "title", why);
                builder.AddContent(110, "Does a step");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(111, "button");
        builder.AddAttribute(112, "type", "button");
        builder.AddAttribute(113, "class", "fd-add");
        builder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNamed));
        builder.OpenComponent<DsStrokeIcon>(115);
        builder.AddComponentParameter(116, "Kind", "plus");
        builder.AddComponentParameter(117, "Size", "13px");
        builder.CloseComponent();
        builder.AddContent(118, " Ask for a person");
        builder.CloseElement();
        builder.CloseElement();
    }
}
