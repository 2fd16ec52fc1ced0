/*
 * Renders the cancellation settings card from a CancellationSettingsDraft, which the parent
 * supplies and this component only reads and mutates. The render draws a summary line from
 * NoticeRules, then one row per entry of CancellationSettingsDraft.Rows, grouped by Group. Rows
 * for each saved service follow under "Service types". Next come the start-date field and the
 * saved upcoming changes. Every value, caption, problem and mark is read from the draft on each
 * render, and the component keeps no state of its own. Each edit calls one draft method (Set, Type
 * or SetFrom) and then invokes OnChanged, so the page sees the draft after it has changed.
 */
using System.Globalization;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The cancellation settings: one row per setting — named, captioned with what it now reads as, and marked when
/// unsaved or changed from its default — with each one's control to its right, grouped as the settings are, then
/// the date the changes start on and the changes already set for later days. It holds none of the rules:
/// <see cref="CancellationSettingsDraft"/> says what each setting reads as, words a value to its limits, and
/// carries the dated changes, so this file only draws and asks.
/// </summary>
public class CancellationSettingsSection : ComponentBase
{
    /// <summary>The draft laid over what is saved — mutated, then <see cref="OnChanged"/> says so.</summary>
    [Parameter, EditorRequired] public CancellationSettingsDraft Draft { get; set; }

    /// <summary>Fires whenever the draft is edited, so the page can paint its unsaved marks.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsCardHead>(0);
        builder.AddComponentParameter(1, "Title", "Cancellations");
        builder.AddComponentParameter(2, "Class", "stg-sec-head");
        builder.AddComponentParameter(3, "About", (RenderFragment)(about =>
        {
            about.OpenElement(4, "p");
            about.AddContent(5, "When a client's cancellation is late: paid to the staff member and claimed as rostered. The roster decides it from these settings, and service agreements can say them with their cancellation tokens. Each change starts on the date you choose; shifts before it keep the settings they had.");
            about.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n\r\n");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "stg-row");
        builder.AddAttribute(9, "data-fixed", "1");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "stg-fixed");
        // A fixed summary of the current terms, worded by NoticeRules; it has no control.
        builder.AddContent(12, NoticeRules.Words(Draft.Terms));
        builder.CloseElement();
        builder.CloseElement();

        // GroupBy keeps groups in the order their first row appears, and rows in their original
        // order within each group. Rows of one group that are not next to each other are still
        // drawn together.
        foreach (var group in CancellationSettingsDraft.Rows.GroupBy(r => r.Group))
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "stg-g");
            builder.AddContent(15, group.Key);
            builder.CloseElement();
            foreach (var spec in group)
            {
                // Row returns a RenderFragment, and AddContent renders it in place. Every row
                // shares this one sequence number, as in any loop.
                builder.AddContent(16, Row(spec.Key, spec.Name, spec.Kind));
            }
            // The per-service rows are appended after the static rows of the group titled exactly
            // "Service types". If Rows has no such group, no service rows appear.
            if (group.Key == "Service types")
            {
                foreach (var service in Draft.Saved.Services)
                {
                    // Archived services stay listed, so their settings remain visible and
                    // editable; an inactive service named X is shown as "X (archived)". Every
                    // service row is an hours row.
                    builder.AddContent(17, Row(NoticeRules.ServiceKey(service.ServiceTypeId),
                        service.IsActive ? service.Name : service.Name + " (archived)", CancellationSettingsDraft.RowKind.Hours));
                }
            }
        }

