/*
 * Shows one journal entry for review in a separate window, loading its detail from the API and
 * rendering a header, the entry body and a footer of actions. The footer's form comes from the
 * entry's status plus whether a decision outcome is being shown; it offers pinning, approving,
 * returning with a note, holding back with an incident report, and undoing a decision. Each action
 * sets a busy flag, calls the API, announces the change through the popout hub and reloads the
 * entry, then asks for focus on the footer. Navigation to the plan, profile, dock route or
 * incident form goes through the hub to the main window.
 */
namespace EvtaRel.UI.Profile;

using System;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// One journal entry staff are reviewing, raised out into its own window.
///
/// <para>
/// The header (author, client, domain, id, and links to the plan and the profile) and the footer
/// (Pin · Approve · Return · Hold back · Undo) are the window's; the middle is <see cref="JournalRecord"/>.
/// </para>
///
/// <para>
/// Approve, Return and Hold back go through the API, then say so in the window. A hold-back that starts an
/// incident report opens that report in the main window.
/// </para>
/// </summary>
public class JournalReviewWindowView : ComponentBase, IDisposable
{
    /// <summary>
    /// The record that raised this window; its author, client and routes are shown before the
    /// detail loads, and its id is the one loaded.
    /// </summary>
    [Parameter, EditorRequired] public JournalReviewWindowRecord Record { get; set; } = default!;
    /// <summary>
    /// The hosting window, closed by Dock back.
    /// </summary>
    [Parameter, EditorRequired] public IWindowHost Window { get; set; } = default!;

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private RecordPopoutHub Hub { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Loaded detail, null until the first load succeeds and again while a retry runs.
    /// </summary>
    private JournalReviewDetailDto? _detail;
    /// <summary>
    /// Load failure text; while set, the body shows an error with a retry button and the footer
    /// actions are hidden.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Text of the last failed or partly refused action, shown in the footer beside the state line;
    /// each action clears it before its call.
    /// </summary>
    private string? _error;
    private bool _busy;
    private string _note = string.Empty;

    /// <summary>
    /// Flash text after an approve or return succeeds; while non-null, the footer takes its outcome
    /// form with Undo.
    /// </summary>
    private string? _outcome;
    private ElementReference _title;
    private ElementReference _say;
    private ElementReference _undo;
    private ElementReference _approve;
    private FocusTo _focus;
    /// <summary>
    /// Message from the last hold-back, shown in place of the usual state line only while the
    /// footer is in its held form.
    /// </summary>
    private string? _held;
    /// <summary>
    /// Unsaved-note registration, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// A pending focus request, set by loading or an action and consumed by the next render.
    /// </summary>
    private enum FocusTo
    {
        None = 0,
        Title = 1,
        Footer = 2,
    }

    private static DateTime Today => NzClock.Today;

    /// <summary>
    /// Depends only on _detail being non-null, so any code that has checked _detail may treat this
    /// as having a value.
    /// </summary>
    private JournalReviewFooter? Footer => _detail is null ? null : JournalReviewWindowRecord.FooterFor(_detail.Status, _outcome is not null);

    /// <summary>
    /// Text for the footer's live region; null while loading or after a load failure.
    /// </summary>
    private string? Line
    {
        get
        {
            var detail = _detail;
            if (detail is null || _failure is not null || Footer is not { } footer)
            {
                return null;
            }
            if (footer == JournalReviewFooter.Held && _held is { } held)
            {
                return held;
            }
            return JournalReviewWindowRecord.StateLine(footer, detail, _outcome, Today);
        }
    }

    /// <summary>
    /// Focus goes to the title only after a successful first load; a failed load leaves focus where
    /// the window put it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
        if (_detail is not null)
        {
            _focus = FocusTo.Title;
        }
    }

    [CascadingParameter] public WindowLifetime Lifetime { get; set; }

    /// <summary>
    /// Registers a check that reports an unsaved note label while the trimmed note has text and
    /// null otherwise, passing the cascaded window lifetime's Closed value, or a default one when
    /// no lifetime cascades.
    /// </summary>
    protected override void OnInitialized()
    {
        _tracked = Editors.Track(() => _note.Trim().Length > 0 ? "Journal review note" : null, Lifetime?.Closed ?? default);
    }

    public void Dispose()
    {
        _tracked?.Dispose();
    }

