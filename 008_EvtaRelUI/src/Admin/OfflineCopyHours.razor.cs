/*
 * A Blazor component that lets a user view and change how many hours a computer's offline copy
 * stays usable. It loads the settings through the API client and keeps the user's pending choice
 * in a draft apart from the loaded RecordsHours. It renders the first matching state in order: the
 * editor row, a not-enabled notice, a forbidden notice, an error with retry, or a loading
 * placeholder. Picking an option sets the draft, and saving posts it and replaces the settings
 * with the server's reply. It registers with a cascading freshness tracker so access changes
 * reload the value, and with the editor registry so unsaved edits are tracked; Dispose releases
 * both.
 */
using Raldalio.Application.DTOs.Offline;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net;

namespace EvtaRel.UI.Admin;

public class OfflineCopyHours : ComponentBase, IDisposable
{
    [Inject]
    private Services.Editors.EditorRegistry Editors { get; set; } = default!;

    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    [CascadingParameter]
    public Services.FreshnessTracker? Freshness { get; set; }

    [CascadingParameter]
    public Services.WindowLifetime? Lifetime { get; set; }

    private Services.FreshnessSource? _freshnessSource;
    private IDisposable? _tracked;
    private OfflineSettingsDto? _settings;
    /// <summary>
    /// Hours the user picked but has not saved. Null means nothing is pending; Pick, LoadAsync and
    /// a successful save all reset it to null when it would equal the stored hours.
    /// </summary>
    private int? _draft;
    /// <summary>
    /// True while a save is in flight; it disables the select and the button and makes SaveAsync
    /// return early.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Set by LoadAsync when the API returns no settings; rendering checks it only when _settings
    /// is null.
    /// </summary>
    private bool _notOn;
    private bool _notYours;
    private string? _failure;
    /// <summary>
    /// Status text shown after a save, either the success note or the error text; a new pick or
    /// save clears it.
    /// </summary>
    private string? _said;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "stg-g");
        builder.AddContent(2, "Computers");
        builder.CloseElement();

        if (_settings is { } settings)
        {
            // The draft wins over the stored value; e.g. stored 24 and picked 72 gives 72 here,
            // data-changed "1" and the Unsaved chip.
            var shown = _draft ?? settings.RecordsHours;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "stg-row");
            builder.AddAttribute(5, "data-changed", _draft is null ? "0" : "1");

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "stg-nmw");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "stg-name");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "stg-nm");
            builder.AddContent(12, "Copy stays usable for");
            builder.CloseElement();
            if (_draft is not null)
            {
                builder.OpenComponent<Components.DsChip>(13);
                builder.AddComponentParameter(14, "Label", "Unsaved");
                builder.AddComponentParameter(15, "Tone", "info");
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "stg-cap");
            builder.AddAttribute(19, "id", "stg-cap-copyhours");
            // The caption follows the shown value, so it describes the draft before it is saved.
            builder.AddContent(20, OfflineCopyHoursRows.Caption(shown));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "select");
            builder.AddAttribute(23, "class", "stg-sel");
            builder.AddAttribute(24, "aria-label", "Copy stays usable for");
            builder.AddAttribute(25, "aria-describedby", "stg-cap-copyhours");
            builder.AddAttribute(26, "value", shown);
            builder.AddAttribute(27, "disabled", _saving);
            builder.AddAttribute(28, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Pick));
            // The options come from the saved hours, not the draft, so picking a value does not
            // change which options are listed.
            foreach (var choice in OfflineCopyHoursRows.ChoicesWith(settings.RecordsHours))
            {
                builder.OpenElement(29, "option");
                builder.AddAttribute(30, "value", choice);
                builder.AddAttribute(31, "selected", choice == shown);
                builder.AddContent(32, OfflineCopyHoursRows.Label(choice));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // A success message outlives the draft it cleared, so this row can show only the
            // status text.
            if (_draft is not null || _said is not null)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "stg-row");
                builder.AddAttribute(35, "data-fixed", "1");
                if (_said is { } said)
                {
                    builder.OpenElement(36, "span");
                    builder.AddAttribute(37, "class", "stg-fixed");
                    builder.AddAttribute(38, "role", "status");
                    builder.AddContent(39, said);
                    builder.CloseElement();
                }
                if (_draft is not null)
                {
                    builder.OpenElement(40, "button");
                    builder.AddAttribute(41, "type", "button");
                    builder.AddAttribute(42, "class", "ds-btn-primary");
                    builder.AddAttribute(43, "data-size", "band");
                    builder.AddAttribute(44, "disabled", _saving);
                    builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                    builder.AddContent(46, _saving ? "Saving…" : "Save hours");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        else if (_notOn)
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "stg-row");
            builder.AddAttribute(49, "data-fixed", "1");
            builder.AddAttribute(50, "role", "status");
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "stg-fixed");
            builder.AddContent(53, "Set once offline sign-in is on. Until then a computer opens only with Raldalio.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_notYours)
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "stg-row");
            builder.AddAttribute(56, "data-fixed", "1");
            builder.OpenElement(57, "span");
            builder.AddAttribute(58, "class", "stg-fixed");
            builder.AddContent(59, "Only an administrator, or the privacy officer, sees and changes these hours.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_failure is { } failure)
        {
            builder.OpenComponent<Components.DsStateInlineError>(60);
            builder.AddComponentParameter(61, "Title", "The computer hours did not load");
            builder.AddComponentParameter(62, "Message", failure);
            // Try again calls LoadAsync, which clears the failure and fetches again.
            builder.AddAttribute(63, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(64, "button");
                inner.AddAttribute(65, "class", "pctl");
                inner.AddAttribute(66, "type", "button");
                inner.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                inner.AddContent(68, "Try again");
                inner.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            // Reached when no state flag is set, which is the case until the first load finishes.
            builder.OpenComponent<Components.DsStateLoading>(69);
            builder.AddComponentParameter(70, "Lines", 1);
            builder.AddComponentParameter(71, "Label", "Loading the computer hours");
            builder.CloseComponent();
        }
    }

    protected override Task OnInitializedAsync()
    {
        // The hour a computer keeps a copy usable is access policy, so the pill
        // refreshes it when access changes, like every other slice here.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // The callback names the field only while a draft exists; without a cascaded Lifetime the
        // default token is passed.
        _tracked = Editors.Track(() => _draft is null ? null : "Copy stays usable for", Lifetime?.Closed ?? default);
        // The first render shows the loading placeholder until this load completes.
        return LoadAsync();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The tracker calls this outside the component's own event handling, so the rerender is
        // requested through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // Every outcome flag is reset first so a forbidden or failed result from an earlier load
        // does not linger after this one.
        _failure = null;
        _notOn = _notYours = false;
        try
        {
            _settings = await Api.GetOfflineRegisterSettingsAsync();
            // The tracker is told only of a successful load; both catch paths skip this call.
            _freshnessSource?.Loaded();
            // A null reply means offline sign-in is not on, which shows the notice instead of the
            // editor.
            _notOn = _settings is null;
            // A draft survives a reload unless it now matches the stored hours; e.g. draft 72 and
            // a reload returning 72 clears it.
            if (_settings is not null && _draft == _settings.RecordsHours)
                _draft = null;
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            // A 403 hides the editor and shows the notice about who may change these hours.
            _settings = null;
            _notYours = true;
        }
        catch (Exception ex)
        {
            _settings = null;
            // Any other error shows the inline error with its retry button.
            _failure = ex.ToUserMessage();
        }
    }

    private void Pick(ChangeEventArgs e)
    {
        // Ignored when nothing is loaded or the option value is not an integer.
        if (_settings is null || !int.TryParse(e.Value?.ToString(), out var hours)) return;
        _said = null;
        // Choosing the stored value again drops the draft, which removes the chip and the Save
        // button.
        _draft = hours == _settings.RecordsHours ? null : hours;
    }

    private async Task SaveAsync()
    {
        // Nothing to do without a draft, and a second click during a save is ignored.
        if (_draft is not { } hours || _saving) return;

        _saving = true;
        _said = null;
        try
        {
            // The settings are replaced with the server's reply, so the stored hours shown
            // afterwards are what the server returned.
            _settings = await Api.SaveOfflineRegisterSettingsAsync(new UpdateOfflineSettingsRequest(
                RecordsHours: hours));
            _draft = null;
            _said = "The hours are saved. Each computer takes them the next time it reaches Raldalio.";
        }
        catch (Exception ex)
        {
            // Refusals show the exception's own message, other failures a user message; the draft
            // is kept so the user can save again.
            _said = ex.IsRefusal() ? ex.Message : ex.ToUserMessage();
        }
        finally
        {
            // Runs on both success and failure so the controls are enabled again.
            _saving = false;
        }
    }
}
