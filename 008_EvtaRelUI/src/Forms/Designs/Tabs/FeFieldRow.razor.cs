/*
 * Renders one field row of the form editor and turns its buttons into edits on the shared editor
 * in Ctx. The row looks its field up again on every render from At (section and index), so it
 * follows the current body after moves; if nothing sits at that position, nothing renders. Every
 * edit goes through Change, which applies the edit and then calls Ctx.Changed. Delete and Take off
 * are two steps: the parent owns Confirming through ConfirmingChanged. The row shows a panel
 * listing what depends on the field, or one offering to take it off new forms when it cannot be
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Tabs
{
    /// <summary>
    /// One row of the editor, with its controls.
    /// </summary>
    public class FeFieldRow : ComponentBase
    {
        /// <summary>
        /// Returns only the English ordinal suffix for n. For example, 1 gives "st", 22 gives "nd",
        /// 103 gives "rd", and 11, 112 and 4 give "th". A negative n such as -1 has a remainder of
        /// -1, which falls through to "th".
        /// </summary>
        private static string Th(int n)
        {
            // The teens are checked first because 11 to 13 end in 1 to 3 but take "th". For 112,
            // mod is 12, so "th"; checking 112 % 10 = 2 alone would give "nd".
            int mod = n % 100;
            string suffix;

            if (mod is 11 or 12 or 13)
            {
                suffix = "th";
            }
            else
            {
                suffix = (n % 10) switch
                {
                    1 => "st",
                    2 => "nd",
                    3 => "rd",
                    _ => "th"
                };
            }

            return suffix;
        }

        /// <summary>
        /// The field, found again from where it sits.
        /// </summary>
        private FormFieldDef? Field
        {
            get
            {
                // ElementAtOrDefault gives null for an index out of range, so a position left
                // stale by a delete or move yields a null field instead of an exception.
                FormSectionDef? s = Ctx.Ed.Body.Sections.ElementAtOrDefault(At.Section);
                return s is null ? null : s.Fields.ElementAtOrDefault(At.Index);
            }
        }

        [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

        /// <summary>
        /// Holds the section index, the index within that section, and Count, the number of fields
        /// in the section. Count drives whether Move down is disabled.
        /// </summary>
        [Parameter, EditorRequired] public FeRowAt At { get; set; }

        /// <summary>
        /// Whether this field is up for removal, so its warning sits under it.
        /// </summary>
        [Parameter] public bool Confirming { get; set; }

        /// <summary>
        /// The parent holds the flag. The row asks for a new value through this callback and only
        /// sees the change when the parent passes Confirming back.
        /// </summary>
        [Parameter] public EventCallback<bool> ConfirmingChanged { get; set; }

        /// <summary>
        /// The numbered label shown for the row, if any.
        /// </summary>
        [Parameter] public int? Number { get; set; }

        /// <summary>
        /// Whether this row sits under another. A question that already says which one it
        /// depends on does not say it twice.
        /// </summary>
        [Parameter] public bool Nested { get; set; }

        /// <summary>
        /// Whether this row is not asked on the path being shown.
        /// </summary>
        [Parameter] public bool Skip { get; set; }

        /// <summary>
        /// A note about the condition this row takes part in, if any.
        /// </summary>
        [Parameter] public FormConditionCheck? Check { get; set; }

        /// <summary>
        /// When false, no drag grip is rendered. The move buttons are still shown.
        /// </summary>
        [Parameter] public bool Draggable { get; set; } = true;

        /// <summary>
        /// Applies the edit and then tells the editor context through Ctx.Changed. Every mutation
        /// in this row goes through here, so calling an edit on Ctx.Ed directly would skip that
        /// notification.
        /// </summary>
        private void Change(Action edit)
        {
            edit();
            Ctx.Changed();
        }

        /// <summary>
        /// What waits on the field being deleted, named rather than numbered.
        /// </summary>
        private IReadOnlyList<string> Waiting
        {
            get
            {
                // Ed.DependsOn receives the field key and a resolver that maps a key to the Name
                // of the matching entry in Ctx.Types, or null when none matches. The list is
                // rebuilt on every read, and a render can read it more than once.
                FormFieldDef? f = Field;
                return f is null
                    ? Array.Empty<string>()
                    : Ctx.Ed.DependsOn(f.Key, k => Ctx.Types.FirstOrDefault(t => t.Key == k)?.Name);
            }
        }

        private async Task DeleteAsync()
        {
            // If something depends on the field, a click only opens or closes the confirmation
            // panel. Otherwise the field is deleted at once.
            if (Waiting.Count > 0)
            {
                // Sending the opposite of Confirming makes a second Delete click close the panel.
                await ConfirmingChanged.InvokeAsync(!Confirming);
            }
            else
            {
                Change(() => Ctx.Ed.Delete(At.Section, At.Index));
            }
        }

        private async Task DeleteNowAsync()
        {
            Change(() => Ctx.Ed.Delete(At.Section, At.Index));

            await ConfirmingChanged.InvokeAsync(false);
        }

        private async Task TakeOff()
        {
            // Marks the field off rather than removing it, then closes the panel.
            Change(() => Ctx.Ed.SetOff(At.Section, At.Index, true));

            await ConfirmingChanged.InvokeAsync(false);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            FormFieldDef? f = Field;
            if (f is null)
            {
                return;
            }

            // This label is reused in the row text, the aria-labels and both confirmation panels.
            string name = FormDesignWords.RowLabel(f);

            // What is wrong with this row and nothing else's, so the row can say it where
            // the fix is.
            List<string> problems = Ctx.Marked
                .Where(p => p.Field == f.Key)
                .Select(p => p.Message)
                .ToList();

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "fd-row");
            __builder.AddAttribute(2, "id", FeContext.RowId(f.Key));
            __builder.AddAttribute(3, "data-off", f.Off ? "1" : "0");
            __builder.AddAttribute(4, "data-bad", problems.Count > 0 ? "1" : "0");
            // Blazor omits an attribute whose value is null, so data-skip appears only on skipped
            // rows.
            __builder.AddAttribute(5, "data-skip", Skip ? "1" : null);

            if (Draggable)
            {
                __builder.AddMarkupContent(6, "<span class=\"fd-grip\" aria-hidden=\"true\" title=\"Drag to move\">⠿</span>");
            }

            if (Number is { } n)
            {
                __builder.OpenElement(7, "span");
                __builder.AddAttribute(8, "class", "fd-rn");
                // For example, n = 3 gives the title "Asked 3rd".
                __builder.AddAttribute(9, "title", $"Asked {n}{Th(n)}");
                __builder.AddContent(10, n);
                __builder.CloseElement();
            }

            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "fd-mv");

            __builder.OpenElement(13, "button");
            __builder.AddAttribute(14, "type", "button");
            __builder.AddAttribute(15, "class", "fd-mvb");
            __builder.AddAttribute(16, "title", "Move up");
            __builder.AddAttribute(17, "aria-label", "Move " + name + " up");
            // The first row cannot move up. Blazor leaves out the disabled attribute when its
            // value is false.
            __builder.AddAttribute(18, "disabled", At.Index == 0);
            __builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Change(() => Ctx.Ed.MoveField(At.Section, At.Index, -1))));
            __builder.OpenComponent<DsStrokeIcon>(20);
            __builder.AddComponentParameter(21, "Kind", "chev-up");
            __builder.AddComponentParameter(22, "Size", "12px");
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.AddMarkupContent(23, "\r\n        ");

            __builder.OpenElement(24, "button");
            __builder.AddAttribute(25, "type", "button");
            __builder.AddAttribute(26, "class", "fd-mvb");
            __builder.AddAttribute(27, "title", "Move down");
            __builder.AddAttribute(28, "aria-label", "Move " + name + " down");
            // The last index is Count - 1. For example, with Count 4 the row at index 3 has Move
            // down disabled.
            __builder.AddAttribute(29, "disabled", At.Index == At.Count - 1);
            __builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Change(() => Ctx.Ed.MoveField(At.Section, At.Index, 1))));
            __builder.OpenComponent<DsStrokeIcon>(31);
            __builder.AddComponentParameter(32, "Kind", "chev-down");
            __builder.AddComponentParameter(33, "Size", "12px");
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.CloseElement();

            __builder.AddMarkupContent(34, "\r\n    ");

            __builder.OpenElement(35, "button");
            __builder.AddAttribute(36, "type", "button");
            __builder.AddAttribute(37, "class", "fd-rmain");
            __builder.AddAttribute(38, "title", "Edit field");
            __builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Ctx.Open(new FeOpenField(At.Section, At.Index, null))));

            __builder.OpenElement(40, "span");
            __builder.AddAttribute(41, "class", "fd-rl");
            __builder.AddContent(42, name);
            __builder.CloseElement();

            __builder.AddMarkupContent(43, "\r\n        ");

            __builder.OpenElement(44, "span");
            __builder.AddAttribute(45, "class", "fd-badges");

            __builder.OpenElement(46, "span");
            __builder.AddAttribute(47, "class", "fd-k");
            __builder.AddContent(48, FormDesignWords.Kind(f.Kind));
            __builder.CloseElement();

            // Nested rows drop badges whose label starts with "Shown when ", unless
            // FormFieldTree.BadgeSaysMore(f) is true. Rows that are not nested keep every badge.
            // The comparison is ordinal, so the prefix match does not depend on culture.
            foreach (var b in FormFieldBadges.For(f, Ctx.Ed.BadgeContext(f))
                         .Where(bd => !Nested || FormFieldTree.BadgeSaysMore(f)
                                      || !bd.Label.StartsWith("Shown when ", StringComparison.Ordinal)))
            {
                __builder.OpenElement(49, "span");
                __builder.AddAttribute(50, "class", "fd-bdg");
                __builder.AddAttribute(51, "data-t", b.Tone);
                __builder.AddContent(52, b.Label);
                __builder.CloseElement();
            }

            if (Skip)
            {
                __builder.AddMarkupContent(53, "<span class=\"fd-rskip\">Not asked on this path</span>");
            }

            __builder.CloseElement();

            // The choices area appears only for kinds that have options. A named options list
            // shows just the list's name; otherwise each choice is listed.
            if (FormFieldTraits.HasOptions(f.Kind))
            {
                __builder.OpenElement(54, "span");
                __builder.AddAttribute(55, "class", "fd-rch");
                if (f.OptionsList is { } list)
                {
                    __builder.OpenElement(56, "span");
                    __builder.AddAttribute(57, "class", "fd-k");
                    __builder.AddContent(58, "Choices from ");
                    __builder.AddContent(59, FormDesignWords.ListName(list));
                    __builder.CloseElement();
                }
                else
                {
                    // Choices whose label is empty or only whitespace are skipped.
                    foreach (var option in f.Options.Where(o => o.Label.Trim().Length > 0))
                    {
                        __builder.OpenElement(60, "span");
                        __builder.AddAttribute(61, "class", "fd-rchi");
                        // data-one marks the choices of a OneChoice field.
                        __builder.AddAttribute(62, "data-one", f.Kind == FormFieldKind.OneChoice ? "1" : "0");
                        __builder.AddContent(63, option.Label);
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
            }

            __builder.CloseElement();

            // A field that is off offers only "Put back on new forms". A field that is on gets
            // Duplicate and possibly Add follow-up and Delete or Take off.
            if (!f.Off)
            {
                // Follow-up needs both an editor that is not held and a field that can drive a
                // rule.
                if (!Ctx.Ed.IsHeld && FormFieldTraits.CanDriveRule(f))
                {
                    __builder.OpenElement(64, "button");
                    __builder.AddAttribute(65, "type", "button");
                    __builder.AddAttribute(66, "class", "fd-tbtn");
                    __builder.AddAttribute(67, "title", "Add a question under this one, shown only for the answers you pick");
                    __builder.AddAttribute(68, "aria-label", "Add a follow-up to " + name);
                    __builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => Ctx.Open(new FeOpenField(At.Section, null, f.Key))));
                    __builder.AddContent(70, "Add follow-up");
                    __builder.CloseElement();
                }

                __builder.OpenElement(71, "button");
                __builder.AddAttribute(72, "type", "button");
                __builder.AddAttribute(73, "class", "fd-tbtn");
                __builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Change(() => Ctx.Ed.Duplicate(At.Section, At.Index))));
                __builder.AddContent(75, "Duplicate");
                __builder.CloseElement();

                // Delete is offered when allowed. Take off is offered only when Delete is not
                // allowed and CanTakeOff is true.
                if (Ctx.Ed.CanDelete(f))
                {
                    __builder.OpenElement(76, "button");
                    __builder.AddAttribute(77, "type", "button");
                    __builder.AddAttribute(78, "class", "fd-tbtn");
                    // aria-expanded is set only when a click would open a panel, that is, when
                    // something waits on the field. A null value leaves the attribute off.
                    __builder.AddAttribute(79, "aria-expanded", Waiting.Count > 0 ? (Confirming ? "true" : "false") : null);
                    __builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
                    __builder.AddContent(81, "Delete");
                    __builder.CloseElement();
                }
                else if (Ctx.Ed.CanTakeOff(f))
                {
                    __builder.OpenElement(82, "button");
                    __builder.AddAttribute(83, "type", "button");
                    __builder.AddAttribute(84, "class", "fd-tbtn");
                    __builder.AddAttribute(85, "aria-expanded", Confirming ? "true" : "false");
                    __builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => ConfirmingChanged.InvokeAsync(!Confirming)));
                    __builder.AddContent(87, "Take off");
                    __builder.CloseElement();
                }
            }
            else
            {
                __builder.OpenElement(88, "button");
                __builder.AddAttribute(89, "type", "button");
                __builder.AddAttribute(90, "class", "fd-tbtn");
                __builder.AddAttribute(91, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Change(() => Ctx.Ed.SetOff(At.Section, At.Index, false))));
                __builder.AddContent(92, "Put back on new forms");
                __builder.CloseElement();
            }

            __builder.CloseElement();

            if (Check is { } check)
            {
                __builder.OpenElement(93, "div");
                __builder.AddAttribute(94, "class", "fd-rbad");
                __builder.AddAttribute(95, "role", "status");
                // When the check is not a problem, data-t is set to "note". When it is a problem,
                // the null value leaves the attribute off.
                __builder.AddAttribute(96, "data-t", check.Problem ? null : "note");
                __builder.OpenComponent<DsStrokeIcon>(97);
                __builder.AddComponentParameter(98, "Kind", "alert");
                __builder.AddComponentParameter(99, "Size", "14px");
                __builder.CloseComponent();
                __builder.AddMarkupContent(100, "\r\n        ");
                __builder.OpenElement(101, "span");
                __builder.AddContent(102, check.Line);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            if (problems.Count > 0)
            {
                __builder.OpenElement(103, "div");
                __builder.AddAttribute(104, "class", "fd-rbad");
                __builder.AddAttribute(105, "role", "status");
                __builder.OpenComponent<DsStrokeIcon>(106);
                __builder.AddComponentParameter(107, "Kind", "alert");
                __builder.AddComponentParameter(108, "Size", "14px");
                __builder.CloseComponent();
                __builder.AddMarkupContent(109, "\r\n        ");
                __builder.OpenElement(110, "span");
                // All of this row's problems are joined with spaces into one line.
                __builder.AddContent(111, string.Join(" ", problems));
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // The panel depends on the field. When it can be deleted, this panel lists everything
            // in Waiting. Otherwise, the take-off panel below appears for a field that is still
            // on.
            if (Confirming && Ctx.Ed.CanDelete(f))
            {
                __builder.OpenElement(112, "div");
                __builder.AddAttribute(113, "class", "fd-lock");
                __builder.AddAttribute(114, "role", "status");

                __builder.OpenElement(115, "span");
                __builder.AddAttribute(116, "class", "fd-lockt");
                __builder.AddContent(117, "Other parts of the form wait on the answer to ");
                __builder.AddContent(118, name);
                __builder.AddContent(119, ". If you delete it:");
                __builder.CloseElement();

                __builder.AddMarkupContent(120, "\r\n        ");

                __builder.OpenElement(121, "ul");
                __builder.AddAttribute(122, "class", "fd-lockl");
                foreach (var w in Waiting)
                {
                    __builder.OpenElement(123, "li");
                    __builder.AddContent(124, w);
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                __builder.AddMarkupContent(125, "\r\n        ");

                __builder.OpenElement(126, "span");
                __builder.AddAttribute(127, "class", "fd-lock-a");
                __builder.OpenElement(128, "button");
                __builder.AddAttribute(129, "type", "button");
                __builder.AddAttribute(130, "class", "fd-btn");
                __builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => ConfirmingChanged.InvokeAsync(false)));
                __builder.AddContent(132, "Keep it");
                __builder.CloseElement();
                __builder.AddMarkupContent(133, "\r\n            ");
                __builder.OpenElement(134, "button");
                __builder.AddAttribute(135, "type", "button");
                __builder.AddAttribute(136, "class", "fd-btn");
                __builder.AddAttribute(137, "data-danger", "1");
                // Deletes through Change and then clears Confirming.
                __builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteNowAsync));
                __builder.AddContent(139, "Delete it");
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.CloseElement();
            }
            else if (Confirming && !f.Off)
            {
                // Filed forms hold an answer under this field, so it can only be taken off
                // new forms.
                __builder.OpenElement(140, "div");
                __builder.AddAttribute(141, "class", "fd-lock");
                __builder.AddAttribute(142, "role", "status");

                __builder.OpenElement(143, "span");
                __builder.AddAttribute(144, "class", "fd-lockt");
                __builder.AddContent(145, "Filed forms hold an answer to ");
                __builder.AddContent(146, name);
                __builder.AddContent(147, ", so it cannot be deleted. Take it off new forms instead: forms already filed keep showing it.");
                __builder.CloseElement();

                __builder.AddMarkupContent(148, "\r\n        ");

                __builder.OpenElement(149, "span");
                __builder.AddAttribute(150, "class", "fd-lock-a");
                __builder.OpenElement(151, "button");
                __builder.AddAttribute(152, "type", "button");
                __builder.AddAttribute(153, "class", "fd-btn");
                __builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => ConfirmingChanged.InvokeAsync(false)));
                __builder.AddContent(155, "Keep it");
                __builder.CloseElement();
                __builder.AddMarkupContent(156, "\r\n            ");
                __builder.OpenElement(157, "button");
                __builder.AddAttribute(158, "type", "button");
                __builder.AddAttribute(159, "class", "fd-btn");
                // Sets the field off through Change and then closes the panel.
                __builder.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TakeOff));
                __builder.AddContent(161, "Take it off new forms");
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.CloseElement();
            }
        }
    }
}
