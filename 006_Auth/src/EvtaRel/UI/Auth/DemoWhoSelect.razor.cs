/*
 * Lists the demo roles the service returns and lets a session pick one to view the demo as, or
 * carry on as itself. A session with no id is sent back to "/". The role list is loaded once on
 * initialisation. Picking a role asks ViewAsState to start viewing as that person and role with
 * writes allowed, then opens "/people". Any failure shows an inline error and leaves the page
 * usable. Clicks are ignored until the list has been on screen for a time that OrganisationSwitch
 * judges long enough.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Raldalio.Client;

using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

using Raldalio.Application.DTOs.Demo;

namespace EvtaRel.UI.Auth;

/// <summary>
/// <c>/demo-who</c>: lets a demo session choose which role to see the demo as, or go on as itself.
/// </summary>
[Route("/demo-who")]
public class DemoWhoSelect : ComponentBase
{
    [Inject] private ViewAsState ViewAs { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ISessionStorage Session { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Null means the list is still loading. After a failed read it is an empty list, so the
    /// loading state ends.
    /// </summary>
    private List<DemoRoleDto>? _roles;
    private bool _busy;
    private bool _hasError;
    private string _errorTitle = string.Empty;
    private string _errorBody = string.Empty;
    /// <summary>
    /// Set once, at the first render that shows at least one role. ChooseAsync measures the wait
    /// before clicks count from this moment.
    /// </summary>
    private DateTime? _drawnAt;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "auth-root");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "auth-body");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "auth-col");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "auth-brand");
        builder.OpenComponent<DsBrandLockup>(8);
        builder.AddComponentParameter(9, "Stacked", true);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(11, "<div class=\"auth-head\"><h1>Who do you want to see Raldalio Demo as?</h1></div>");

        if (_hasError)
        {
            builder.OpenComponent<DsStateInlineError>(12);
            builder.AddComponentParameter(13, "Title", _errorTitle);
            builder.AddComponentParameter(14, "Message", _errorBody);
            builder.CloseComponent();
        }

        // When the read failed, the error shows above an empty card instead of the loading state.
        if (_roles == null)
        {
            builder.OpenComponent<DsStateLoading>(15);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "auth-card");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "role", "radiogroup");
            builder.AddAttribute(20, "aria-label", "Role");
            builder.AddAttribute(21, "class", "auth-options");
            foreach (var role in _roles)
            {
                builder.OpenComponent<DsSelectOptionCard>(22);
                builder.AddComponentParameter(23, "Mark", Initials(role.PersonName));
                builder.AddComponentParameter(24, "Title", role.Role);
                builder.AddComponentParameter(25, "Subtitle", $"{role.PersonName} · {role.Line}");
                builder.AddComponentParameter(26, "Selected", false);
                // Each pass of the foreach has its own role variable, so each card's callback
                // chooses the role it displays.
                builder.AddComponentParameter(27, "OnClick", EventCallback.Factory.Create(this, () => ChooseAsync(role)));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "auth-row");
        builder.OpenComponent<DsButtonTextPrimary>(30);
        builder.AddComponentParameter(31, "Label", "As myself");
        builder.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create(this, AsMyself));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // With no session this returns before the read, so _roles stays null and only the loading
        // state is drawn while navigation happens.
        if (Session.SessionId == null) { Nav.NavigateTo("/", forceLoad: false); return; }
        try
        {
            _roles = await Api.GetDemoRolesAsync();
        }
        catch (Exception ex)
        {
            _roles = new List<DemoRoleDto>();
            ShowError("The roles could not be read", ex.ToUserMessage());
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Records only the first time, and only when roles exist. An empty list never sets it.
        if (_drawnAt == null && _roles is { Count: > 0 }) _drawnAt = DateTime.UtcNow;
    }

    private async Task ChooseAsync(DemoRoleDto role)
    {
        // Ignores the click if the list was never drawn, if it was drawn too recently, or while an
        // earlier choice is still pending.
        if (_drawnAt is not { } drawn || OrganisationSwitch.TooSoonToChoose(DateTime.UtcNow - drawn) || _busy) return;
        // Clears any earlier error so it does not stay on screen during the new attempt.
        _busy = true; _hasError = false;

        var error = await ViewAs.StartAsPersonAsync(role.PersonId, role.RoleId, allowWrites: true);
        if (error == null)
        {
            // _busy is left true because the page is being left.
            Nav.NavigateTo("/people");
            return;
        }

        ShowError($"Raldalio Demo could not open as {role.PersonName}",
            "Try again, or choose As myself. If it happens again, send feedback from the demo.");
        // Allows another attempt after a failure.
        _busy = false;
    }

    private void AsMyself() { Nav.NavigateTo("/people"); }

    /// <summary>
    /// Uses the first letter of at most two words. For example, "ada mae lovelace" gives "AM", and
    /// a name of only spaces gives "".
    /// </summary>
    private static string Initials(string name) =>
        string.Concat(name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpperInvariant(w[0])));

    /// <summary>
    /// Only sets the fields. The error appears at the next render, next to whatever the list state
    /// is.
    /// </summary>
    private void ShowError(string title, string body) { _errorTitle = title; _errorBody = body; _hasError = true; }
}
