/*
 * Loads whether Record's login is an administrator and shows it as a card, with a switch, any lock
 * reason or warnings, the current administrators and any failure. A load happens only when
 * Record.UserId differs from the one last loaded. SwitchAsync sends the opposite of the shown
 * status and then reloads, so the card shows what the server returns rather than a guess. Nothing
 * renders until the first load has either returned or failed.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Whether a login is one of the organisation's administrators, who the others are, and the
/// switch that makes or unmakes one, for a person who may change it.
/// </summary>
public class AdministratorSection : ComponentBase
{
    [Parameter, EditorRequired] public AccessUserDto Record { get; set; } = null!;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Compared with Record.UserId, so switching to another record reloads, while re-renders of the
    /// same record do not.
    /// </summary>
    private int _loadedFor;
    private PersonAdministratorDto? _admin;
    private string? _failure;
    private bool _busy;

    protected override async Task OnParametersSetAsync()
    {
        if (_loadedFor == Record.UserId) return;
        _loadedFor = Record.UserId;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _failure = null;
        // A failed load clears _admin, so the previous person's status is never shown under a new
        // record.
        try { _admin = await Api.GetPersonAdministratorAsync(Record.UserId); }
        catch (Exception ex) { _admin = null; _failure = "Whether they are an administrator did not load: " + ex.Message; }
    }

    private async Task SwitchAsync()
    {
        // The click does nothing if the status has not loaded, if CanChange is false, or if a
        // switch is already running.
        if (_admin is not { CanChange: true } admin || _busy) return;
        _busy = true;
        _failure = null;
        try
        {
            // Sends the negation of the shown status: a current administrator sends false, and
            // anyone else sends true.
            await Api.SetPersonAdministratorAsync(Record.UserId, !admin.IsAdministrator);
            await LoadAsync();
        }
        catch (Exception ex) { _failure = "The change was not saved: " + ex.Message; }
        finally { _busy = false; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders nothing while the first load is still pending.
        if (_admin is null && _failure is null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-sec");
        builder.AddAttribute(2, "data-administrator", "1");
        builder.OpenComponent<DsCardHead>(3);
        builder.AddComponentParameter(4, "Title", "Administrator");
        builder.AddComponentParameter(5, "Level", 3);
        // CountWords is null when the status did not load.
        builder.AddComponentParameter(6, "CountWords", _admin is null ? null : _admin.IsAdministrator ? "Yes" : "No");
        // The button appears only when a change is allowed and there is no Locked reason; a locked
        // status shows its reason as a line below the head instead.
        if (_admin is { CanChange: true, Locked: null } admin)
        {
            RenderFragment actions = inner =>
            {
                inner.OpenElement(8, "button");
                inner.AddAttribute(9, "type", "button");
                inner.AddAttribute(10, "class", "tm-btn");
                inner.AddAttribute(11, "disabled", _busy);
                inner.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SwitchAsync));
                inner.AddContent(13, admin.IsAdministrator ? "Remove as administrator" : "Make an administrator");
                inner.CloseElement();
            };
            builder.AddAttribute(7, "Actions", actions);
        }
        builder.CloseComponent();

        if (_admin is { } a)
        {
            // The Locked text comes first when it is not empty, followed by each warning in order.
            foreach (var line in (a.Locked is { Length: > 0 } locked ? [locked] : Array.Empty<string>()).Concat(a.Warnings))
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "tm-k");
                builder.AddContent(16, line);
                builder.CloseElement();
            }
            if (a.Administrators.Count > 0)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "tm-k");
                builder.AddContent(19, "Administrators: " + string.Join(", ", a.Administrators));
                builder.CloseElement();
            }
        }
        // After a failed switch, _admin is kept, so the earlier status stays on screen above this
        // message.
        if (_failure is { } failure)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "tm-k");
            builder.AddAttribute(22, "role", "alert");
            builder.AddContent(23, failure);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