    /// <summary>
    /// Sequence numbers are literal constants spread across the three render helpers and must stay
    /// unique and fixed in source order for Blazor's diff; new elements take unused numbers rather
    /// than shifting existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "nwin jrw");
        builder.AddAttribute(2, "aria-labelledby", "jrw-title");

        RenderPerson(builder);
        RenderBody(builder);
        RenderFooter(builder);

        builder.CloseElement();
    }

    private void RenderPerson(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "nwin-person");

        builder.OpenComponent<DsAvatar>(5);
        builder.AddComponentParameter(6, "Name", Record.Author);
        builder.AddComponentParameter(7, "Size", 30);
        builder.AddComponentParameter(8, "Muted", true);
        builder.CloseComponent();

        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "nwin-who");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "nwin-name");
        builder.AddContent(14, Record.Author);
        builder.CloseElement();
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "nwin-line");
        builder.AddContent(18, "Staff · Journals");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderBody(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "jrw-body");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "jr");
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "jr-x");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "jr-xh");

        builder.OpenElement(28, "span");
        builder.AddAttribute(29, "class", "jr-xt");
        builder.OpenElement(30, "h1");
        builder.AddAttribute(31, "class", "jr-title jrw-title");
        builder.AddAttribute(32, "id", "jrw-title");
        builder.AddAttribute(33, "tabindex", "-1");
        builder.AddElementReferenceCapture(34, value => _title = value);
        // Before the detail loads, or if it never does, the client name comes from the record that
        // opened the window.
        builder.AddContent(35, _detail?.Client ?? Record.Client);
        builder.CloseElement();

        if (_detail is { } shown && !string.IsNullOrEmpty(shown.Domain))
        {
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "jr-sub");
            builder.AddContent(38, shown.Domain);
            builder.CloseElement();
        }

        builder.OpenComponent<DsRecordId>(39);
        builder.AddComponentParameter(40, "Kind", "Journal");
        // The id is hidden after a load failure, even if an earlier detail is still held.
        builder.AddComponentParameter(41, "Id", (object?)(_failure is null ? _detail?.JournalId : null));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(43, "span");
        builder.AddAttribute(44, "class", "jr-links");
        builder.OpenElement(45, "button");
        builder.AddAttribute(46, "type", "button");
        builder.AddAttribute(47, "class", "jr-link");
        builder.AddAttribute(48, "title", "Opens in the main window");
        // The plan and profile links open in the main window through the hub; this window stays
        // open.
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Hub.RequestNavigate(Record.PlanRoute)));
        builder.AddContent(50, "Open plan");
        builder.CloseElement();
        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "type", "button");
        builder.AddAttribute(54, "class", "jr-link");
        builder.AddAttribute(55, "title", "Opens in the main window");
        builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Hub.RequestNavigate(Record.ProfileRoute)));
        builder.AddContent(57, "Open profile");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "jr-xb");
        // The body has three states: load failure with retry, loading placeholder while _detail is
        // null, or the entry itself.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(61);
            builder.AddComponentParameter(62, "Title", "The entry did not load");
            builder.AddComponentParameter(63, "Message", failure);
            builder.AddAttribute(64, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(65, "button");
                inner.AddAttribute(66, "class", "pctl");
                inner.AddAttribute(67, "type", "button");
                // Disabled while busy so a retry cannot start during another request.
                inner.AddAttribute(68, "disabled", _busy);
                inner.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
                inner.AddContent(70, "Try again");
                inner.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_detail is null)
        {
            builder.OpenComponent<DsStateLoading>(71);
            builder.AddComponentParameter(72, "Lines", 6);
            builder.AddComponentParameter(73, "Label", "Reading the entry");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<JournalRecord>(74);
            builder.AddComponentParameter(75, "Detail", _detail);
            builder.AddComponentParameter(76, "CanPin", true);
            builder.AddComponentParameter(77, "Busy", _busy);
            // Pins for other entries listed inside the record come back here, so they share this
            // window's busy flag and error line.
            builder.AddComponentParameter(78, "OnPinOther", EventCallback.Factory.Create<JournalOtherEntryDto>(this, PinOtherAsync));
            builder.AddComponentParameter(79, "StatusBadge", JournalReviewRules.StatusWord(_detail.Status, true));
            builder.AddComponentParameter(80, "OnNavigate", EventCallback.Factory.Create<string>(this, route => Hub.RequestNavigate(route)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "nwin-foot jrw-foot");

        builder.OpenElement(84, "button");
        builder.AddAttribute(85, "type", "button");
        builder.AddAttribute(86, "class", "nwin-dock");
        builder.AddAttribute(87, "title", "Put this record back in the main window");
        builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DockBack));
        builder.AddContent(89, "Dock back");
        builder.CloseElement();

        builder.OpenElement(91, "span");
        builder.AddAttribute(92, "class", "jrw-say");
        // Polite live region so state changes are announced; tabindex -1 lets it take programmatic
        // focus when no action button is the focus target.
        builder.AddAttribute(93, "aria-live", "polite");
        builder.AddAttribute(94, "tabindex", "-1");
        builder.AddElementReferenceCapture(95, value => _say = value);
        if (Line is { } line)
        {
            builder.OpenElement(96, "span");
            builder.AddContent(97, line);
            builder.CloseElement();
        }
        if (_error is { } error)
        {
            builder.OpenElement(98, "span");
            builder.AddAttribute(99, "class", "jrw-err");
            builder.AddContent(100, error);
            builder.CloseElement();
        }
        builder.CloseElement();

        var detail = _detail;
        // Actions appear only once an entry has loaded and no load failure is shown.
        if (detail is not null && _failure is null)
        {
            var footer = Footer!.Value;
            var hasNote = !string.IsNullOrWhiteSpace(_note);

            // The note box and Return/Approve share this condition, so a footer that takes no note
            // offers neither decision.
            if (JournalReviewWindowRecord.TakesNote(footer))
            {
                builder.OpenElement(101, "textarea");
                builder.AddAttribute(102, "class", "jr-note jrw-note");
                builder.AddAttribute(103, "placeholder", "Note (required to return)");
                builder.AddAttribute(104, "aria-label", "Note to the author, required to return");
                builder.AddAttribute(105, "value", _note);
                // Updates the note on every keystroke, so the Return button's enabled state and
                // the unsaved-note check follow the text as typed.
                builder.AddAttribute(106, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _note = e.Value?.ToString() ?? string.Empty));
                builder.CloseElement();

                builder.OpenComponent<DsGrammar>(108);
                builder.AddComponentParameter(109, "Value", _note);
                builder.AddComponentParameter(110, "Label", "Note to the author");
                builder.CloseComponent();
            }

            builder.OpenElement(111, "span");
            builder.AddAttribute(112, "class", "jr-acts");

            builder.OpenElement(113, "button");
            builder.AddAttribute(114, "type", "button");
            builder.AddAttribute(115, "class", "jr-pin jr-tall");
            builder.AddAttribute(116, "data-on", detail.Pinned ? "1" : "0");
            builder.AddAttribute(117, "aria-pressed", detail.Pinned ? "true" : "false");
            builder.AddAttribute(118, "disabled", _busy);
            builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PinEntryAsync));
            builder.AddContent(120, detail.Pinned ? "Pinned" : "Pin");
            builder.CloseElement();

            // An outcome footer offers only Pin and Undo; every other form offers some mix of hold
            // back, starting a report, Return and Approve.
            if (footer == JournalReviewFooter.Outcome)
            {
                builder.OpenElement(121, "button");
                builder.AddAttribute(122, "type", "button");
                builder.AddAttribute(123, "class", "jr-btn");
                builder.AddAttribute(124, "disabled", _busy);
                builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
                builder.AddElementReferenceCapture(126, value => _undo = value);
                builder.AddContent(127, "Undo");
                builder.CloseElement();
            }
            else
            {
                if (JournalReviewWindowRecord.OffersHoldBack(footer))
                {
                    builder.OpenElement(128, "button");
                    builder.AddAttribute(129, "type", "button");
                    builder.AddAttribute(130, "class", "jr-btn");
                    builder.AddAttribute(131, "disabled", _busy);
                    builder.AddAttribute(132, "title", "Keep this entry from the client and their family, take it out of the queue, and start an incident report about it");
                    builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HoldBackAsync));
                    builder.AddContent(134, "Hold back and report");
                    builder.CloseElement();
                }

                // A held entry with no incident yet gets a second route into HoldBackAsync, for
                // example after an earlier hold-back that returned no incident id.
                if (footer == JournalReviewFooter.Held && !detail.IncidentId.HasValue)
                {
                    builder.OpenElement(135, "button");
                    builder.AddAttribute(136, "type", "button");
                    builder.AddAttribute(137, "class", "jr-btn");
                    builder.AddAttribute(138, "disabled", _busy);
                    builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HoldBackAsync));
                    builder.AddContent(140, "Start the incident report");
                    builder.CloseElement();
                }

                if (JournalReviewWindowRecord.TakesNote(footer))
                {
                    builder.OpenElement(141, "button");
                    builder.AddAttribute(142, "type", "button");
                    builder.AddAttribute(143, "class", "jr-btn");
                    // Return needs a non-blank note; DecideAsync checks the same rule in case it
                    // is reached another way.
                    builder.AddAttribute(144, "disabled", !hasNote || _busy);
                    builder.AddAttribute(145, "title", JournalQueueWords.ReturnTitle(detail.Author, hasNote));
                    builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecideAsync(false)));
                    builder.AddContent(147, "Return");
                    builder.CloseElement();

                    builder.OpenElement(149, "button");
                    builder.AddAttribute(150, "type", "button");
                    builder.AddAttribute(151, "class", "jr-btn");
                    builder.AddAttribute(152, "data-p", "1");
                    builder.AddAttribute(153, "disabled", _busy);
                    builder.AddAttribute(154, "title", JournalReviewWindowRecord.ApproveTitle(detail));
                    builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DecideAsync(true)));
                    builder.AddElementReferenceCapture(156, value => _approve = value);
                    builder.AddContent(157, "Approve");
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The request is cleared before awaiting, so later renders do not refocus. Footer is read
    /// here, after the action's reload, so for example a successful approve that moves the footer
    /// to its outcome form focuses Undo. Any exception from focusing is ignored so it never reaches
    /// the user as an error.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        var next = _focus;
        if (next == FocusTo.None)
        {
            return;
        }
        _focus = FocusTo.None;

        var target = next switch
        {
            FocusTo.Title => _title,
            _ => Footer == JournalReviewFooter.Decide ? _approve
               : Footer == JournalReviewFooter.Outcome ? _undo
               : _say,
        };

        try
        {
            await target.FocusAsync();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// A null reply counts as a failure with its own message; an exception becomes a user message.
    /// _detail is not cleared here, so callers that want the loading state must clear it first.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            _detail = await Api.GetJournalForReviewAsync(Record.JournalId);
            if (_detail is null)
            {
                _failure = "That entry is not one you can review now. It may have been deleted, or its client is no longer one you can see.";
            }
        }
        catch (Exception e)
        {
            _failure = e.ToUserMessage();
        }
    }

    /// <summary>
    /// Clearing _detail first makes the body show the loading placeholder while the request runs.
    /// </summary>
    private async Task RetryAsync()
    {
        _detail = null;
        await LoadAsync();
    }

    /// <summary>
    /// The main window is sent to the dock route before this window closes.
    /// </summary>
    private void DockBack()
    {
        Hub.RequestNavigate(Record.DockRoute);
        Window.Close();
    }

    /// <summary>
    /// Approve (true) or Return (false). Returning needs a non-blank note; repeated clicks are
    /// ignored while busy.
    /// </summary>
    private async Task DecideAsync(bool approve)
    {
        var detail = _detail;
        if (detail is null || _busy || !approve && string.IsNullOrWhiteSpace(_note))
        {
            return;
        }

        _busy = true;
        _error = null;
        try
        {
            // Set only when the API confirms this entry was decided; it gates the flash text and
            // the clearing of the note.
            var reply = false;
            // A held-back entry is decided with the release flag set. Approve and Return both send it.
            var abroad = detail.Status == JournalReviewRules.HeldBack;
            if (approve)
            {
                var result = await Api.ApproveJournalsAsync(new[] { detail.JournalId }, abroad).ConfigureAwait(true);
                // Success means this entry's id is in Done; refusal reasons are joined with spaces
                // into the error line, so a refused approve shows reasons and no flash.
                reply = result.Done.Contains(detail.JournalId);
                if (result.Refused.Count > 0)
                {
                    _error = string.Join(" ", result.Refused);
                }
            }
            else
            {
                // Return reports no per-entry result, so finishing without an exception counts as
                // success.
                await Api.ReturnJournalAsync(detail.JournalId, _note, abroad).ConfigureAwait(true);
                reply = true;
            }

            if (reply)
            {
                // Setting the outcome switches the footer to its outcome form after the reload
                // below; _held is cleared so an earlier hold-back message no longer shows.
                _outcome = JournalQueueWords.Flash(approve, new[] { detail.Client });
                _note = string.Empty;
                _held = null;
            }

            // Raised and followed by a reload even when an approve was refused, so this and other
            // views show the server's current state.
            Hub.RaiseRecordChanged("journal-review", detail.JournalId);
            await LoadAsync();
            _focus = FocusTo.Footer;
        }
        catch (Exception e)
        {
            // A failure leaves the note and outcome as they were, so the user can try again
            // without retyping.
            _error = e.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Serves both Hold back and report and Start the incident report; the API reply decides
    /// whether an incident exists.
    /// </summary>
    private async Task HoldBackAsync()
    {
        var detail = _detail;
        if (detail is null || _busy)
        {
            return;
        }

        _busy = true;
        _error = null;
        try
        {
            var result = await Api.HoldBackJournalAsync(detail.JournalId).ConfigureAwait(true);
            // Clearing the outcome takes the footer out of its outcome form so the held state can
            // show, and the note is dropped.
            _outcome = null;
            _note = string.Empty;

            // With an incident id the held message confirms the hold-back and the main window
            // opens that incident's form; without one the message carries the refusal reason, or
            // an empty string when none came back.
            if (result.IncidentId is { } form)
            {
                _held = JournalQueueWords.HeldFlash(detail.Client);
                // A report is long and needs a window to itself, so it opens in the main window rather than here.
                Hub.RequestNavigate($"/forms?form={form}");
            }
            else
            {
                _held = JournalQueueWords.HeldNotReported(result.IncidentRefused ?? string.Empty);
            }

            Hub.RaiseRecordChanged("journal-review", detail.JournalId);
            await LoadAsync();
            _focus = FocusTo.Footer;
        }
        catch (Exception e)
        {
            _error = e.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Only runs while an outcome is shown, which is the only time the Undo button renders.
    /// </summary>
    private async Task UndoAsync()
    {
        var detail = _detail;
        if (detail is null || _busy || _outcome is null)
        {
            return;
        }

        _busy = true;
        _error = null;
        try
        {
            var undo = await Api.UndoJournalDecisionAsync(new[] { detail.JournalId }).ConfigureAwait(true);
            // Refusals are reported, but the outcome is cleared and the entry reloaded either way,
            // so the footer follows the server's current status.
            if (undo.Refused.Count > 0)
            {
                _error = string.Join(" ", undo.Refused);
            }

            _outcome = null;
            Hub.RaiseRecordChanged("journal-review", detail.JournalId);
            await LoadAsync();
            _focus = FocusTo.Footer;
        }
        catch (Exception e)
        {
            _error = e.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// The local Pinned flag flips only after the API call succeeds; the entry is not reloaded, so
    /// a failed pin leaves the button as it was.
    /// </summary>
    private async Task PinEntryAsync()
    {
        var detail = _detail;
        if (detail is null || _busy)
        {
            return;
        }
        if (await PinAsync(detail.JournalId, !detail.Pinned).ConfigureAwait(true))
        {
            detail.Pinned = !detail.Pinned;
        }
    }

    /// <summary>
    /// Changes the Pinned flag on the object passed back by the record's callback, after the same
    /// success check as the main entry.
    /// </summary>
    private async Task PinOtherAsync(JournalOtherEntryDto other)
    {
        if (_busy)
        {
            return;
        }
        if (await PinAsync(other.JournalId, !other.Pinned).ConfigureAwait(true))
        {
            other.Pinned = !other.Pinned;
        }
    }

    /// <summary>
    /// Shared by both pin paths: sets busy for the call, reports any failure on the error line, and
    /// returns whether the API call finished without an exception.
    /// </summary>
    private async Task<bool> PinAsync(int journalId, bool pinned)
    {
        _busy = true;
        _error = null;
        try
        {
            await Api.PinJournalAsync(journalId, pinned).ConfigureAwait(true);
            return true;
        }
        catch (Exception e)
        {
            _error = e.ToUserMessage();
            return false;
        }
        finally
        {
            _busy = false;
        }
    }
}
