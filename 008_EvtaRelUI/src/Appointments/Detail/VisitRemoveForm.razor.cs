/*
 * Lets the viewer remove one shift, or end its series from a chosen day, through a single removal
 * request, and reports the outcome to the host through callbacks instead of closing itself. The
 * fields hold the typed reason, the chosen scope and day, the no-notice tick, the busy flag and
 * the last problem; the render reads them and the handlers change them. RemoveAsync builds the
 * request from that state and calls OnChanged when a shift comes back, OnGone when none does, and
 * OnStale as well when the problem is a stale one. Refocus after a failed save takes three calls
 * on _keys: Want in RemoveAsync, Drawn at the start of each render, and Take after the render.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// Removing a shift, or ending a series from a date on. A reason is asked for when the rules want one.
/// <para>
/// When the rules hold the removal, the warnings are drawn under a warn note and the button says
/// <i>Remove anyway</i>; the save then overrides them.
/// </para>
/// <para>
/// The window does not leave by itself: it hands back the shift as it now reads, or says that it is gone;
/// the host redraws and moves on.
/// </para>
/// </summary>
public class VisitRemoveForm : ComponentBase, IDisposable
{
    /// <summary>
    /// The shift being removed: its card supplies the key, version, start, series flag and the
    /// client list, and Actions.Remove supplies the rule warnings.
    /// </summary>
    [Parameter, EditorRequired] public required ApptShiftDetailDto Detail { get; set; }

    /// <summary>
    /// The centre, when there is one: it says whether the viewer may withhold the notice, and feeds the note.
    /// </summary>
    [Parameter] public ApptCentreDto? Centre { get; set; }

    /// <summary>The shift as it reads once the removal did not remove the whole.</summary>
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }

    /// <summary>Fires when the shift is gone.</summary>
    [Parameter] public EventCallback OnGone { get; set; }

    /// <summary>
    /// Fires when the save found the shift changed since this window read it.
    /// </summary>
    [Parameter] public EventCallback OnStale { get; set; }

    /// <summary>Back, to where the reader came, without removing anything.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>
    /// Its Closed token bounds the editor tracking; without a cascading lifetime,
    /// CancellationToken.None is passed instead.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    /// <summary>
    /// Only non-whitespace text counts, so a reason of spaces is neither reported as typing nor
    /// accepted where a reason is needed.
    /// </summary>
    private bool HoldsTyping => !string.IsNullOrWhiteSpace(_reason);

    private ElementReference _reasonBox;
    private ElementReference _commit;
    private string? _reason;
    private string? _problem;
    private bool _noNotice;
    private bool _fromDate;
    /// <summary>
    /// Gives "true" while a save runs and null otherwise; Blazor leaves out an attribute whose
    /// value is null, so aria-disabled shows only while busy.
    /// </summary>
    private string? Busy => _busy ? "true" : null;
    private bool _busy;
    /// <summary>
    /// First day touched by a from-date removal; it goes into the request only when _fromDate is
    /// set.
    /// </summary>
    private DateTime _from;
    private IDisposable? _tracked;

    /// <summary>
    /// False comes first, so "This shift" is drawn first and is the one picked at open, because
    /// _fromDate starts false.
    /// </summary>
    private static readonly IReadOnlyList<(bool Value, string Label)> Scopes =
        [(false, "This shift"), (true, "From a date on")];

    // Puts the focus back after a failed save.
    private readonly DetailRefocus _keys = new();

    protected override void OnInitialized()
    {
        // The registry gets "Shift removal (reason)" while a reason holds text and null otherwise;
        // the handle it returns is kept so Dispose can release it.
        _tracked = Editors.Track(() => HoldsTyping ? "Shift removal (reason)" : null, Lifetime?.Closed ?? CancellationToken.None);

        // The date runs from today forward, so a shift that started before today opens on today.
        _from = Detail.Card.Start.Date < NzClock.Today ? NzClock.Today : Detail.Card.Start.Date;
    }

    /// <summary>
    /// _tracked is null only if OnInitialized never ran.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // On the first render only the reason box is focused; the return keeps the refocus step
        // below from running then.
        if (firstRender)
        {
            // The form opens where the reason is typed.
            try { await _reasonBox.FocusAsync(); }
            catch { /* focus is a courtesy */ }
            // Skips the _keys check on the first render, so no refocus request is taken before any
            // save has happened.
            return;
        }

        // After a failed save, the focus goes back to the reason, or to the button once there is one.
        if (!_keys.Take(_busy)) return;
        try
        {
            // An empty reason means the reader still has to type one, so the box gets focus; with
            // text there, the remove button does.
            await (string.IsNullOrWhiteSpace(_reason) ? _reasonBox : _commit).FocusAsync();
        }
        catch { /* focus is a courtesy */ }
    }

    /// <summary>Whether the rules want a reason for this removal.</summary>
    private bool ReasonNeeded => !DetailFoot.RemovesWithoutReason(Detail.Card, NzClock.Today);

    /// <summary>
    /// Null Actions or Remove gives an empty list, so no override note is drawn and the save never
    /// overrides; with warnings, only the this-shift scope overrides, and a from-date removal never
    /// does.
    /// </summary>
    private IReadOnlyList<string> Warnings => Detail.Actions?.Remove?.Warnings ?? new List<string>();

    // The rules hold the removal of this one shift; the save overrides them.
    private bool Overriding => Warnings.Count > 0 && !_fromDate;

    /// <summary>
    /// With a from-date scope the heading names the chosen day, in the form DetailWords.Day gives.
    /// </summary>
    private string Heading => _fromDate
        ? "End the series from " + DetailWords.Day(_from)
        : "Remove this shift";

    /// <summary>
    /// The series text says the end falls on the day before _from, so picking a Thursday leaves
    /// every shift up to the Wednesday as it was.
    /// </summary>
    private string Line => _fromDate
        ? "The series ends the day before " + DetailWords.Day(_from) + "; nothing before it changes."
        : "It comes off the roster: nobody is paid for it and it is not claimed.";

    /// <summary>
    /// Going back to "This shift" leaves _from as it was, so picking from-date again shows the same
    /// day.
    /// </summary>
    private void SetScope(bool fromDate) => _fromDate = fromDate;

    /// <summary>
    /// Only an exact yyyy-MM-dd value is taken; any other value, such as an empty one from a
    /// cleared field, leaves _from as it was.
    /// </summary>
    private void SetFrom(ChangeEventArgs e)
    {
        if (DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
            _from = day;
    }

    /// <summary>
    /// The button is disabled when a needed reason is blank, but this method checks again, and a
    /// click while busy is dropped as well.
    /// </summary>
    private async Task RemoveAsync()
    {
        // && binds tighter than ||: it returns when a needed reason is blank, or when a save is
        // already running.
        if (ReasonNeeded && string.IsNullOrWhiteSpace(_reason) || _busy)
            return;

        _busy = true;
        _problem = null;
        // Stays false on a problem or an exception, so the finally block knows to ask for refocus.
        var landed = false;
        try
        {
            // Sends the card's version so the server can spot a shift that changed since it was
            // read; the reason goes trimmed, null becomes "", and FromDate is null for the
            // this-shift scope.
            var result = await Api.RemoveVisitAsync(new ApptRemoveRequest
            {
                Key = Detail.Card.Key,
                Version = Detail.Card.Version,
                Reason = _reason?.Trim() ?? "",
                Scope = _fromDate ? ApptEditScope.FromDate : ApptEditScope.ThisShift,
                FromDate = _fromDate ? _from : null,
                Override = Overriding,
                NoNotice = _noNotice,
            });

            // A problem stays on the form; when DetailWrites.IsStale matches it, the host is also
            // told through OnStale, and the form stays open either way.
            if (result.Problem is { } problem)
            {
                _problem = problem;
                if (DetailWrites.IsStale(problem))
                    await OnStale.InvokeAsync();
                return;
            }

            // Set before the callbacks, so a host callback that throws is shown as a problem
            // without a refocus request; clearing the reason also stops the registry from
            // reporting typing.
            landed = true;
            _reason = null;
            // A returned shift means part of it still stands, such as a series cut from a later
            // day, so the host gets the shift as it now reads.
            if (result.Shift is { } shift)
            {
                await OnChanged.InvokeAsync(shift);
                return;
            }
            // No shift in a result without a problem means the whole shift is gone.
            await OnGone.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Any failure, whether from the API call or from a host callback, becomes a message
            // drawn in the alert box.
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
            // Runs after busy is cleared, so the render that follows can refocus the reason box or
            // the button.
            if (!landed) _keys.Want();
        }
    }

    /// <summary>
    /// Back does nothing during a save; it clears the reason first so the registry no longer
    /// reports it as typed.
    /// </summary>
    private Task BackAsync()
    {
        if (_busy) return Task.CompletedTask;
        _reason = null;
        return OnBack.InvokeAsync();
    }

    /// <summary>
    /// Escape acts like Back, and like Back it does nothing while a save runs.
    /// </summary>
    private Task KeyAsync(KeyboardEventArgs e) => e.Key == "Escape" ? BackAsync() : Task.CompletedTask;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Reports the busy flag at the start of each render, before OnAfterRenderAsync asks _keys
        // whether to refocus.
        _keys.Drawn(_busy);
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "avd-sec avd-form");
        __builder.AddAttribute(2, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, KeyAsync));
        // Stops keydown at the section, so the Escape handled here does not also reach handlers
        // further out.
        global::Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 3, "onkeydown", true);
        __builder.OpenElement(4, "h3");
        __builder.AddAttribute(5, "class", "avd-sh");
        __builder.AddContent(6, Heading);
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\r\n    ");
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "avd-fm");
        // The scope choice and date are shown only for a series; a single shift can only be
        // removed whole.
        if (Detail.Card.IsSeries)
        {
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "avd-inl");
            __builder.AddMarkupContent(12, "<span class=\"avd-k\">Remove</span>\r\n                ");
            __builder.OpenComponent<global::EvtaRel.UI.Appointments.Detail.VisitRadios<System.Boolean>>(13);
            __builder.AddComponentParameter(14, "Label", "What is removed");
            __builder.AddComponentParameter(15, "Choices", (global::System.Collections.Generic.IReadOnlyList<(bool Value, string Label)>)(Scopes));
            __builder.AddComponentParameter(16, "Value", (bool)(_fromDate));
            __builder.AddComponentParameter(17, "OnPick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, SetScope));
            __builder.CloseComponent();
            // The date field is shown only in from-date scope, and shows _from as yyyy-MM-dd.
            if (_fromDate)
            {
                __builder.OpenComponent<DsDateField<string>>(18);
                __builder.AddComponentParameter(19, "Class", "avd-fin");
                __builder.AddComponentParameter(20, "aria-label", "From");
                // Min is today, matching the start of _from in OnInitialized.
                __builder.AddComponentParameter(21, "Min", NzClock.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                __builder.AddComponentParameter(22, "Value", _from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                __builder.AddComponentParameter(23, "OnChange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, SetFrom));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
        __builder.OpenElement(24, "label");
        __builder.AddAttribute(25, "class", "avd-inl");
        __builder.AddMarkupContent(26, "<span class=\"avd-k\">Reason</span>\r\n            ");
        __builder.OpenElement(27, "input");
        __builder.AddAttribute(28, "class", "avd-fin avd-grow");
        // The placeholder marks the reason optional when the rules let the shift go without one.
        __builder.AddAttribute(29, "placeholder", ReasonNeeded ? "Why it is removed" : "Why it is removed (optional)");
        __builder.AddAttribute(30, "maxlength", "500");
        __builder.AddAttribute(31, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_reason));
        // Binding on oninput updates _reason on each keystroke, so the disabled state and the
        // typing report follow the text as it is typed.
        __builder.AddAttribute(32, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _reason = __value, _reason, null));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddElementReferenceCapture(33, __value => _reasonBox = __value);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(34, "\r\n        ");
        __builder.OpenElement(35, "span");
        __builder.AddAttribute(36, "class", "avd-k");
        __builder.AddContent(37, Line);
        __builder.CloseElement();
        // The warn note and the "Remove anyway" label follow from the same Overriding value that
        // is sent in the request.
        if (Overriding)
        {
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", "avd-hold");
            __builder.AddAttribute(40, "data-t", "warn");
            __builder.AddAttribute(41, "role", "note");
            __builder.OpenElement(42, "span");
            __builder.AddAttribute(43, "class", "avd-hold-t");
            __builder.AddMarkupContent(44, "<b>The rules would not let this be removed. As an administrator you can remove it anyway.</b>");
            foreach (var w in Warnings)
            {
                __builder.OpenElement(45, "span");
                __builder.AddContent(46, w);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (_problem is not null)
        {
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "avd-problem");
            __builder.AddAttribute(49, "role", "alert");
            __builder.AddContent(50, _problem);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(51, "\r\n    ");
        __builder.OpenElement(52, "div");
        __builder.AddAttribute(53, "class", "avd-facts");
        __builder.OpenComponent<global::EvtaRel.UI.Appointments.NoNoticeTick>(54);
        // The no-notice tick is shown only when the centre is present and its viewer can change
        // it; with no centre it stays hidden and _noNotice stays false.
        __builder.AddComponentParameter(55, "Show", (bool)(Centre?.Viewer.CanChange ?? false));
        __builder.AddComponentParameter(56, "Value", (bool)(_noNotice));
        __builder.AddComponentParameter(57, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, __value => _noNotice = __value));
        __builder.CloseComponent();
        __builder.AddMarkupContent(58, "\r\n        ");
        __builder.OpenComponent<global::EvtaRel.UI.Appointments.NotifyNote>(59);
        __builder.AddComponentParameter(60, "Centre", (global::Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto?)(Centre));
        __builder.CloseComponent();
        __builder.AddMarkupContent(61, "\r\n        ");
        __builder.OpenElement(62, "button");
        __builder.AddAttribute(63, "type", "button");
        __builder.AddAttribute(64, "class", "dcancel");
        __builder.AddAttribute(65, "aria-disabled", Busy);
        __builder.AddAttribute(66, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, BackAsync));
        __builder.AddContent(67, "Back");
        __builder.CloseElement();
        __builder.AddMarkupContent(68, "\r\n        ");
        __builder.OpenElement(69, "button");
        __builder.AddAttribute(70, "type", "button");
        __builder.AddAttribute(71, "class", "dsave");
        __builder.AddAttribute(72, "data-danger", "1");
        // Disabled stops clicks while a needed reason is blank; while busy, only aria-disabled is
        // set, and RemoveAsync drops the click itself.
        __builder.AddAttribute(73, "disabled", ReasonNeeded && string.IsNullOrWhiteSpace(_reason));
        __builder.AddAttribute(74, "aria-disabled", Busy);
        __builder.AddAttribute(75, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RemoveAsync));
        __builder.AddElementReferenceCapture(76, __value => _commit = __value);
        __builder.AddContent(77, Overriding ? "Remove anyway" : "Remove");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
