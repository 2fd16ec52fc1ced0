/*
 * Edits whether a position reaches only the people its holders work with or reaches through the
 * team tree, keeping an unsaved choice as a draft until the admin saves it. The option cards
 * render from Picked, which prefers the draft over the saved flag. A click sets or clears the
 * draft, and SaveAsync sends it through the API client, copies it onto Position and raises Saved.
 * The callback passed to Editors.Track yields a name only while a draft exists, and
 * OnParametersSet drops the draft and error whenever a different position id arrives.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

public class PositionReachSection : ComponentBase, IDisposable
{
    /// <summary>
    /// The option the holder has picked but not yet saved, or nothing when the selection
    /// still shows what the record holds.
    /// </summary>
    private bool? _draft;

    /// <summary>
    /// True while a save request is in flight; it disables both option cards and both buttons.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// User-facing message from the last failed save, cleared when a save starts or a new position
    /// arrives.
    /// </summary>
    private string? _failure;

    /// <summary>The position the selection was last read from — a changed id is a fresh read.</summary>
    private int _for;

    /// <summary>
    /// Handle returned by Editors.Track in OnInitialized and released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    [Parameter, EditorRequired]
    public PositionSummaryDto Position { get; set; } = default!;

    [Parameter]
    public bool CanChange { get; set; }

    [Parameter]
    public EventCallback<int> Saved { get; set; }

    /// <summary>The option shown as selected — what the holder has picked, else what is saved.</summary>
    private bool Picked => _draft ?? Position.WorkedWithOnly;

    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }

    [Inject]
    private EditorRegistry Editors { get; set; } = default!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-sec");
        builder.AddAttribute(2, "data-tour", "admin-position-reach");

        builder.OpenComponent<DsCardHead>(3);
        builder.AddComponentParameter(4, "Title", "Reach");
        builder.AddComponentParameter(5, "Level", 3);
        builder.CloseComponent();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "prc");
        builder.AddAttribute(9, "role", "radiogroup");
        builder.AddAttribute(10, "aria-label", "Reach for " + Position.RoleName);

        // Two fixed options, false first, so the team-tree card renders above the worked-with-only
        // card.
        foreach (var workedWithOnly in new[] { false, true })
        {
            var option = workedWithOnly;
            builder.OpenComponent<DsSelectOptionCard>(11);
            builder.AddComponentParameter(12, "Title",
                option ? "Only the people they work with" : "Through the team tree");
            builder.AddComponentParameter(13, "Subtitle",
                option
                    ? "Holders reach only the clients they are booked with, and the staff on those clients' shifts. Their teams and any grant add nobody else. Cover counts from the day it is booked."
                    : PositionReachRules.TreeLineFor(Position.AuthorityOrder));
            builder.AddComponentParameter(14, "Selected", Picked == option);
            builder.AddComponentParameter(15, "Disabled", !CanChange || _busy);
            builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this,
                () => _draft = option == Position.WorkedWithOnly ? null : (bool?)option));
            builder.CloseComponent();
        }

        // The confirm bar with Cancel and Save appears only while a draft differs from the saved
        // value.
        if (_draft is { } pending)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "prc-go");
            builder.AddAttribute(19, "role", "status");

            builder.OpenElement(20, "span");
            builder.AddContent(21, PositionReachRules.ChangeLine(Position.HolderCount, Position.RoleName, pending));
            builder.CloseElement();

            builder.AddMarkupContent(22, "<span class=\"tm-gap\"></span>");

            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "tm-btn");
            builder.AddAttribute(26, "disabled", _busy);
            builder.AddAttribute(27, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => _draft = null));
            builder.AddContent(28, "Cancel");
            builder.CloseElement();

            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "button");
            builder.AddAttribute(32, "class", "tm-btn");
            builder.AddAttribute(33, "data-t", "accent");
            builder.AddAttribute(34, "disabled", _busy);
            builder.AddAttribute(35, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddContent(36, "Save");
            builder.CloseElement();

            builder.CloseElement();
        }

        if (_failure is { } failure)
        {
            builder.OpenElement(37, "p");
            builder.AddAttribute(38, "class", "prc-fail");
            builder.AddAttribute(39, "role", "alert");
            builder.AddContent(40, failure);
            builder.CloseElement();
        }

        // Closes the radio group, which also holds the confirm bar and any error, and then closes
        // the section.
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized() => _tracked = Editors.Track(
        () => _draft is null ? null : EditorRegistry.Name("Position reach", Position?.RoleName),
        Lifetime?.Closed ?? CancellationToken.None);

    public void Dispose() => _tracked?.Dispose();

    protected override void OnParametersSet()
    {
        // A re-render with the same position keeps the admin's draft; only a new RoleId resets it.
        if (_for == Position.RoleId)
        {
            return;
        }
        _for = Position.RoleId;
        _draft = null;
        _failure = null;
    }

    private async Task SaveAsync()
    {
        // Guards against a save with no draft present.
        if (_draft is not { } draft)
        {
            return;
        }

        _busy = true;
        _failure = null;
        try
        {
            await Api.UpdatePositionReachAsync(Position.RoleId, new UpdatePositionReachRequest
            {
                WorkedWithOnly = draft,
            });
            // Writes the saved flag onto the shared Position object so that Picked still shows the
            // new value once the draft is cleared.
            Position.WorkedWithOnly = draft;
            _draft = null;
            await Saved.InvokeAsync(Position.RoleId);
        }
        catch (Exception ex)
        {
            // The draft is left in place on failure, so the confirm bar stays and Save can be
            // retried.
            _failure = ex.ToUserMessage();
        }
        finally
        {
            // Re-enables the controls after both success and failure.
            _busy = false;
        }
    }
}
