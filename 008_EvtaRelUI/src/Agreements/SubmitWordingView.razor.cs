/*
 * Edits the subject and message that Send to NASC starts from, and shows whether the fields hold
 * the standard wording, the organisation's own wording or unsaved changes. The parent supplies the
 * saved wording as a DTO and receives a save request through OnSave. The local copies of subject
 * and body are reloaded only when the parent hands over a new DTO instance, so a save shows up
 * once the parent passes the refreshed wording back. Typing, Use the standard wording and failed
 * validation change the local state, and the render helpers read that state to choose labels,
 * notices and error markup. Placeholder buttons insert tokens into whichever field last had focus
 * through a JavaScript module that is imported on first use, and a tracker registered at
 * initialisation reports unsaved edits until disposal releases it and the module.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.Agreements;
using Microsoft.JSInterop;
using SaMailWording = Raldalio.Core.Agreements.NascSendMail;

namespace EvtaRel.UI.Agreements;

/// <summary>
/// How <b>Send to NASC</b> words its email, and the way out of every state it can be in.
/// </summary>
/// <remarks>
/// <para>The page is whatever the organisation has saved. <b>Standard wording</b> is a
/// state a page can be in, not a button that discards anything: it puts the standard
/// subject and message back in the fields, and they are not the saved wording until
/// <b>Save wording</b> writes them. Leaving the page or the window first asks whether the
/// change should go.</para>
/// </remarks>
public class SubmitWordingView : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Also supplies the standard subject and body, the placeholder tokens, the preview client and
    /// the saved-line text that the render helpers read. It is dereferenced without null checks, so
    /// the parent must set it before the first render.
    /// </summary>
    [Parameter, EditorRequired] public SaMailWordingDto Wording { get; set; } = default!;
    [Parameter] public bool CanEdit { get; set; } = false;
    [Parameter] public bool Busy { get; set; } = false;
    /// <summary>
    /// Only controls the saved notice, which stays hidden once the user edits again or a validation
    /// problem is set, even while this is still true.
    /// </summary>
    [Parameter] public bool JustSaved { get; set; } = false;

    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback<SaMailWordingRequest> OnSave { get; set; }

    /// <summary>
    /// When no WindowLifetime cascades in, the tracker gets a default token instead of a closing
    /// signal.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] EditorRegistry Editors { get; set; } = default!;
    [Inject] IJSRuntime Js { get; set; } = default!;

    private string _subject = string.Empty;
    private string _body = string.Empty;
    /// <summary>
    /// Starts on Body so a placeholder pressed before either field has had focus goes into the
    /// message.
    /// </summary>
    private Field _lastField = Field.Body;
    /// <summary>
    /// Set by any keystroke or by UseStandard and cleared only when a new Wording instance arrives.
    /// Together with IsStoredOnScreen it decides whether there are unsaved changes.
    /// </summary>
    private bool _edited;
    /// <summary>
    /// Validation message from the last save attempt. While non-null it hides the saved notice and
    /// marks the textarea invalid, until a keystroke or the standard wording clears it.
    /// </summary>
    private string? _problem;

    private ElementReference _subjectField;
    private ElementReference _bodyField;
    /// <summary>
    /// Module reference imported on the first insert and then reused. It stays null until then,
    /// which lets DisposeAsync skip disposal.
    /// </summary>
    private IJSObjectReference? _caret;

    /// <summary>
    /// The DTO instance the fields were last loaded from, compared by reference rather than by
    /// value.
    /// </summary>
    private SaMailWordingDto? _bound;
    private IDisposable? _tracked;

    private enum Field
    {
        Subject,
        Body,
    }

    /// <summary>
    /// Passes a callback rather than a value, so each query sees the current fields. StoredProblem
    /// yields a label while unsaved edits exist and null otherwise.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(
        StoredProblem, Lifetime?.Closed ?? default);

    protected override void OnParametersSet()
    {
        // The service passes a different instance each time it changes.
        if (ReferenceEquals(_bound, Wording))
            return;

        _bound = Wording;
        _subject = Wording.Subject;
        _body = Wording.Body;
        _edited = false;
        _problem = null;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site, and each helper keeps to its own range (0–7,
        // 10–29, 30–44, 50–56, 60–108, 110–142). New elements should take numbers outside the
        // other ranges so the diff can match elements across renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sa-rec");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sa-card");

        RenderHead(builder);
        builder.AddMarkupContent(4, "\n");
        RenderActions(builder);
        RenderSavedNotice(builder);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "sa-wbody");
        RenderFields(builder);
        builder.AddMarkupContent(7, "\n");
        RenderRail(builder);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHead(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "sa-head");

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "sa-back");
        builder.AddAttribute(15, "title", "Back to the signed agreements (Alt+←)");
        builder.AddAttribute(16, "aria-label", "Back to the signed agreements");
        // Clicks are forwarded unchanged to the parent's OnBack callback.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddMarkupContent(18, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n");

        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "sa-titles");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "sa-title-row");
        builder.AddMarkupContent(24, "<span class=\"sa-title\">Email wording</span>\n");
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "sa-state");
        // IsOwn is false whenever the fields show the standard wording, even if the saved wording
        // is the organisation's own, so this badge follows the screen.
        builder.AddAttribute(27, "data-s", IsOwn ? "own" : "std");
        builder.AddContent(28, IsOwn ? "Your own wording" : "Standard wording");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n<span class=\"sa-meta\">Every Send to NASC starts from this wording.</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "sa-acts");

        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "sa-acts-line");
        // Bar chooses the status line from CanEdit, what the fields show and whether the saved
        // wording is standard.
        builder.AddContent(34, Bar);
        builder.CloseElement();

        if (CanEdit)
        {
            // Hidden while the fields already show the standard wording, since pressing it then
            // would change nothing.
            if (!IsStandardOnScreen)
            {
                builder.OpenComponent<DsButtonControl>(35);
                builder.AddComponentParameter(36, "Label", "Use the standard wording");
                builder.AddComponentParameter(37, "Title", "Puts the standard subject and message back in the fields. Nothing changes until you save.");
                builder.AddComponentParameter(38, "Disabled", Busy);
                // Wired to UseStandard rather than SaveAsync, so choosing it only refills the
                // fields.
                builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create(this, UseStandard));
                builder.CloseComponent();
            }

            builder.OpenComponent<DsButtonPrimary>(40);
            builder.AddComponentParameter(41, "Label", "Save wording");
            builder.AddComponentParameter(42, "Title", "Every Send to NASC starts from this wording from now on");
            builder.AddComponentParameter(43, "Busy", Busy);
            builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void RenderSavedNotice(RenderTreeBuilder builder)
    {
        // Example: after a save the parent sets JustSaved. The first keystroke sets _edited, and
        // the notice disappears even though JustSaved stays true.
        if (!JustSaved || _edited || _problem is not null)
            return;

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "sa-out");
        builder.AddAttribute(52, "data-t", "ok");
        builder.AddAttribute(53, "role", "status");
        builder.OpenElement(54, "span");
        builder.AddAttribute(55, "class", "sa-out-t");
        // Reads IsStandard from the saved DTO rather than from the fields, so the text describes
        // what was stored.
        builder.AddContent(56, Wording.IsStandard
            ? "Saved. Send to NASC uses the standard wording."
            : "Saved. The next Send to NASC starts from this wording.");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderFields(RenderTreeBuilder builder)
    {
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "sa-wmain");
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "sa-wsec");

        builder.OpenComponent<DsCardHead>(64);
        builder.AddComponentParameter(65, "Title", "The email");
        builder.AddComponentParameter(66, "Level", 0);
        builder.AddComponentParameter(67, "Size", "section");
        builder.CloseComponent();
        builder.AddMarkupContent(68, "\n");

        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "sa-wfields");

        builder.OpenElement(71, "label");
        builder.AddAttribute(72, "class", "sa-wrow");
        builder.AddAttribute(73, "data-mid", "1");
        builder.AddMarkupContent(74, "<span class=\"sa-mail-l\">Subject</span>\n");
        builder.OpenElement(75, "input");
        builder.AddAttribute(76, "class", "sa-mail-in");
        builder.AddAttribute(77, "type", "text");
        builder.AddAttribute(78, "autocomplete", "off");
        // Blazor omits a boolean attribute whose value is false, so editors get a normal input and
        // everyone else a read-only one that still shows the value.
        builder.AddAttribute(79, "readonly", !CanEdit);
        builder.AddAttribute(80, "maxlength", 300);
        builder.AddAttribute(81, "value", _subject);
        // Typed writes through the ref into _subject. The same helper serves the textarea with
        // _body.
        builder.AddAttribute(82, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Typed(ref _subject, e)));
        // Records the focus so InsertAsync targets this field. Focus moving on to a placeholder
        // button leaves it unchanged, because those buttons have no focus handler.
        builder.AddAttribute(83, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => { _lastField = Field.Subject; }));
        builder.AddElementReferenceCapture(84, r => _subjectField = r);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(85, "\n");

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "sa-wrow");
        builder.AddMarkupContent(88, "<label class=\"sa-mail-l\" for=\"sa-wording-body\">Message</label>\n");
        builder.OpenElement(89, "span");
        builder.AddAttribute(90, "class", "sa-wfield");

        builder.OpenElement(91, "textarea");
        builder.AddAttribute(92, "id", "sa-wording-body");
        builder.AddAttribute(93, "class", "sa-mail-body");
        builder.AddAttribute(94, "rows", "16");
        builder.AddAttribute(95, "readonly", !CanEdit);
        builder.AddAttribute(96, "maxlength", 6000);
        // All the error attributes switch on _problem. aria-describedby is left out when it is
        // null, so the textarea points at the error span only while that span is rendered.
        builder.AddAttribute(97, "data-bad", _problem is null ? "0" : "1");
        builder.AddAttribute(98, "aria-invalid", _problem is null ? "false" : "true");
        builder.AddAttribute(99, "aria-describedby", _problem is null ? null : "sa-wording-error");
        builder.AddAttribute(100, "value", _body);
        builder.AddAttribute(101, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Typed(ref _body, e)));
        builder.AddAttribute(102, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, () => { _lastField = Field.Body; }));
        builder.AddElementReferenceCapture(103, r => _bodyField = r);
        builder.CloseElement();

        if (_problem is { } problem)
        {
            builder.OpenElement(104, "span");
            builder.AddAttribute(105, "id", "sa-wording-error");
            builder.AddAttribute(106, "class", "sa-werr");
            builder.AddAttribute(107, "role", "alert");
            builder.AddContent(108, problem);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderRail(RenderTreeBuilder builder)
    {
        builder.OpenElement(110, "div");
        builder.AddAttribute(111, "class", "sa-wrail");
        builder.AddAttribute(112, "aria-label", "Placeholders");

        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "sa-rail-head");
        builder.AddMarkupContent(115, "<span class=\"sa-rail-title\">Placeholders</span>\n");
        builder.OpenElement(116, "span");
        builder.AddAttribute(117, "class", "sa-k");
        // Counts the tokens across all groups, not the number of groups.
        builder.AddContent(118, Wording.Tokens.Count);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(119, "\n");

        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "sa-rail-body");
        // GroupBy keeps groups in the order their first token appears and keeps list order within
        // each group, so the DTO's ordering decides the layout of the rail.
        foreach (var group in Wording.Tokens.GroupBy(t => t.Group))
        {
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "sa-wgrp");
            builder.AddContent(124, group.Key);
            builder.CloseElement();

            foreach (var token in group)
            {
                builder.OpenElement(125, "button");
                builder.AddAttribute(126, "type", "button");
                builder.AddAttribute(127, "class", "sa-prow");
                builder.AddAttribute(128, "disabled", !CanEdit);
                builder.AddAttribute(129, "title", RowTitle(token));
                // The lambda captures this iteration's token, so each button inserts its own Token
                // text, which can differ from the Key it displays.
                builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InsertAsync(token.Token)));
                builder.OpenElement(131, "span");
                builder.AddAttribute(132, "class", "sa-prow-k");
                builder.AddContent(133, token.Key);
                builder.CloseElement();
                builder.AddMarkupContent(134, "\n");
                builder.OpenElement(135, "span");
                builder.AddAttribute(136, "class", "sa-prow-e");
                // Unresolved tokens are flagged for styling, and RowTitle describes them as
                // filling in nothing for the preview client.
                builder.AddAttribute(137, "data-resolved", token.Resolved ? "1" : "0");
                builder.AddContent(138, token.Example);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        if (CanEdit)
        {
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "sa-rail-foot sa-k");
            builder.AddMarkupContent(141, "\nPress one to put it where the cursor is.\n");
            // With a preview client of, say, Northside, the line reads "Each shows what it fills
            // in for Northside."; without one it falls back to the generic sentence.
            builder.AddContent(142, Wording.PreviewClient is { } client
                ? "Each shows what it fills in for " + client + "."
                : "Each shows an example.");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>Whether the fields hold the standard wording at this moment.</summary>
    private bool IsStandardOnScreen => Same(_subject, Wording.StandardSubject) && Same(_body, Wording.StandardBody);

    /// <summary>Whether the saved wording is the organisation's own.</summary>
    private bool IsOwn => !Wording.IsStandard && !IsStandardOnScreen;

    /// <summary>Whether the fields hold the saved wording, so saving would change nothing.</summary>
    private bool IsStoredOnScreen => Same(_subject, Wording.Subject) && Same(_body, Wording.Body);

    /// <summary>
    /// Non-null only while the user has edited and the fields still differ from the saved wording.
    /// A change that is typed and then typed back counts as nothing unsaved.
    /// </summary>
    private string? StoredProblem() => _edited && !IsStoredOnScreen ? "Agreement email wording" : null;

    /// <summary>
    /// Cases: without CanEdit, the permission line. With the standard wording on screen, the hint
    /// to change and save. With text that differs from the standard and either differs from the
    /// saved text or the saved wording is standard, "Not saved yet.". Otherwise SavedLine, falling
    /// back to the generic own-wording line.
    /// </summary>
    private string Bar => !CanEdit
        ? "Only people who can edit service agreement templates can change this wording."
        : !IsStandardOnScreen
            ? !IsStoredOnScreen || Wording.IsStandard ? "Not saved yet." : Wording.SavedLine ?? "Your organisation's own wording."
            : "Change the subject or the message and save it to make it your organisation's own.";

    /// <summary>
    /// Line endings and surrounding whitespace are ignored, so "Dear team\r\n" matches "Dear team",
    /// while inner whitespace and letter case still count. Neither argument may be null.
    /// </summary>
    private static bool Same(string a, string b)
        => a.Replace("\r\n", "\n").Trim() == b.Replace("\r\n", "\n").Trim();

    private void Typed(ref string field, ChangeEventArgs args)
    {
        // A null input value becomes empty text, so Same never receives null from the fields.
        field = args.Value?.ToString() ?? string.Empty;
        _edited = true;
        _problem = null;
    }

    // Only fills the fields. They count as edited until Save wording — which, plugged
    // straight into Save, would turn the standardisation into a saved change with no
    // way back except choosing it again
    private void UseStandard()
    {
        _subject = Wording.StandardSubject;
        _body = Wording.StandardBody;
        // When the saved wording was already standard, IsStoredOnScreen becomes true, and
        // StoredProblem stays null despite this flag.
        _edited = true;
        _problem = null;
    }

    // caret.js: it needs the field that is not focused, which @bind does not track
    private async Task InsertAsync(string token)
    {
        // Returns before loading the module when editing is not allowed, matching the disabled
        // placeholder buttons.
        if (!CanEdit)
            return;

        // Imported once per component instance. ??= keeps the first reference for later inserts
        // and for DisposeAsync.
        _caret ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/caret.js");
        // Nothing here updates _subject or _body. The C# copy changes only if an oninput event
        // reaches Typed.
        await _caret.InvokeVoidAsync("insertAtCaret",
            _lastField == Field.Subject ? _subjectField : _bodyField,
            token);
    }

    private async Task SaveAsync()
    {
        // The rule lives in SaMailWording.Problem. A non-null message is rendered under the
        // message field and stops the save.
        _problem = SaMailWording.Problem(_subject, _body);
        if (_problem is not null)
            return;

        // _edited stays set after this call. It is cleared only when the parent responds with a
        // new Wording instance, and until then the edits still count as unsaved.
        await OnSave.InvokeAsync(new SaMailWordingRequest { Subject = _subject, Body = _body });
    }

    /// <summary>
    /// For key K, label L, example E and preview client C the title is "Insert K: L. Fills in E for
    /// C". An unresolved token says "Fills in nothing for C", and with no preview client only
    /// "Insert K: L" remains.
    /// </summary>
    private string RowTitle(SaMailTokenDto token) =>
        $"Insert {token.Key}: {token.Label}"
        + (Wording.PreviewClient is null
            ? string.Empty
            : token.Resolved ? $". Fills in {token.Example} for {Wording.PreviewClient}" : $". Fills in nothing for {Wording.PreviewClient}");

    public async ValueTask DisposeAsync()
    {
        // Released synchronously before the awaited JavaScript call, so the outcome of that call
        // does not affect it.
        _tracked?.Dispose();

        if (_caret is null)
            return;

        // Disconnection and JavaScript errors are swallowed because the browser side may already
        // be gone during teardown. Any other exception still propagates.
        try { await _caret.DisposeAsync(); }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException) { }
    }
}
