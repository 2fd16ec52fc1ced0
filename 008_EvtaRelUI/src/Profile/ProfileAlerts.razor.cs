/*
 * Renders a client's alert rows from a ProfileBand in one of three shapes. The shape is picked in
 * BuildRenderTree in a fixed order: Card first, then the compact line while no full read has been
 * asked for, then the default list. Three fields hold view state across renders: the set of rows
 * whose guidance is open, whether the default list shows every alert, and whether the compact line
 * has been opened in full. OnParametersSet clears only the last of these, and only when the Tab
 * parameter changes. Every shape draws its rows through Row, whose read control calls Toggle.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The client's alerts.
///
/// <para><b>Three shapes of the same list.</b></para>
/// <para><c>Card</c> paints a standalone "Client alerts" card listing every alert, each with a pencil, and
/// an Add control for those who may manage alerts. Otherwise the alerts render as a list that shows the
/// first two and can be expanded to all of them. <c>Compact</c> turns that list into one signal line: the
/// first alert plus a "Read in full" control that expands the whole list in place.</para>
///
/// <para><b>One edit target.</b></para>
/// <para>The pencil targets <c>alert:{id}</c>, so editing an alert opens the Profile's own editor.</para>
/// </summary>
public class ProfileAlerts : ComponentBase
{
    /// <summary>The band the alerts render from.</summary>
    [Parameter, EditorRequired] public ProfileBand Band { get; set; } = default!;

    /// <summary>Render one signal line, and only that line, until the person asks for the rest.</summary>
    [Parameter] public bool Compact { get; set; }

    /// <summary>The visible tab, so the "Read in full" expansion resets when the person moves elsewhere.</summary>
    [Parameter] public string? Tab { get; set; }

    [Parameter] public bool ReadOnly { get; set; }

    /// <summary>Paint the standalone alerts card, with its pencils and Add control.</summary>
    [Parameter] public bool Card { get; set; }

    /// <summary>The Profile that hosts this list.</summary>
    [CascadingParameter] public ProfileContext? Ctx { get; set; }

    /// <summary>Which rows have their guidance open, by identity.</summary>
    private readonly HashSet<AlertRow> _open = new();

    /// <summary>
    /// Whether the default list shows every alert instead of the first two; flipped by the Show all
    /// and Show fewer control, and left untouched by tab changes, unlike _full.
    /// </summary>
    private bool _expanded;

    /// <summary>Whether the person has asked for the in-full list. The compact line needs its own
    /// "read in full" into the expanded list.</summary>
    private bool _full;

    /// <summary>The tab the "Read in full" expansion was asked on. It resets whenever the visible tab
    /// changes, so the expanded list never tags along from one tab to the next.</summary>
    private string? _lastTab;

    /// <summary>
    /// Runs on every parameter update but acts only when Tab differs from the last value seen; for
    /// example, moving from "overview" to "funding" clears _full so the compact line returns, while
    /// an unchanged Tab keeps it open.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (_lastTab == Tab) return;
        _lastTab = Tab;
        _full = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The card branch returns early, so Compact, _full and _expanded have no effect on it and
        // every alert is listed.
        if (Card)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "pcard");
            builder.OpenComponent<DsCardHead>(2);
            builder.AddComponentParameter(3, "Title", "Client alerts");
            // A null count leaves the head without a number when there are no alerts.
            builder.AddComponentParameter(4, "Count", Band.HasAlerts ? Band.Alerts.Count : (int?)null);
            builder.AddAttribute(5, "Actions", (RenderFragment)(actions =>
            {
                // Ctx is dereferenced with no null check, so card mode needs a cascading
                // ProfileContext; the Add button calls its Add callback with "alert".
                if (Ctx!.CanManageAlerts)
                {
                    actions.OpenElement(6, "button");
                    actions.AddAttribute(7, "class", "padd");
                    actions.AddAttribute(8, "type", "button");
                    actions.AddAttribute(9, "aria-label", "Add alert");
                    actions.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Add.Invoke("alert")));
                    actions.OpenComponent<DsStrokeIcon>(11);
                    actions.AddComponentParameter(12, "Kind", "plus");
                    actions.AddComponentParameter(13, "Size", "14px");
                    actions.CloseComponent();
                    actions.AddMarkupContent(14, "<span>Add</span>");
                    actions.CloseElement();
                }
            }));
            builder.CloseComponent();
            // With no alerts the card still renders, showing the band's empty text in place of
            // rows.
            if (!Band.HasAlerts)
            {
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "pempty");
                builder.AddContent(17, Band.AlertsEmptyText);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "palerts-rows");
                // Select pairs each alert with its position; the position becomes data-index, and
                // pencils are switched on only here.
                foreach (var (alert, index) in Band.Alerts.Select((a, i) => (a, i)))
                    builder.AddContent(20, Row(alert, index, true));
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        // Outside card mode, a band with no alerts renders nothing at all.
        if (!Band.HasAlerts) return;

        if (Compact && !_full)
        {
            // Reading Alerts[0] relies on HasAlerts meaning at least one alert is present.
            var first = Band.Alerts[0];
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "palerts palerts-line");
            builder.AddAttribute(23, "data-tone", first.KindTone);
            builder.AddAttribute(24, "data-tour", "profile-alerts");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "palerts-glyph");
            builder.OpenComponent<DsStrokeIcon>(27);
            builder.AddComponentParameter(28, "Kind", "alert");
            builder.AddComponentParameter(29, "Size", "16px");
            builder.CloseComponent();
            builder.CloseElement();
            if (Band.ShowAlertCount)
            {
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "palerts-line-count");
                builder.AddContent(32, Band.Alerts.Count);
                builder.AddContent(33, " alerts");
                builder.CloseElement();
            }
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "pbadge palert-kind");
            // Only the safety kind gets the error tone; for other kinds the attribute value is
            // null, and Blazor then leaves the attribute off.
            builder.AddAttribute(36, "data-tone", first.KindTone == "safety" ? "error" : null);
            builder.AddContent(37, first.KindLabel);
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n            ");
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "palerts-line-head");
            builder.AddAttribute(41, "title", first.Headline);
            builder.AddContent(42, first.Headline);
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n            ");
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "padd");
            builder.AddAttribute(46, "type", "button");
            builder.AddAttribute(47, "aria-label", "Read the alerts in full");
            // The event callback re-renders the component, and with _full set the next render
            // skips this branch and draws the full list.
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _full = true));
            builder.AddContent(49, "Read in full");
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "palerts");
        // The expanded and overflow states are written as "1" or "0" strings as hooks for styling.
        builder.AddAttribute(52, "data-expanded", _expanded ? "1" : "0");
        builder.AddAttribute(53, "data-overflow", Band.AlertsOverflow ? "1" : "0");
        builder.OpenComponent<DsCardHead>(54);
        builder.AddComponentParameter(55, "Title", Band.AlertsHeading);
        builder.AddComponentParameter(56, "Count", Band.ShowAlertCount ? Band.Alerts.Count : (int?)null);
        builder.AddAttribute(57, "Lead", (RenderFragment)(lead =>
        {
            lead.OpenElement(58, "span");
            lead.AddAttribute(59, "class", "palerts-glyph");
            lead.OpenComponent<DsStrokeIcon>(60);
            lead.AddComponentParameter(61, "Kind", "alert");
            lead.AddComponentParameter(62, "Size", "16px");
            lead.CloseComponent();
            lead.CloseElement();
        }));
        builder.AddAttribute(63, "Actions", (RenderFragment)(actions =>
        {
            // The show-all toggle appears only with more than one alert; with five alerts
            // collapsed its label reads "Show all 5", and once expanded it reads "Show fewer".
            if (Band.Alerts.Count > 1)
            {
                actions.OpenElement(64, "button");
                actions.AddAttribute(65, "class", "ds-btn-text palerts-more palerts-showall");
                actions.AddAttribute(66, "type", "button");
                actions.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _expanded = !_expanded));
                actions.AddContent(68, _expanded ? "Show fewer" : $"Show all {Band.Alerts.Count}");
                actions.CloseElement();
            }
            // Reaching this list with Compact set means _full is true, so this button clears it
            // and returns to the one-line view.
            if (Compact)
            {
                actions.OpenElement(69, "button");
                actions.AddAttribute(70, "class", "ds-btn-text palerts-more");
                actions.AddAttribute(71, "type", "button");
                actions.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _full = false));
                actions.AddContent(73, "Show less");
                actions.CloseElement();
            }
        }));
        builder.CloseComponent();
        // Collapsed, at most the first two alerts show, so with five alerts only indexes 0 and 1
        // render.
        IEnumerable<AlertRow> shown = _expanded ? Band.Alerts : Band.Alerts.Take(2);
        foreach (var (alert, index) in shown.Select((a, i) => (a, i)))
            builder.AddContent(74, Row(alert, index, false));
        builder.CloseElement();
    }

    /// <summary>
    /// Each row is its own fragment, so its sequence numbers start again at 0; alert, index and
    /// pencil are captured, and the open state is read when the fragment renders.
    /// </summary>
    private RenderFragment Row(AlertRow alert, int index, bool pencil) => builder =>
    {
        // A row stays open across renders as long as the HashSet finds an equal AlertRow in _open.
        var open = _open.Contains(alert);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "palert");
        builder.AddAttribute(2, "data-tone", alert.KindTone);
        builder.AddAttribute(3, "data-index", index);
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "pbadge palert-kind");
        builder.AddAttribute(6, "data-tone", alert.KindTone == "safety" ? "error" : null);
        builder.AddContent(7, alert.KindLabel);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n            ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "palert-body");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "palert-head");
        builder.AddContent(13, alert.Headline);
        builder.CloseElement();
        if (alert.HasMeta)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "pfield-hint");
            builder.AddContent(16, alert.Meta);
            builder.CloseElement();
        }
        // Each guidance part (free detail, plan with optional caption, staff directive) is gated
        // by its own flag, so an open row can show any mix of them.
        if (open)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "palert-detail");
            if (alert.HasFreeDetail)
            {
                builder.OpenElement(19, "p");
                builder.AddAttribute(20, "class", "palert-p");
                builder.AddContent(21, alert.Detail);
                builder.CloseElement();
            }
            if (alert.HasPlan)
            {
                if (alert.HasPlanLabel)
                {
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "palert-cap");
                    builder.AddContent(24, alert.PlanLabel);
                    builder.CloseElement();
                }
                builder.OpenElement(25, "ul");
                builder.AddAttribute(26, "class", "palert-steps");
                foreach (var step in alert.PlanSteps)
                {
                    builder.OpenElement(27, "li");
                    builder.AddContent(28, step);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            if (alert.HasDirective)
            {
                builder.AddMarkupContent(29, "<div class=\"palert-cap\">FOR STAFF</div>\n                            ");
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "palert-directive");
                builder.AddContent(32, alert.StaffDirective);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n            ");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "palert-acts");
        // The read control shows only for rows with detail; its label flips between the row's
        // ReadLabel and "Less".
        if (alert.HasDetail)
        {
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "class", "pctl");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(alert)));
            builder.AddContent(40, open ? "Less" : alert.ReadLabel);
            builder.CloseElement();
        }
        // Pencils appear only in card mode; an alert with Id 12 gets the scope "alert:12".
        if (pencil)
        {
            builder.OpenComponent<ProfilePencil>(41);
            builder.AddComponentParameter(42, "Alerts", true);
            builder.AddComponentParameter(43, "Scope", $"alert:{alert.Id}");
            builder.AddComponentParameter(44, "Title", "Edit this alert");
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    private void Toggle(AlertRow alert)
    {
        // Remove returns false when the row is absent, and the row is then added, so one call
        // flips its open state; the event callback's re-render shows the change.
        if (!_open.Remove(alert)) _open.Add(alert);
    }
}
