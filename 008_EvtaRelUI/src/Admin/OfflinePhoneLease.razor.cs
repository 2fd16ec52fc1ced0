/*
 * Loads the organisation's offline register settings, shows the phone lease hours as a drop-down,
 * and saves a changed choice by itself. LoadAsync sorts the result into one of four states that
 * BuildRenderTree checks in order: settings held, offline sign-in off (a null result), refused, or
 * a failure message with a retry. While none of these is set, it shows a loading line. Pick keeps
 * an unsaved choice in _draft, and SaveAsync sends it and takes the server's returned settings as
 * the stored value. The editor registry learns of an unsaved choice through a callback, and a
 * freshness tracker can start a reload that keeps the draft.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// How long an offline phone stays signed in without Raldalio: a choice of hours
/// under <b>Phones</b>, saved on its own with its own button.
/// The row stays out while the organisation's offline sign-in is off.
/// </summary>
public class OfflinePhoneLease : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    /// <summary>
    /// Its Closed value goes to the editor registry. With no WindowLifetime cascading, the default
    /// value of that type is passed instead.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>The stored settings, or null when offline sign-in is off or they did not load.</summary>
    private OfflineSettingsDto? _settings;

    /// <summary>The choice the administrator moved to, unsaved; null once the stored value shows.</summary>
    private int? _draft;

    /// <summary>
    /// True while SaveAsync awaits the server. It disables both the select and the save button, and
    /// it makes a second SaveAsync return early.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Set when the load came back with null settings, the case where offline sign-in is off.
    /// </summary>
    private bool _notOn;
    /// <summary>
    /// Set when the load was refused with 403 Forbidden. Every other error lands in _failure
    /// instead.
    /// </summary>
    private bool _notYours;
    /// <summary>
    /// The user-facing load error. It is shown with a Try again button that reruns LoadAsync.
    /// </summary>
    private string? _failure;

    /// <summary>What the last save said. Cleared when the choice moves.</summary>
    private string? _said;
    /// <summary>
    /// Registration with the editor registry, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// Registration with the cascading freshness tracker, if one exists. It is told Loaded after
    /// each successful fetch and is released in Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    [CascadingParameter] public Services.FreshnessTracker? Freshness { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per code position, and options in the loop reuse theirs.
        // Blazor's diff matches elements by these numbers, so they must stay constant rather than
        // count items.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "stg-g");
        builder.AddContent(2, "Phones");
        builder.CloseElement();

        // The settings branch is checked first, so the status branches below show only while no
        // settings are held.
        if (_settings is { } settings)
        {
            // The caption, select value and selected option follow the draft when there is one,
            // and the stored hours otherwise. For example, stored 24 with a draft of 48 shows 48.
            var shown = _draft ?? settings.PhoneLeaseHours;

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "stg-row");
            builder.AddAttribute(5, "data-changed", _draft is null ? "0" : "1");

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "stg-nmw");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "stg-name");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "stg-nm");
            builder.AddContent(12, "Phone without Raldalio");
            builder.CloseElement();
            if (_draft is not null)
            {
                builder.OpenComponent<DsChip>(13);
                builder.AddComponentParameter(14, "Label", "Unsaved");
                builder.AddComponentParameter(15, "Tone", "info");
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n            ");
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "stg-cap");
            builder.AddAttribute(19, "id", "stg-cap-phonelease");
            builder.AddContent(20, OfflinePhoneLeaseRows.Caption(shown));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(21, "\r\n        ");
            builder.OpenElement(22, "select");
            builder.AddAttribute(23, "class", "stg-sel");
            builder.AddAttribute(24, "aria-label", "Phone without Raldalio");
            builder.AddAttribute(25, "aria-describedby", "stg-cap-phonelease");
            builder.AddAttribute(26, "value", shown);
            builder.AddAttribute(27, "disabled", _saving);
            builder.AddAttribute(28, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Pick));
            // Options come from OfflinePhoneLeaseRows.ChoicesWith, given the stored hours. The
            // option equal to the shown value is marked selected as well as being set as the
            // select's value.
            foreach (var choice in OfflinePhoneLeaseRows.ChoicesWith(settings.PhoneLeaseHours))
            {
                builder.OpenElement(29, "option");
                builder.AddAttribute(30, "value", choice);
                builder.AddAttribute(31, "selected", choice == shown);
                builder.AddContent(32, OfflinePhoneLeaseRows.Label(choice));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The action row shows while a choice is unsaved or a save message remains. This keeps
            // the success message visible after the draft is cleared.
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
                    // The callback targets this component, so Blazor re-renders it when SaveAsync
                    // completes. An async handler also renders at its first await, which is when
                    // "Saving…" shows.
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
            builder.AddContent(53, "Set once offline sign-in is on. Until then a phone opens only with Raldalio.");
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
            builder.OpenComponent<DsStateInlineError>(60);
            builder.AddComponentParameter(61, "Title", "The phone hours did not load");
            builder.AddComponentParameter(62, "Message", failure);
            builder.AddComponentParameter(63, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(64, "button");
                retry.AddAttribute(65, "class", "pctl");
                retry.AddAttribute(66, "type", "button");
                retry.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(68, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            // Reached before the first load finishes, because all four state fields start empty.
            builder.OpenComponent<DsStateLoading>(69);
            builder.AddComponentParameter(70, "Lines", 1);
            builder.AddComponentParameter(71, "Label", "Loading the phone hours");
            builder.CloseComponent();
        }
    }

    protected override Task OnInitializedAsync()
    {
        // ??= keeps a single registration if initialisation runs again. With no tracker cascading,
        // it stays null.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // The registry calls this lambda to ask about unsaved work. It gets the row's name while a
        // draft exists, and null otherwise.
        _tracked = Editors.Track(() => _draft is null ? null : "Phone without Raldalio", Lifetime?.Closed ?? default);
        return LoadAsync();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>
    /// Called by the freshness tracker rather than by a UI event, so it must ask for a render
    /// itself. InvokeAsync runs StateHasChanged on the renderer's dispatcher.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // Clearing the error states first lets a retry or refresh leave an earlier error behind.
        _failure = null;
        _notOn = _notYours = false;
        try
        {
            _settings = await Api.GetOfflineRegisterSettingsAsync();
            _freshnessSource?.Loaded();
            _notOn = _settings is null;
            // A draft survives a reload. It is dropped only when the stored value now equals it,
            // for example a draft of 48 when the server now holds 48.
            if (_settings is not null && _draft == _settings.PhoneLeaseHours) _draft = null;
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            _notYours = true;
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
    }

    private void Pick(ChangeEventArgs e)
    {
        // Ignored before settings load, or when the value does not parse as an integer.
        if (_settings is null || !int.TryParse(e.Value?.ToString(), out var hours)) return;
        _said = null;
        // Picking the stored value again clears the draft. With 24 stored, picking 48 sets the
        // draft to 48, and picking 24 sets it back to null, which hides the chip and the save
        // button.
        _draft = hours == _settings.PhoneLeaseHours ? null : hours;
    }

    private async Task SaveAsync()
    {
        // There is nothing to send without a draft, and a save already in flight blocks another.
        if (_draft is not { } hours || _saving) return;
        _saving = true;
        _said = null;
        try
        {
            _settings = await Api.SaveOfflineRegisterSettingsAsync(
                new UpdateOfflineSettingsRequest(PhoneLeaseHours: hours));
            // The returned settings become the stored value, so clearing the draft now shows the
            // saved hours. On failure this line is skipped, and the draft and its button stay for
            // another try.
            _draft = null;
            _said = "The hours are saved. Each phone takes them at its next sign-in with Raldalio.";
        }
        catch (Exception ex)
        {
            // The server's own refusal is the administrator's line to read.
            // Say the words rather than let ToUserMessage flatten them to its
            // generic line.
            _said = ex.IsRefusal() ? ex.Message : ex.ToUserMessage();
        }
        finally { _saving = false; }
    }
}
