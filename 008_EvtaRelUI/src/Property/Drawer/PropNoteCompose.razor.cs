/*
 * Builds a note composer by hand with RenderTreeBuilder: a textarea with a grammar check, a date
 * field, and a cost and repairer section that loads its repairers the first time it opens. While
 * it lives, it reports unsaved typing to the EditorRegistry under the label "Property note".
 * SaveAsync posts the note for ItemId, sending cost and repairer only while that section is open.
 * On success it marks the note saved, so the registry stops reporting it, and then raises OnSaved.
 * On failure it shows the reason in an alert and keeps the typed text.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using Raldalio.Core;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Property.Drawer;

/// <summary>
/// A note written under a history row, as a row of the record.
///
/// <para><b>Cost and repairer</b> start closed and open on request.</para>
///
/// <para><b>An empty note cannot be saved.</b> The save button stays disabled
/// until there is text.</para>
/// </summary>
public class PropNoteCompose : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private EditorRegistry Editors { get; set; } = default!;

    /// <summary>The drawer's item this note belongs to.</summary>
    [Parameter, EditorRequired] public int ItemId { get; set; }
    /// <summary>
    /// Only changes the textarea placeholder.
    /// </summary>
    [Parameter] public bool IsCar { get; set; }
    /// <summary>
    /// Seeds the date once in OnInitialized and is the baseline HoldsTyping compares against, so a
    /// later change of Today does not move a date already shown.
    /// </summary>
    [Parameter] public DateTime Today { get; set; }

    [Parameter] public EventCallback OnSaved { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    private string _text = "";
    private DateTime _date;
    /// <summary>
    /// When the section is closed, the cost and repairer values are kept but neither sent nor
    /// counted as typing.
    /// </summary>
    private bool _more;
    private decimal? _cost;
    /// <summary>
    /// Zero stands for the "None" option and is sent as null.
    /// </summary>
    private int _repairerId;
    private List<PropertyRepairerDto> _repairers = [];
    private string? _problem;
    private bool _busy;

    /// <summary>
    /// Assigned in OnInitialized, which is why Dispose still guards with ?.
    /// </summary>
    private IDisposable _tracked = null!;
    /// <summary>
    /// Set only after a successful save, so HoldsTyping reports nothing while OnSaved runs.
    /// </summary>
    private bool _saved;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position; the repairer loop reuses 55 to 57 for
        // every option, as the renderer expects for loops.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pd-comp");

        builder.OpenElement(2, "textarea");
        builder.AddAttribute(3, "class", "pd-inp");
        builder.AddAttribute(4, "rows", "3");
        builder.AddAttribute(5, "aria-label", "Note");
        builder.AddAttribute(6, "placeholder", IsCar ? "What was done, and the odometer reading" : "What happened");
        builder.AddAttribute(7, "value", BindConverter.FormatValue(_text));
        // Binding on oninput rather than onchange updates _text on each keystroke, so DsGrammar
        // and the Save button's disabled state follow the typing as it happens.
        builder.AddAttribute(8, "oninput",
            EventCallback.Factory.CreateBinder(this, (string? value) => _text = value ?? "", _text));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n    ");

        builder.OpenComponent<DsGrammar>(10);
        builder.AddComponentParameter(11, "Value", _text);
        builder.AddComponentParameter(12, "Label", "Note");
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\r\n    ");

        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "pd-comp-row");
        builder.OpenElement(16, "label");
        builder.AddAttribute(17, "class", "pd-k pd-inl");
        builder.AddContent(18, "Date ");
        builder.OpenComponent<DsDateField<string>>(19);
        builder.AddAttribute(20, "class", "pd-inp pd-date");
        builder.AddAttribute(21, "value", _date.ToString("yyyy-MM-dd"));
        // Goes through SetDate rather than a binder, so text that does not parse leaves the
        // current date unchanged.
        builder.AddAttribute(22, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetDate));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n        <span class=\"pd-gap\"></span>\r\n        ");
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "class", "pd-slink");
        builder.AddAttribute(27, "aria-expanded", _more ? "true" : "false");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMoreAsync));
        builder.AddContent(29, _more ? "Less" : "Cost and repairer");
        builder.CloseElement();
        builder.CloseElement();

        if (_more)
        {
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "pd-comp-more");

            builder.OpenElement(32, "label");
            builder.AddAttribute(33, "class", "pd-k pd-stack");
            builder.AddContent(34, "Cost ");
            builder.OpenElement(35, "input");
            builder.AddAttribute(36, "class", "pd-inp");
            builder.AddAttribute(37, "type", "number");
            builder.AddAttribute(38, "min", "0");
            builder.AddAttribute(39, "step", "0.01");
            builder.AddAttribute(40, "inputmode", "decimal");
            builder.AddAttribute(41, "placeholder", "$0.00");
            // Formatted and parsed with the invariant culture, so the decimal point matches what a
            // number input sends.
            builder.AddAttribute(42, "value", BindConverter.FormatValue(_cost, CultureInfo.InvariantCulture));
            builder.AddAttribute(43, "onchange",
                EventCallback.Factory.CreateBinder(this, (decimal? value) => _cost = value, _cost, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n            ");

            builder.OpenElement(45, "label");
            builder.AddAttribute(46, "class", "pd-k pd-stack");
            builder.AddMarkupContent(47, "\r\n                Repairer\r\n                ");
            builder.OpenElement(48, "select");
            builder.AddAttribute(49, "class", "pd-inp");
            builder.AddAttribute(50, "value", BindConverter.FormatValue(_repairerId));
            builder.AddAttribute(51, "onchange",
                EventCallback.Factory.CreateBinder(this, (int value) => _repairerId = value, _repairerId));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(52, "option");
            builder.AddAttribute(53, "value", "0");
            builder.AddContent(54, "None");
            builder.CloseElement();
            // Stays empty until the section is first opened, and stays empty if the settings call
            // fails.
            foreach (var repairer in _repairers)
            {
                builder.OpenElement(55, "option");
                builder.AddAttribute(56, "value", repairer.Id);
                builder.AddContent(57, repairer.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        if (_problem is { } problem)
        {
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "derr");
            builder.AddAttribute(60, "role", "alert");
            builder.AddMarkupContent(61, "<span aria-hidden=\"true\">▲</span>");
            builder.OpenElement(62, "span");
            builder.AddContent(63, problem);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(64, "span");
        builder.AddAttribute(65, "class", "pd-comp-acts");
        builder.OpenElement(66, "button");
        builder.AddAttribute(67, "type", "button");
        builder.AddAttribute(68, "class", "dcancel");
        // Cancel hands straight to the parent, with no check for unsaved text here.
        builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
        builder.AddContent(70, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(71, "\r\n        ");
        builder.OpenElement(72, "button");
        builder.AddAttribute(73, "type", "button");
        builder.AddAttribute(74, "class", "dsave");
        builder.AddAttribute(75, "data-key", "save");
        // Disabled when the text is only whitespace or while a save is running; for example "   "
        // trims to length 0.
        builder.AddAttribute(76, "disabled", _text.Trim().Length == 0 || _busy);
        builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddContent(78, _busy ? "Working…" : "Save note");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        _date = Today;
        // The registry calls the lambda to ask whether anything would be lost, and it receives the
        // window lifetime's Closed value, or its default when no lifetime cascades.
        _tracked = Editors.Track(
            () => HoldsTyping ? "Property note" : null,
            Lifetime?.Closed ?? default);
    }

    /// <summary>Anything typed that cancelling would lose.</summary>
    private bool HoldsTyping =>
        !_saved && (_text.Trim().Length > 0 || _date.Date != Today.Date
            || (_more && (_cost is not null || _repairerId > 0)));

    /// <summary>
    /// Ends the tracking, so a closed composer is no longer reported as holding typing.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    private void SetDate(ChangeEventArgs e)
    {
        // Parses with the current culture and keeps only the day part; text that fails to parse is
        // ignored.
        if (DateTime.TryParse(e.Value?.ToString(), out var d)) _date = d.Date;
    }

    private async Task ToggleMoreAsync()
    {
        // The flag flips first, so closing the section needs no call; the load runs only when
        // opening with an empty list, which means a failed load is tried again on the next open.
        _more = !_more;

        // The property settings give the repairers. If they cannot be loaded,
        // the field stays with "None" only.
        if (!_more || _repairers.Count > 0) return;
        try
        {
            var settings = await Api.GetPropertySettingsAsync();
            // Only active repairers are offered, sorted by name, and they are copied into a new
            // list.
            _repairers = [.. settings.Repairers.Where(r => r.IsActive).OrderBy(r => r.Name)];
        }
        catch (Exception) { /* no repairers, the field is still usable */ }
    }

    private async Task SaveAsync()
    {
        // Clears the last error so a retry starts clean, and disables Save until the finally
        // block.
        _busy = true; _problem = null;
        try
        {
            var r = await Api.AddPropertyNoteAsync(ItemId, new AddPropertyNoteRequest
            {
                Text = _text.Trim(),
                Date = _date,
                Cost = _more ? _cost : null,
                RepairerId = _more && _repairerId > 0 ? _repairerId : null,
            });
            // _saved is set before OnSaved, so a parent that closes the drawer finds nothing
            // unsaved; the finally block still clears _busy after the return.
            if (r.Ok) { _saved = true; await OnSaved.InvokeAsync(); return; }
            // Used when the server refuses the note without giving a reason.
            _problem = r.Problem ?? "The note was not saved.";
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }
}