        builder.AddMarkupContent(18, "<div class=\"stg-g\">When the changes start</div>\r\n");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "stg-row");
        // The start-date row is marked changed only once a date has been chosen in the draft.
        builder.AddAttribute(21, "data-changed", Draft.FromChosen ? "1" : "0");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "stg-nmw");
        // These fixed ids are the targets of the date field's aria-labelledby and aria-describedby
        // below.
        builder.AddMarkupContent(24, "<span class=\"stg-name\"><span class=\"stg-nm\" id=\"stg-cxl-nm-from\">Changes start on</span></span>\r\n        ");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "stg-cap");
        builder.AddAttribute(27, "id", "stg-cap-cxl-from");
        builder.AddContent(28, Draft.FromCaption);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n    ");
        builder.OpenComponent<DsDateField<string>>(30);
        builder.AddComponentParameter(31, "Class", "stg-att-date");
        // The field works with strings, so the earliest allowed date and the current start date
        // both go through Iso.
        builder.AddComponentParameter(32, "Min", Iso(Draft.Earliest));
        builder.AddComponentParameter(33, "Value", Iso(Draft.From));
        builder.AddComponentParameter(34, "aria-labelledby", "stg-cxl-nm-from");
        builder.AddComponentParameter(35, "aria-describedby", "stg-cap-cxl-from");
        builder.AddComponentParameter(36, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickFromAsync));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(37, "\r\n\r\n");

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "stg-g");
        builder.AddContent(40, "Changes already set for later days");
        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "stg-gn");
        // The count is shown even when it is zero.
        builder.AddContent(43, Draft.Saved.Upcoming.Count);
        builder.CloseElement();
        builder.CloseElement();
        if (Draft.Saved.Upcoming.Count == 0)
        {
            builder.AddMarkupContent(44, "<div class=\"stg-row\" data-fixed=\"1\"><span class=\"stg-fixed\">None. The settings above stay as they are until someone changes them.</span></div>");
            // The rest of the method only lists upcoming changes, so returning here just skips
            // that loop.
            return;
        }
        foreach (var change in Draft.Saved.Upcoming)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "stg-row");
            builder.AddAttribute(47, "data-fixed", "1");
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "stg-fixed");
            builder.AddContent(50, Draft.UpcomingLine(change));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Always year-month-day with zero padding under the invariant culture, whatever the user's
    /// locale. This is the form a date input expects and the form PickFromAsync parses back.
    /// </summary>
    private static string Iso(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>One row: a switch for a yes/no, a time or day field, or a number of hours.</summary>
    private RenderFragment Row(string key, string name, CancellationSettingsDraft.RowKind kind) => b =>
    {
        // Value, unsaved state and problem are read from the draft on every render, so a row
        // always reflects the last edit.
        int value = Draft.Value(key);
        bool changed = Draft.Changed(key);
        string bad = Draft.Problem(key);
        // The row's own ids, so the native fields and the switch can pair their name and caption through
        // aria-labelledby / aria-describedby — a focused hours box has to read as its setting's name and
        // caption, or the hour means nothing to someone who cannot see the unit beside it.
        string safe = key.Replace('.', '-');
        string nameId = "stg-cxl-nm-" + safe, capId = "stg-cap-cxl-" + safe, badId = "stg-cxl-bad-" + safe;
        // The problem's id is added only when there is a problem, so a field is described by its
        // caption and, when the value is invalid, also by the error.
        string describedBy = bad == null ? capId : capId + " " + badId;

        b.OpenElement(51, "div");
        b.AddAttribute(52, "class", "stg-row");
        b.AddAttribute(53, "data-changed", changed ? "1" : "0");

        b.OpenElement(54, "span");
        b.AddAttribute(55, "class", "stg-nmw");
        b.OpenElement(56, "span");
        b.AddAttribute(57, "class", "stg-name");
        b.OpenElement(58, "span");
        b.AddAttribute(59, "class", "stg-nm");
        b.AddAttribute(60, "id", nameId);
        b.AddContent(61, name);
        b.CloseElement();
        // When a row is both unsaved and off its default, the chip says "Unsaved".
        if (changed || Draft.OffSeed(key))
        {
            b.OpenComponent<DsChip>(62); b.AddComponentParameter(63, nameof(DsChip.Label), changed ? "Unsaved" : "Changed from default"); b.AddComponentParameter(64, nameof(DsChip.Tone), "info"); b.CloseComponent();
        }
        b.CloseElement();
        b.AddMarkupContent(65, "\r\n                ");
        b.OpenElement(66, "span");
        b.AddAttribute(67, "class", "stg-cap");
        b.AddAttribute(68, "id", capId);
        // The caption is worded from the current value, so it changes as the draft changes.
        b.AddContent(69, Draft.Caption(key, value));
        b.CloseElement();
        if (bad is not null)
        {
            // What is wrong with the value, announced as it appears and pointed at by the field.
            b.OpenElement(70, "span"); b.AddAttribute(71, "class", "dbad"); b.AddAttribute(72, "id", badId);
            b.AddAttribute(73, "role", "alert"); b.AddContent(74, bad); b.CloseElement();
        }
        b.CloseElement();

        // YesNo, Time and Day have their own controls; every other kind, hours included, falls to
        // the number box.
        switch (kind)
        {
            case CancellationSettingsDraft.RowKind.YesNo:
                b.OpenComponent<DsSwitch>(75);
                b.AddComponentParameter(76, nameof(DsSwitch.Class), "stg-ctl");
                // Any nonzero value reads as on. Toggling writes 1 or 0 back through SetAsync.
                b.AddComponentParameter(77, nameof(DsSwitch.On), value != 0);
                b.AddComponentParameter(78, nameof(DsSwitch.OnChanged), EventCallback.Factory.Create<bool>(this, async v => await SetAsync(key, v ? 1 : 0)));
                b.AddComponentParameter(79, nameof(DsSwitch.OnLabel), "Yes");
                b.AddComponentParameter(80, nameof(DsSwitch.OffLabel), "No");
                b.AddComponentParameter(81, nameof(DsSwitch.LabelledBy), nameId);     // the question is the setting's name
                b.AddComponentParameter(82, nameof(DsSwitch.DescribedBy), capId);     // the caption is what On/Off now mean
                b.CloseComponent();
                break;
            case CancellationSettingsDraft.RowKind.Time:
                b.OpenElement(83, "span"); b.AddAttribute(84, "class", "stg-att-numw");
                b.OpenElement(85, "input");
                b.AddAttribute(86, "type", "time");
                b.AddAttribute(87, "class", "stg-att-num");
                // The text form comes from the draft, not from the raw number, so the field shows
                // what Draft.Text makes of the value.
                b.AddAttribute(88, "value", Draft.Text(key, kind));
                b.AddAttribute(89, "aria-labelledby", nameId);
                b.AddAttribute(90, "aria-describedby", describedBy);
                // Blazor leaves out an attribute whose value is null, so aria-invalid is present
                // only while there is a problem.
                b.AddAttribute(91, "aria-invalid", bad is null ? null : "true");
                // onchange fires when the field is committed, not on every keystroke. A null value
                // reaches the draft as null text.
                b.AddAttribute(92, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async e => await TypeAsync(key, kind, e.Value?.ToString())));
                b.CloseElement();
                b.CloseElement();
                break;
            case CancellationSettingsDraft.RowKind.Day:
                b.OpenElement(93, "span"); b.AddAttribute(94, "class", "stg-att-numw");
                b.OpenElement(95, "input");
                b.AddAttribute(96, "type", "text");
                b.AddAttribute(97, "class", "stg-att-num");
                b.AddAttribute(98, "value", Draft.Text(key, kind));
                // The placeholder shows the day-and-month form the field expects.
                b.AddAttribute(99, "placeholder", "20 Dec");
                b.AddAttribute(100, "aria-labelledby", nameId);
                b.AddAttribute(101, "aria-describedby", describedBy);
                b.AddAttribute(102, "aria-invalid", bad is null ? null : "true");
                b.AddAttribute(103, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async e => await TypeAsync(key, kind, e.Value?.ToString())));
                b.CloseElement();
                b.CloseElement();
                break;
            default:
                b.OpenElement(104, "span"); b.AddAttribute(105, "class", "stg-att-numw");
                b.OpenElement(106, "input");
                b.AddAttribute(107, "type", "number");
                b.AddAttribute(108, "class", "stg-att-num");
                b.AddAttribute(109, "inputmode", "numeric");
                b.AddAttribute(110, "min", "0");
                // min, max and step only guide the browser's steppers and validity hints. Whatever
                // is typed is still passed to TypeAsync as text, and the draft decides what it
                // means.
                b.AddAttribute(111, "max", 1344);
                b.AddAttribute(112, "step", "1");
                b.AddAttribute(113, "value", Draft.Text(key, kind));
                b.AddAttribute(114, "aria-labelledby", nameId);
                b.AddAttribute(115, "aria-describedby", describedBy);
                b.AddAttribute(116, "aria-invalid", bad is null ? null : "true");
                b.AddAttribute(117, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async e => await TypeAsync(key, kind, e.Value?.ToString())));
                b.CloseElement();
                b.AddMarkupContent(118, "\r\n                        ");
                b.AddMarkupContent(119, "<span class=\"stg-att-unit\">hours</span>\r\n                        ");
                // The limit wording for the hours value is drawn next to the unit.
                b.OpenElement(120, "span"); b.AddAttribute(121, "class", "stg-att-lim"); b.AddContent(122, Draft.Words(key, value)); b.CloseElement();
                b.CloseElement();
                break;
        }

        b.CloseElement();
    };

    /// <summary>
    /// The draft is updated before OnChanged is raised, so the page already sees the new value when
    /// it repaints its marks.
    /// </summary>
    private async Task SetAsync(string key, int value)
    {
        Draft.Set(key, value);
        await OnChanged.InvokeAsync();
    }

    /// <summary>Hands the typed text to the draft and tells the page.</summary>
    private async Task TypeAsync(string key, CancellationSettingsDraft.RowKind kind, string typed)
    {
        // Parsing and limits live in Draft.Type. This method only passes the text on and then
        // notifies the page.
        Draft.Type(key, kind, typed);
        await OnChanged.InvokeAsync();
    }

    /// <summary>The start date picked in the date field; anything that is not a yyyy-MM-dd date clears it.</summary>
    private async Task PickFromAsync(ChangeEventArgs e)
    {
        var settings = Draft;
        string value = e.Value?.ToString();
        DateTime parsed;
        // Empty or blank text, and anything not exactly in yyyy-MM-dd form, both pass null and
        // clear the chosen date. A well-formed value passes the parsed date.
        settings.SetFrom((!string.IsNullOrWhiteSpace(value) && DateTime.TryParseExact(value, "yyyy-MM-dd",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)) ? parsed : null);
        // Raised after SetFrom, so the start-date row's changed mark and caption repaint from the
        // updated draft.
        await OnChanged.InvokeAsync();
    }
}
