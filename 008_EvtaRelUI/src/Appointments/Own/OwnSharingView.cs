/*
 * Shows who a client's own roster is shared with, and lets the user share it with one more person
 * or stop sharing it with someone listed. Data comes from the API as an OwnSharingDto, and each
 * share or unshare call returns a fresh one that replaces what is shown. A load runs when the
 * ClientId/Version pair changes, or when the cascaded freshness tracker calls the callback
 * registered on the first parameter set. A sequence counter lets only the newest load store its
 * result, and a busy flag keeps a second action from starting while one is in flight.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;

namespace EvtaRel.UI.Appointments.Own;

/// <summary>
/// Who a client's own roster is shared with, and the choice to share it or stop sharing it.
/// Those it is shared with see the roster and change nothing on it.
/// </summary>
public class OwnSharingView : ComponentBase, IDisposable {
    /// <summary>
    /// "osv" plus the first six hex digits of a new GUID, so the heading ids and aria-labelledby
    /// links stay distinct when several panels are on one page.
    /// </summary>
    private readonly string _id = "osv" + Guid.NewGuid().ToString("N")[..6];
    /// <summary>
    /// The ClientId/Version pair last loaded; null until the first load, so the first parameter set
    /// always loads.
    /// </summary>
    private (int ClientId, int Version)? _readFor;
    private OwnSharingDto? _sharing;
    private string? _failure;
    private int _pick;
    /// <summary>
    /// Bumped by every load and every action; a load keeps its own copy and stores nothing once the
    /// counter has moved past it.
    /// </summary>
    private int _seq;
    private bool _busy;
    private FreshnessSource? _freshnessSource;

    protected override void BuildRenderTree(RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "own-pane");
        OwnSharingDto? share = _sharing;
        string? failure;
        if (share is not null) {
            __builder.OpenElement(2, "section");
            __builder.AddAttribute(3, "aria-labelledby", _id + "-st");
            __builder.OpenElement(4, "h3");
            __builder.AddAttribute(5, "id", _id + "-st");
            __builder.AddContent(6, "Shared with");
            __builder.CloseElement();
            if (share.Staff.Count == 0) {
                __builder.OpenElement(7, "span");
                __builder.AddAttribute(8, "class", "abk-k");
                __builder.AddContent(9, "Only you can see this. Your contractors see their own shifts, and only once you give them a login.");
                __builder.CloseElement();
            } else {
                __builder.OpenElement(10, "ul");
                __builder.AddAttribute(11, "class", "own-list");
                foreach (var person in share.Staff) {
                    __builder.OpenElement(12, "li");
                    __builder.AddAttribute(13, "class", "own-row");
                    __builder.OpenElement(14, "span");
                    __builder.AddAttribute(15, "class", "own-row-n");
                    __builder.AddContent(16, person.Name);
                    __builder.AddContent(17, person.Role is null ? "" : " · " + person.Role);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(18, "\r\n                            ");
                    __builder.OpenElement(19, "button");
                    __builder.AddAttribute(20, "type", "button");
                    __builder.AddAttribute(21, "class", "dlink");
                    // A null value drops the attribute, so it appears only while busy; clicks
                    // still reach UnshareAsync, where ActAsync ignores them until the running
                    // action ends.
                    __builder.AddAttribute(22, "aria-disabled", _busy ? "true" : null);
                    // The lambda captures this row's person, so each button unshares its own
                    // PersonId.
                    __builder.AddAttribute(23, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => UnshareAsync(person.PersonId)));
                    __builder.AddAttribute(24, "aria-label", "Stop sharing with " + person.Name);
                    __builder.AddContent(25, "Stop sharing");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // With no one left to choose, the picker and the Share button are not rendered at all.
            if (share.Choices.Count > 0) {
                __builder.OpenElement(26, "label");
                __builder.AddAttribute(27, "class", "abk-fr");
                __builder.AddMarkupContent(28, "<span class=\"abk-k\">Share with</span>\r\n                    ");
                __builder.OpenElement(29, "select");
                __builder.AddAttribute(30, "class", "abk-in");
                // Option values are PersonIds, and "0" is the placeholder, so _pick stays 0 until
                // a real person is chosen.
                __builder.AddAttribute(31, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_pick));
                __builder.AddAttribute(32, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _pick = __value, _pick));
                __builder.SetUpdatesAttributeName("value");
                __builder.OpenElement(33, "option");
                __builder.AddAttribute(34, "value", "0");
                __builder.AddContent(35, "Choose someone");
                __builder.CloseElement();
                foreach (var c in share.Choices) {
                    __builder.OpenElement(36, "option");
                    __builder.AddAttribute(37, "value", c.PersonId);
                    __builder.AddContent(38, c.Name);
                    __builder.AddContent(39, c.Role is null ? "" : " · " + c.Role);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(40, "\r\n                ");
                __builder.OpenComponent<DsButtonOutlinePrimary>(41);
                __builder.AddComponentParameter(42, "Label", "Share");
                // Share is disabled until someone is picked (_pick > 0) and while an action is
                // running.
                __builder.AddComponentParameter(43, "Disabled", _pick <= 0 || _busy);
                __builder.AddComponentParameter(44, "OnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, ShareAsync));
                __builder.CloseComponent();
                __builder.AddMarkupContent(45, "\r\n                ");
                __builder.AddMarkupContent(46, "<span class=\"abk-k\">They see your own roster, and change nothing on it.</span>");
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(47, "\r\n        ");

            __builder.OpenElement(48, "section");
            __builder.AddAttribute(49, "aria-labelledby", _id + "-co");
            __builder.OpenElement(50, "h3");
            __builder.AddAttribute(51, "id", _id + "-co");
            __builder.AddContent(52, "Your contractors");
            __builder.CloseElement();
            __builder.AddMarkupContent(53, "\r\n            ");
            __builder.OpenElement(54, "span");
            __builder.AddAttribute(55, "class", "abk-k");
            __builder.AddContent(56, "Contractors are given a login, and what they may do, in " + share.ClientFirst + "'s Logins.");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // A failure is shown under any data already loaded, so a failed action leaves the list
        // visible; the loading state shows only when there is neither data nor a failure.
        failure = _failure;
        if (failure is not null) {
            __builder.OpenElement(57, "p");
            __builder.AddAttribute(58, "class", "dnote");
            __builder.AddAttribute(59, "data-tone", "bad");
            __builder.AddAttribute(60, "role", "alert");
            __builder.AddContent(61, failure);
            __builder.CloseElement();
        } else if (_sharing is null) {
            __builder.OpenComponent<DsStateLoading>(62);
            __builder.AddComponentParameter(63, "Label", "Loading who you share with");
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Parameter, EditorRequired] public int ClientId { get; set; }
    [Parameter] public int Version { get; set; }

    /// <summary>Optional: without one this panel is reloaded only when its parameters change.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Drops the tracker registration so the tracker no longer calls back into this disposed panel.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync() {
        // Registered once, not on every read.
        _freshnessSource ??= Freshness?.Register(async () => {
            await LoadAsync();
            // Goes through InvokeAsync because the tracker may call this outside the component's
            // own dispatcher.
            await InvokeAsync(StateHasChanged);
        });

        (int ClientId, int Version) read = (ClientId, Version);
        // Parent re-renders with the same pair trigger no request.
        if (_readFor == read) {
            return;
        }
        // Only a change of client clears the panel: going from (5, 2) to (5, 3) reloads while the
        // current list stays on screen, while going from (5, 3) to (6, 3) blanks it first, so
        // client 5's sharing never shows under client 6.
        if (_readFor?.ClientId != ClientId) {
            _sharing = null;
            _failure = null;
            _pick = 0;
        }
        _readFor = read;
        await LoadAsync();
    }

    private async Task LoadAsync() {
        int seq = ++_seq;
        try {
            OwnSharingDto? sharing = await Api.GetOwnSharingAsync(ClientId);
            // A newer load or an action started while this request was pending, so its result is
            // stale and is dropped.
            if (seq != _seq) {
                return;
            }
            _sharing = sharing;
            // A null answer from the API means the caller may not see this client's sharing, and
            // is shown as a failure rather than as loading.
            _failure = sharing is null ? "Only the client can see who their roster is shared with." : null;
            // Tells the tracker this panel now holds current data.
            _freshnessSource?.Loaded();
        } catch (System.Exception ex) {
            // An error from a superseded load is not shown.
            if (seq == _seq) {
                _failure = ex.ToUserMessage();
            }
        }
    }

    private Task ShareAsync() => ActAsync(async () => {
        // Shares with whoever is selected in the picker; the returned sharing replaces the list.
        _sharing = await Api.ShareOwnRosterAsync(new OwnShareRequest { ClientId = ClientId, PersonId = _pick });
    });

    private Task UnshareAsync(int personId) => ActAsync(async () => {
        _sharing = await Api.UnshareOwnRosterAsync(new OwnShareRequest { ClientId = ClientId, PersonId = personId });
    });

    /// <summary>
    /// Runs a share or unshare action, one at a time; a call made while another is running returns
    /// at once and does nothing.
    /// </summary>
    private async Task ActAsync(Func<Task> act) {
        if (_busy) {
            return;
        }
        _busy = true;
        _failure = null;
        // Invalidates any load still in flight, so its older result cannot overwrite the sharing
        // this action returns.
        _seq++;
        try {
            await act();
            // The selection is cleared only on success; after a failure the picked person stays
            // selected so the user can retry.
            _pick = 0;
        } catch (System.Exception ex) {
            _failure = ex.ToUserMessage();
        } finally {
            // Cleared in finally so a failed call still re-enables the buttons.
            _busy = false;
        }
    }
}
