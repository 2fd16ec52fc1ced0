/*
 * Draws the group section of a shift drawer through a hand-built render tree and handles its three
 * actions. Opening another member or starting a change only raises OnSlide for the parent to act
 * on. Leaving calls the API. On success it hands the section element to a lazily imported JS
 * module and then raises OnChanged. A problem from the API, or a thrown exception, is kept in
 * _problem and shown as an alert until the next attempt or until the drawer moves to another
 * shift. The JS module is released on disposal.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// The group section of the shift drawer, on a shift that belongs to a group: the group's
/// heading and count of shifts that are not cancelled, its members (this shift marked, each
/// other one a button that opens it), the group's rules, and the actions to leave or change
/// the group, with the reason when they are not available.
/// </summary>
public class VisitGroupSection : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Filled in by AddElementReferenceCapture during rendering. It is only meaningful once the
    /// section has rendered, and it is the element passed to the JS module after a successful
    /// leave.
    /// </summary>
    Microsoft.AspNetCore.Components.ElementReference _section;
    [Inject] IJSRuntime Js { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Per-instance prefix made of "agpv" and the first eight hex characters of a new Guid. It
    /// keeps WhyId distinct when several of these sections exist at once.
    /// </summary>
    readonly string _uid = "agpv" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Imported on the first successful leave, reused afterwards, and disposed in DisposeAsync.
    /// </summary>
    IJSObjectReference? _js;
    /// <summary>
    /// True while a leave request is running. Both buttons are then marked aria-disabled, and both
    /// handlers return early.
    /// </summary>
    bool _busy;
    /// <summary>
    /// Message for the alert paragraph. It is cleared when a leave starts and when the card key
    /// changes.
    /// </summary>
    string? _problem;

    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    // The reason both actions are unavailable, shown once and named by each of them.
    string WhyId => _uid + "-why";
    /// <summary>
    /// The handlers check this themselves, because aria-disabled only describes a button and does
    /// not stop its click events.
    /// </summary>
    string? Why => Detail.Actions?.LeaveGroup?.Why;

    /// <summary>
    /// Card key seen on the last parameter set. It lets OnParametersSet tell a new shift apart from
    /// a re-render of the same one.
    /// </summary>
    string? _seen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered when there is no group or when AsClient is true.
        if (Detail.Group is not { } group || Detail.AsClient) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "agp-sec");
        // Points at the h3 below, whose id "agp-visit" is a fixed string rather than built from
        // _uid.
        builder.AddAttribute(2, "aria-labelledby", "agp-visit");
        builder.AddElementReferenceCapture(3, el => _section = el);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "agp-sh");
        builder.OpenElement(6, "h3");
        builder.AddAttribute(7, "class", "agp-st");
        builder.AddAttribute(8, "id", "agp-visit");
        builder.AddContent(9, DrawerGroups.Head(group));
        builder.CloseElement();
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "agp-k");
        // Cancelled members are left out of the count. For example, four members with one
        // cancelled reads "3 shifts".
        builder.AddContent(12, group.Members.Count(m => !m.Cancelled) + " shifts");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(13, " ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "agp-gl");
        foreach (var m in group.Members)
        {
            // The open shift is matched by Key. It renders as a plain div with aria-current, so it
            // cannot be clicked to reopen itself.
            if (m.Key == Detail.Card.Key)
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "agp-gr");
                builder.AddAttribute(18, "data-me", "1");
                builder.AddAttribute(19, "data-x", m.Cancelled ? "1" : "0");
                builder.AddAttribute(20, "aria-current", "true");
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "agp-gt");
                builder.AddContent(23, DrawerGroups.When(m.Start, m.End));
                builder.CloseElement();
                builder.AddMarkupContent(24, " ");
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "class", "agp-gn");
                builder.OpenElement(27, "b");
                builder.AddContent(28, m.Title);
                builder.CloseElement();
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "agp-k");
                builder.AddContent(31, m.Cancelled ? "Cancelled · not counted" : "This shift");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Captured by the click lambda, so each button opens its own member.
                var key = m.Key;
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "type", "button");
                builder.AddAttribute(34, "class", "agp-gr");
                builder.AddAttribute(35, "data-x", m.Cancelled ? "1" : "0");
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(key)));
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "agp-gt");
                builder.AddContent(39, DrawerGroups.When(m.Start, m.End));
                builder.CloseElement();
                builder.AddMarkupContent(40, " ");
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "agp-gn");
                builder.OpenElement(43, "b");
                builder.AddContent(44, m.Title);
                builder.CloseElement();
                if (m.Cancelled)
                {
                    builder.OpenElement(45, "span");
                    builder.AddAttribute(46, "class", "agp-k");
                    builder.AddContent(47, "Cancelled · not counted");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        foreach (var rule in DrawerGroups.Rules(group))
        {
            builder.OpenElement(48, "span");
            builder.AddAttribute(49, "class", "agp-k");
            builder.AddContent(50, rule);
            builder.CloseElement();
        }

        if (_problem is { } problem)
        {
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "dnote");
            builder.AddAttribute(53, "data-tone", "bad");
            builder.AddAttribute(54, "role", "alert");
            builder.AddContent(55, problem);
            builder.CloseElement();
        }

        if (Detail.Actions?.LeaveGroup is { } leave)
        {
            var why = leave.Why;
            // "true" when busy or when a reason exists. A null value makes Blazor leave the
            // attribute off, so an available button carries no aria-disabled, aria-describedby or
            // title.
            var disabled = _busy || why is not null ? "true" : null;
            var describedBy = why is null ? null : WhyId;

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "agp-acts");
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "type", "button");
            builder.AddAttribute(60, "class", "agp-btn");
            builder.AddAttribute(61, "aria-disabled", disabled);
            builder.AddAttribute(62, "aria-describedby", describedBy);
            builder.AddAttribute(63, "title", why);
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LeaveAsync));
            builder.AddContent(65, "Leave group");
            builder.CloseElement();
            builder.AddMarkupContent(66, " ");
            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "type", "button");
            builder.AddAttribute(69, "class", "agp-btn");
            builder.AddAttribute(70, "aria-disabled", disabled);
            builder.AddAttribute(71, "aria-describedby", describedBy);
            builder.AddAttribute(72, "title", why);
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangeAsync));
            builder.AddContent(74, "Change…");
            builder.CloseElement();
            builder.CloseElement();

            // The reason is written once, and both buttons refer to it by WhyId through
            // aria-describedby.
            if (why is not null)
            {
                builder.OpenElement(75, "span");
                builder.AddAttribute(76, "class", "agp-k");
                builder.AddAttribute(77, "id", WhyId);
                builder.AddContent(78, "Leave group, Change…: " + why);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Only a change of shift clears the problem. New parameters for the same shift, such as a
        // refreshed Detail after a stale write, keep the message on screen.
        if (_seen == Detail.Card.Key) return;
        _seen = Detail.Card.Key;
        _problem = null;
    }

    async Task LeaveAsync()
    {
        // Repeats the render-time conditions, because a click on an aria-disabled button still
        // reaches this handler.
        if (_busy || Why is not null) return;
        _busy = true;
        _problem = null;
        try
        {
            // Sends the card's Key and Version as they are in the current Detail.
            var r = await Api.LeaveVisitGroupAsync(new ApptGroupLeaveRequest { Key = Detail.Card.Key, Version = Detail.Card.Version });
            // On a reported problem the parent is notified only for a stale card, and the success
            // steps below are skipped.
            if (r.Problem != null)
            {
                _problem = r.Problem;
                // A stale card is refreshed so the problem is read against the shift as it stands.
                if (DetailWrites.IsStale(r.Problem)) await OnChanged.InvokeAsync(Detail);
                return;
            }
            // The section element is handed to the JS module before OnChanged passes the current
            // Detail back to the parent.
            await LandOutsideAsync();
            await OnChanged.InvokeAsync(Detail);
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Does nothing while busy, when a reason is given, or without a group. Otherwise it asks for a
    /// GroupSlide with an empty card array and this group.
    /// </summary>
    Task ChangeAsync()
        => !_busy && Why is null && Detail.Group is { } g
            ? OnSlide.InvokeAsync(new GroupSlide(Array.Empty<ApptShiftCardDto>(), g))
            : Task.CompletedTask;

    /// <summary>
    /// Raises OnSlide with a VisitSlide for the chosen member's key, with no busy or reason check.
    /// </summary>
    Task OpenAsync(string key)
        => OnSlide.InvokeAsync(new VisitSlide(key));

    async Task LandOutsideAsync()
    {
        // JS failures and a lost circuit are swallowed here, so a leave the API accepted still
        // goes on to notify the parent.
        try
        {
            // The ??= imports the module only once per component.
            _js ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-drawer.js");
            await _js.InvokeVoidAsync("landOutside", _section);
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        // Disposal ignores JS errors and a disconnected circuit, which can occur when the
        // component is torn down along with its connection.
        try { if (_js is not null) await _js.DisposeAsync(); } catch (JSException) { } catch (JSDisconnectedException) { }
    }
}
