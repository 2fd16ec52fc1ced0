/*
 * Renders a Blazor bar from parameters. Each service chip, plus one extra chip for ended services
 * when there are any, is drawn by a single hand-written BuildRenderTree. The component owns only
 * two flags, one per popup menu, and every toggle that opens one menu clears the other. Picks of a
 * chip, period or ended service, and the way back, are passed to the parent as keys through the
 * EventCallback parameters. The component never changes any Picked value itself: the parent has to
 * supply new Chips, Periods or Ended for a pick to show. Because each callback is created with
 * this as its receiver, the bar re-renders after every handler and reflects the flags.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The profile's "Service Memberships" bar: one chip per service this person serves. The picked
/// chip carries a menu of that service's periods and, when a past period is shown, a way back to
/// the current one. Services the person has ended are gathered in a last chip with its own menu.
/// </summary>
public class ProfileServiceBar : ComponentBase
{
    /// <summary>Raised with the key of a chip that was not already picked.</summary>
    [Parameter] public EventCallback<string> OnChip { get; set; }
    /// <summary>Which period the person picked.</summary>
    [Parameter] public EventCallback<string> OnPeriod { get; set; }
    /// <summary>The detail shows a past period — offer the way back.</summary>
    [Parameter] public bool ShowBack { get; set; }
    /// <summary>The way back to the current period.</summary>
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>Which ended service the person picked.</summary>
    [Parameter] public EventCallback<string> OnEnded { get; set; }
    /// <summary>Shown at the end of the bar's top row, after the chips.</summary>
    [Parameter] public RenderFragment? End { get; set; }
    /// <summary>Shown under the bar's top row.</summary>
    [Parameter] public RenderFragment? Below { get; set; }

    /// <summary>Written to the bar's data-tour attribute.</summary>
    [Parameter] public string? Tour { get; set; }

    /// <summary>The main chips.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<ServiceBarChip> Chips { get; set; } = [];
    /// <summary>The selected chip's periods.</summary>
    [Parameter] public IReadOnlyList<ServiceBarItem> Periods { get; set; } = [];
    /// <summary>The label of the button that opens the periods menu.</summary>
    [Parameter] public string PeriodsWord { get; set; } = "";
    /// <summary>Services this person served and ended.</summary>
    [Parameter] public IReadOnlyList<ServiceBarItem> Ended { get; set; } = [];
    /// <summary>The accessible label of the bar and its chip group.</summary>
    [Parameter] public string AriaLabel { get; set; } = "Services";

    /// <summary>
    /// True while the periods popup is drawn under the picked chip. It is cleared by the scrim,
    /// Escape, picking a period, Back, picking any chip, or opening the ended menu.
    /// </summary>
    private bool _periodsOpen;
    /// <summary>
    /// True while the ended-services popup is drawn. It is cleared by the scrim, Escape, picking an
    /// ended service, picking any chip, or opening the periods menu.
    /// </summary>
    private bool _endedOpen;

    /// <summary>
    /// Each sequence number is a literal tied to one call site, so the diff can match elements
    /// across renders. The numbers repeat on every loop pass, which is correct for loops. New
    /// elements need new unique literals, never computed values.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "psb");
        builder.AddAttribute(2, "aria-label", AriaLabel);
        // When Tour is null, Blazor leaves the data-tour attribute out entirely.
        builder.AddAttribute(3, "data-tour", Tour);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "psb-top");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "psb-chips");
        builder.AddAttribute(8, "role", "group");
        builder.AddAttribute(9, "aria-label", AriaLabel);

        foreach (var chip in Chips)
        {
            // The click lambda below captures c, so each chip's button passes its own chip to
            // PickChip.
            var c = chip;
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "psb-chip");
            // data-on is "1" for picked chips and "0" otherwise. It is always present, unlike
            // data-cur.
            builder.AddAttribute(12, "data-on", c.Picked ? "1" : "0");
            builder.AddAttribute(13, "title", c.Hover);

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "psb-face");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "aria-pressed", c.Picked ? "true" : "false");
            // The screen-reader label joins the non-blank parts. For example, Name "Choir", Dates
            // "2019–", Lead null and Line "Tenor" give "Choir, 2019–, Tenor".
            builder.AddAttribute(18, "aria-label", ChipName(c));
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickChip(c)));

            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "psb-1");
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "psb-n");
            builder.AddContent(24, c.Name);
            builder.CloseElement();
            // A raw newline between the spans keeps whitespace between the inline elements, as a
            // template would.
            builder.AddMarkupContent(25, "\n");
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "psb-d");
            // A null value drops data-cur, so the attribute appears only on a chip that is both
            // picked and current.
            builder.AddAttribute(28, "data-cur", c.Picked && c.Current ? "1" : null);
            builder.AddContent(29, c.Dates);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n");

            // psb-2 is the wide second line: the optional lead followed by Line. psb-2n below is
            // the narrow alternative.
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "psb-2");
            if (c.Lead is { } lead)
            {
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "psb-lead");
                builder.AddContent(35, lead);
                builder.CloseElement();
            }
            builder.AddContent(36, c.Line);
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n");

            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "psb-2n");
            // The narrow line shows dates only on the picked chip. Unpicked chips show just Short.
            if (c.Picked)
            {
                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "psb-d");
                builder.AddAttribute(42, "data-cur", c.Current ? "1" : null);
                builder.AddContent(43, c.Dates);
                builder.CloseElement();
            }
            // A picked chip with a lead shows the lead in place of Short. A picked chip without
            // one shows its dates followed by Short.
            if (c.Lead is { } narrowLead && c.Picked)
            {
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "psb-lead");
                builder.AddContent(46, narrowLead);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(47, c.Short);
            }
            builder.CloseElement();
            builder.CloseElement();

            // Side links appear only on the picked chip, and only when there is a periods menu or
            // a way back to offer.
            if (c.Picked && (Periods.Count > 0 || ShowBack))
            {
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "psb-side");
                if (Periods.Count > 0)
                {
                    builder.OpenElement(50, "button");
                    builder.AddAttribute(51, "class", "psb-link");
                    builder.AddAttribute(52, "type", "button");
                    builder.AddAttribute(53, "aria-haspopup", "menu");
                    builder.AddAttribute(54, "aria-expanded", _periodsOpen ? "true" : "false");
                    // With PeriodsWord "Terms" and Name "Choir", this reads "Terms: choose another
                    // period of Choir".
                    builder.AddAttribute(55, "aria-label", PeriodsWord + ": choose another period of " + c.Name);
                    builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // Opening the periods menu closes the ended menu, so at most one popup is
                        // open.
                        _endedOpen = false;
                        _periodsOpen = !_periodsOpen;
                    }));
                    builder.AddContent(57, PeriodsWord);
                    // The caret is decoration and hidden from assistive technology.
                    builder.AddMarkupContent(58, "<span class=\"psb-caret\" aria-hidden=\"true\">▾</span>");
                    builder.CloseElement();
                }
                if (ShowBack)
                {
                    builder.OpenElement(59, "button");
                    builder.AddAttribute(60, "class", "psb-link");
                    builder.AddAttribute(61, "type", "button");
                    builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
                    builder.AddContent(63, "Back to current");
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The popup sits inside the picked chip's div. A scrim comes first, and any click
                // on it closes the menu without a pick.
                if (_periodsOpen)
                {
                    builder.OpenElement(64, "div");
                    builder.AddAttribute(65, "class", "psb-scrim");
                    builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _periodsOpen = false; }));
                    builder.CloseElement();
                    builder.AddMarkupContent(67, "\n");

                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "psb-pop");
                    builder.AddAttribute(70, "role", "menu");
                    builder.AddAttribute(71, "aria-label", "Periods of " + c.Name);
                    // Escape inside either menu closes both menus through OnMenuKey.
                    builder.AddAttribute(72, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnMenuKey));
                    builder.OpenElement(73, "span");
                    builder.AddAttribute(74, "class", "psb-pop-h");
                    builder.AddContent(75, "Periods of ");
                    builder.AddContent(76, c.Name);
                    builder.CloseElement();

                    // One radio-style row per period. aria-checked follows each item's Picked,
                    // which the parent supplies.
                    foreach (var period in Periods)
                    {
                        var i = period;
                        builder.OpenElement(77, "button");
                        builder.AddAttribute(78, "class", "psb-row");
                        builder.AddAttribute(79, "type", "button");
                        builder.AddAttribute(80, "role", "menuitemradio");
                        builder.AddAttribute(81, "aria-checked", i.Picked ? "true" : "false");
                        // A click passes this row's key up and closes the menu.
                        builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickPeriod(i)));
                        builder.OpenElement(83, "span");
                        builder.AddAttribute(84, "class", "psb-row-1");
                        builder.AddContent(85, i.Title);
                        builder.CloseElement();
                        builder.AddMarkupContent(86, "\n");
                        builder.OpenElement(87, "span");
                        builder.AddAttribute(88, "class", "psb-row-2");
                        builder.AddContent(89, i.Line);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        // The ended chip exists only when at least one ended service is given. Its data-on is
        // always "0", so it never looks picked.
        if (Ended.Count > 0)
        {
            // Singular only for exactly one. For example, 3 ended services give the label "3 ended
            // services: choose one".
            var noun = Ended.Count == 1 ? "service" : "services";

            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "psb-chip psb-ended");
            builder.AddAttribute(92, "data-on", "0");

            builder.OpenElement(93, "button");
            builder.AddAttribute(94, "class", "psb-face");
            builder.AddAttribute(95, "type", "button");
            builder.AddAttribute(96, "aria-haspopup", "menu");
            builder.AddAttribute(97, "aria-expanded", _endedOpen ? "true" : "false");
            builder.AddAttribute(98, "aria-label", $"{Ended.Count} ended {noun}: choose one");
            // Opening the ended menu closes the periods menu, mirroring the periods toggle.
            builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _periodsOpen = false;
                _endedOpen = !_endedOpen;
            }));
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "psb-1");
            builder.OpenElement(102, "span");
            builder.AddAttribute(103, "class", "psb-n");
            // The face shows the count then " ended", e.g. "2 ended", with a hidden caret.
            builder.AddContent(104, Ended.Count);
            builder.AddContent(105, " ended");
            builder.AddMarkupContent(106, "<span class=\"psb-caret\" aria-hidden=\"true\">▾</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(107, "\n");
            builder.OpenElement(108, "span");
            builder.AddAttribute(109, "class", "psb-2");
            // Wide and narrow lines show the same noun, since this chip has no separate short
            // text.
            builder.AddContent(110, noun);
            builder.CloseElement();
            builder.AddMarkupContent(111, "\n");
            builder.OpenElement(112, "span");
            builder.AddAttribute(113, "class", "psb-2n");
            builder.AddContent(114, noun);
            builder.CloseElement();
            builder.CloseElement();

            // Same scrim-then-menu structure as the periods popup, placed inside the ended chip.
            if (_endedOpen)
            {
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, "class", "psb-scrim");
                builder.AddAttribute(117, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _endedOpen = false; }));
                builder.CloseElement();
                builder.AddMarkupContent(118, "\n");

                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "class", "psb-pop");
                builder.AddAttribute(121, "role", "menu");
                builder.AddAttribute(122, "aria-label", "Ended services");
                builder.AddAttribute(123, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnMenuKey));
                builder.AddMarkupContent(124, "<span class=\"psb-pop-h\">Ended services</span>");

                foreach (var ended in Ended)
                {
                    var i = ended;
                    builder.OpenElement(125, "button");
                    builder.AddAttribute(126, "class", "psb-row");
                    builder.AddAttribute(127, "type", "button");
                    builder.AddAttribute(128, "role", "menuitemradio");
                    builder.AddAttribute(129, "aria-checked", i.Picked ? "true" : "false");
                    // A click passes the ended service's key up and closes the menu.
                    builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickEnded(i)));
                    builder.OpenElement(131, "span");
                    builder.AddAttribute(132, "class", "psb-row-1");
                    builder.AddContent(133, i.Title);
                    builder.CloseElement();
                    builder.AddMarkupContent(134, "\n");
                    builder.OpenElement(135, "span");
                    builder.AddAttribute(136, "class", "psb-row-2");
                    builder.AddContent(137, i.Line);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // Closes the chip group. End, when given, is placed after it inside the top row.
        builder.CloseElement();

        if (End != null)
        {
            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "psb-end");
            builder.AddContent(140, End);
            builder.CloseElement();
        }
        // Closes the top row. Below, when given, goes under it inside the section.
        builder.CloseElement();

        if (Below != null)
        {
            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "class", "psb-below");
            builder.AddContent(143, Below);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>A chip's name as a screen reader should hear it: its non-blank name, dates, lead and line.</summary>
    private static string ChipName(ServiceBarChip c) =>
        string.Join(", ", new[] { c.Name, c.Dates, c.Lead, c.Line }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>Picking the one chip that is picked does nothing.</summary>
    private async Task PickChip(ServiceBarChip chip)
    {
        // Any chip click closes both menus, even a click on the chip that is already picked. Only
        // an unpicked chip raises OnChip with its key.
        _periodsOpen = _endedOpen = false;
        if (!chip.Picked) await OnChip.InvokeAsync(chip.Key);
    }

    private async Task PickPeriod(ServiceBarItem item)
    {
        _periodsOpen = false;
        // The menu flag is cleared before awaiting the parent, so the re-render after the callback
        // no longer draws the popup.
        await OnPeriod.InvokeAsync(item.Key);
    }

    private async Task PickEnded(ServiceBarItem item)
    {
        // Same order as PickPeriod: close first, then pass the key up.
        _endedOpen = false;
        await OnEnded.InvokeAsync(item.Key);
    }

    private async Task Back()
    {
        _periodsOpen = false;
        // Only the periods menu is closed here, because the back link exists only on the picked
        // chip next to that menu.
        await OnBack.InvokeAsync();
    }

    private void OnMenuKey(KeyboardEventArgs e)
    {
        // Only Escape is handled. It closes whichever menu is open, and every other key is
        // ignored.
        if (e.Key == "Escape") _periodsOpen = _endedOpen = false;
    }
}
