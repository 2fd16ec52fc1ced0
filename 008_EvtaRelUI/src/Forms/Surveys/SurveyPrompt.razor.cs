/*
 * Shows whichever survey invite SurveyInvites marks as showing, and keeps that list current as the
 * user moves between pages. It renders one SurveyRun keyed by the invite's SendId and wires that
 * run's Later, Send and Close callbacks to the API and to the invites list. Only successful
 * answers are recorded in _answered, so that closing tells the list whether to drop the invite or
 * only hold it back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Forms.Surveys;

/// <summary>
/// Shows the survey that is waiting, and reloads the list as the user
/// moves between pages.
/// </summary>
public class SurveyPrompt : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
    [Inject] private SurveyInvites Invites { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    // What has been answered this session, so closing it drops it from
    // the list.
    private readonly HashSet<int> _answered = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var invite = Invites.Showing;
        if (invite is null) return;

        builder.OpenComponent<SurveyRun>(0);
        builder.AddComponentParameter(1, "Invite", invite);
        // Falls back to "us" when the tenant name is blank.
        builder.AddComponentParameter(2, "Tenant", string.IsNullOrWhiteSpace(Auth.TenantName) ? "us" : Auth.TenantName);
        // Each lambda captures the invite rendered here, so callbacks always act on that SendId.
        builder.AddComponentParameter(3, "OnLater", new Func<Task<string?>>(() => LaterAsync(invite.SendId)));
        builder.AddComponentParameter(4, "OnSend", new Func<AnswerSurveyRequest, Task<string?>>(r => SendAsync(invite.SendId, r)));
        builder.AddComponentParameter(5, "OnClose", EventCallback.Factory.Create(this, () => Close(invite.SendId)));
        // Keying by SendId gives each new invite a fresh SurveyRun rather than reusing one with
        // old state.
        builder.SetKey(invite.SendId);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        Invites.Changed += OnChanged;
        Nav.LocationChanged += OnLocationChanged;
        // Forced, so the first load ignores the five-minute freshness window.
        await Invites.LoadAsync(Api, force: true);
    }

    public void Dispose()
    {
        Invites.Changed -= OnChanged;
        Nav.LocationChanged -= OnLocationChanged;
    }

    /// <summary>
    /// Changed can be raised outside the renderer's context, hence InvokeAsync.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// The unforced load returns at once if the last successful read is under five minutes old.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Fire and forget, and the rate limit makes it cheap: most page
        // visits just re-use what arrived a few minutes ago.
        _ = Invites.LoadAsync(Api);
    }

    /// <summary>
    /// Null means success; an API problem or an exception becomes text for SurveyRun to show.
    /// </summary>
    private async Task<string?> LaterAsync(int sendId)
    {
        try
        {
            var result = await Api.SurveyNotNowAsync(sendId);
            return result.Ok ? null : result.Problem;
        }
        catch (Exception ex) { return ex.ToUserMessage(); }
    }

    private async Task<string?> SendAsync(int sendId, AnswerSurveyRequest request)
    {
        try
        {
            var result = await Api.AnswerSurveyAsync(sendId, request);
            if (!result.Ok) return result.Problem;
            // Recorded only after the API reports success, so failed sends leave the invite in the
            // list.
            _answered.Add(sendId);
            return null;
        }
        catch (Exception ex) { return ex.ToUserMessage(); }
    }

    /// <summary>
    /// The invite is held back for the session either way, and dropped only if it was answered.
    /// </summary>
    private void Close(int sendId) => Invites.Close(sendId, _answered.Contains(sendId));
}
