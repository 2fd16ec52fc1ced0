/*
 * Shows, under a form field that quotes a policy, a line naming the policy's live version and
 * approval, with a button to read its text inline or to open its file. OnParametersSetAsync loads
 * the policy once per record and field key and registers with the cascading freshness tracker, so
 * a refresh reloads it through the same LoadAsync. ToggleReadAsync fetches the text lazily on the
 * first expand and keeps it. LoadAsync drops that cached text and refetches it only if the reader
 * is open. Dispose releases the freshness registration.
 */
using Raldalio.Core.Forms;
using Raldalio.Core.Governance;
using Raldalio.Client;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Governance;
using EvtaRel.UI.Governance;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The line under a field that is quoted from a policy: which one, at its live version, and — where
/// the policy has its text — a way to read it without leaving the form.
/// <para>Where no policy is linked yet, says so. Reading the text uses the policy document's own
/// reader, so a policy reads the same wherever it is quoted from.</para></summary>
public class FormPolicyLine : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IFileOpener FileOpener { get; set; } = null!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Parameter, EditorRequired] public int RecordId { get; set; }
    [Parameter, EditorRequired] public FormFieldDef Field { get; set; } = null!;

    /// <summary>
    /// Registration handle from Freshness. It stays null when no tracker cascades, or when the
    /// field has never had a policy to load.
    /// </summary>
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;
    private FormPolicyDto? _policy;
    private string? _failure;
    private bool _opening;

    private bool _reading;
    private GovPolicyTextDto? _text;
    private string? _textFailure;
    /// <summary>
    /// The record and field key pair last loaded. A later parameter set with the same pair skips
    /// the fetch.
    /// </summary>
    private (int RecordId, string Key)? _loaded;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A field that names no policy, by id or by title, renders nothing.
        if (Field.PolicyId is null && Field.PolicyTitle is null) return;

        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "fm-k");
        // Before the first load finishes, or after it fails, _policy is null, so the line shows
        // either the loading text or the failure message.
        if (_policy is null)
            builder.AddContent(2, _failure ?? "Reading the policy…");
        else if (!_policy.Chosen)
            builder.AddContent(3, $"{_policy.Title}: not linked to a policy yet. Ask whoever designs this form to choose it.");
        else
        {
            builder.AddContent(4, Line(_policy));
            // Text takes precedence. A policy that has both text and a file gets only the read
            // button.
            if (_policy.HasText)
            {
                builder.AddContent(5, " ");
                builder.OpenElement(6, "button");
                builder.AddAttribute(7, "type", "button");
                builder.AddAttribute(8, "class", "fm-btn");
                builder.AddAttribute(9, "aria-expanded", _reading ? "true" : "false");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleReadAsync));
                builder.AddContent(11, _reading ? "Hide the policy" : "Read the policy");
                builder.CloseElement();
            }
            else if (_policy.HasFile)
            {
                builder.AddContent(12, " ");
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "type", "button");
                builder.AddAttribute(15, "class", "fm-btn");
                // Disabled while a file fetch is in flight, so a second click cannot start another
                // download.
                builder.AddAttribute(16, "disabled", _opening);
                builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAsync));
                builder.AddContent(18, "Open the policy");
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        // The reader sits after the line as its own region. The pattern also captures a non-null
        // policy to use for the label.
        if (_reading && _policy is { HasText: true } policy)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "gvp-reader");
            builder.AddAttribute(21, "role", "region");
            builder.AddAttribute(22, "aria-label", policy.Title);
            builder.AddAttribute(23, "tabindex", "0");
            if (_text is { } text)
            {
                builder.OpenComponent<GovPolicyText>(24);
                builder.AddComponentParameter(25, "Blocks", (IReadOnlyList<PolicyBlock>)text.Blocks);
                builder.AddComponentParameter(26, "Numbered", text.Numbered);
                builder.AddComponentParameter(27, "Summary", text.Summary);
                builder.AddComponentParameter(28, "WhatChanged", PolicySummary.ChangeForReaders(text.Number, text.WhatChanged));
                builder.AddComponentParameter(29, "Label", policy.Title);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "fm-k");
                builder.AddContent(32, _textFailure ?? "Reading the policy…");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    /// <summary>What the line says of the policy: its live version, who approved it and when.</summary>
    public static string Line(FormPolicyDto p)
    {
        // With Version 3, an empty ApprovedBy and no ApprovedOn, the head is just "Version 3". If
        // ReadVersion is 2, the result becomes "Version 3. Ticked on version 2." With no live
        // version, any ticked version is still appended, because it cannot equal null.
        var head = p.Version is not { } v
            ? "No version of this policy is live yet, so there is nothing to read"
            : $"Version {v}" + (p.ApprovedBy is { Length: > 0 } by ? $" · approved by {by}" : "")
                + (p.ApprovedOn is { } at ? $", {at:d MMM yyyy}" : "");

        // The version someone ticked, against the one that is live now. Equal, it says nothing of it.
        return p.ReadVersion is { } read && read != p.Version ? $"{head}. Ticked on version {read}." : head;
    }

    /// <summary>Reads the policy the first time the field shows up with a policy to name, and again
    /// when the record or field changes.</summary>
    protected override async Task OnParametersSetAsync()
    {
        // Skips when the record id is not positive, when the field names no policy, or when this
        // pair is already loaded.
        if (RecordId <= 0 || (Field.PolicyId is null && Field.PolicyTitle is null)
            || (_loaded is { } at && at == (RecordId, Field.Key))) return;

        // Subscribes only when there is something to read.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // Recorded before the await, so a parameter set that arrives during the load does not
        // fetch the same pair again.
        _loaded = (RecordId, Field.Key);
        await LoadAsync();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The refresh is not a UI event, so no re-render follows on its own. InvokeAsync runs
        // StateHasChanged on the renderer's context.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        try
        {
            _policy = await Api.GetFormPolicyAsync(RecordId, Field.Key);
            // The old text is dropped on every load so a refreshed policy never shows stale
            // wording. It is refetched here only when the reader is open; otherwise the next
            // toggle fetches it.
            _text = null;
            if (_reading && _policy is { HasText: true })
                _text = await Api.GetFormPolicyTextAsync(RecordId, Field.Key);
            // A null result without an exception leaves _policy null, so the line shows this
            // message instead of the loading text.
            _failure = _policy is null ? "The policy is not one you can open." : null;
            // The tracker is told the data is fresh only after a load succeeds.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = $"The policy did not load: {ex.ToUserMessage()}"; }
    }

    private async Task ToggleReadAsync()
    {
        _reading = !_reading;
        // Closing the reader, or reopening it with the text already cached, needs no request.
        if (!_reading || _text is not null) return;
        try
        {
            _text = await Api.GetFormPolicyTextAsync(RecordId, Field.Key);
            _textFailure = _text is null ? "The policy's text is not one you can open." : null;
        }
        catch (Exception ex) { _textFailure = $"The policy's text did not open: {ex.ToUserMessage()}"; }
    }

    private async Task OpenAsync()
    {
        _opening = true;
        try
        {
            // The file arrives as base64 and is decoded to bytes for the opener. A null result
            // sets a failure message instead.
            if (await Api.GetFormPolicyFileAsync(RecordId, Field.Key) is { } file)
                await FileOpener.OpenAsync(file.FileName, file.ContentType, Convert.FromBase64String(file.Base64));
            else _failure = "The policy's file did not open.";
        }
        catch (Exception ex) { _failure = $"The policy's file did not open: {ex.ToUserMessage()}"; }
        finally { _opening = false; }
    }

    /// <summary>
    /// Releases the freshness registration, if one was made.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
