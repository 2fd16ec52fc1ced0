/*
 * Renders the section where a work phone is prepared for one user. With no fresh code held, it
 * shows the server's preparation state from State, with Prepare and, when a preparation is open,
 * Cancel. After PrepareAsync succeeds, the returned code card, expiry, key destination and an SVG
 * QR are kept in fields and rendered until Done or a successful Cancel clears them through Forget.
 * OnParametersSet clears all of it when UserId changes, and PrepareAsync drops a reply for a user
 * no longer shown. Both server calls are guarded by _busy, and each success and Done invokes
 * OnChanged so the parent refetches State.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The page section that prepares a work phone for one person: a one-time set-up code, with
/// the same code as a QR code, shown once until Done hides it. A preparation can be cancelled
/// here too.
/// </summary>
public class WorkPhonePrepareSection : ComponentBase
{
    /// <summary>
    /// Holds the card from the last successful Prepare; while it is non-null the render shows the
    /// code view instead of the open view, and the header chip is hidden.
    /// </summary>
    private PhoneSetupCodeCard? _made;
    /// <summary>
    /// Holds the expiry exactly as the server sent it, which may be null; the card's own expiry
    /// falls back to the current time, so the "works until" line reads this field and is left out
    /// when no expiry came back.
    /// </summary>
    private DateTime? _madeExpires;
    /// <summary>
    /// Passed to WorkPhonePrepareWords.KeyLine with the first name; when that returns null, no key
    /// line is drawn.
    /// </summary>
    private string? _keyGoesTo;
    private string? _qr;          // the same code as an <svg>
    /// <summary>
    /// Rendered only in the open view; set after a successful cancel and cleared at the start of
    /// each call or when the user changes.
    /// </summary>
    private string? _notice;
    /// <summary>
    /// Rendered as an alert in whichever view is showing; each call clears it before it starts.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Disables Prepare and both Cancel buttons and swaps their labels while a call runs; each call
    /// also returns early when it is set, so a second click during an await does nothing.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// The UserId whose code and messages the fields currently hold; it starts at 0, and
    /// OnParametersSet compares it against each new UserId.
    /// </summary>
    private int _shownFor;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Parameter, EditorRequired] public int UserId { get; set; }

    [Parameter, EditorRequired] public string FirstName { get; set; } = string.Empty;

    /// <summary>
    /// State.Preparation being null means the server reports no open preparation; that choice
    /// drives the chip, the open line, the Cancel button, the Prepare label and the last caption.
    /// </summary>
    [Parameter, EditorRequired] public InvitationStateDto State { get; set; } = default!;

    /// <summary>The parent reloads from the server here, because preparing or cancelling is
    /// not a change the parent made and would not know to fetch.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-sec");

        builder.OpenComponent<DsCardHead>(2);
        builder.AddComponentParameter(3, "Title", "Prepare a work phone");
        builder.AddComponentParameter(4, "Level", 3);
        // The chip is computed only when no fresh code is showing; passing null while a code is
        // shown leaves the header without a state chip.
        builder.AddComponentParameter(5, "State", _made == null ? WorkPhonePrepareWords.Chip(State.Preparation, FirstName) : null);
        builder.AddComponentParameter(6, "StateTone", "warn");
        builder.CloseComponent();

        if (_made is { } card)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "psc");
            builder.AddAttribute(9, "role", "group");
            builder.AddAttribute(10, "aria-label", "Code that prepares a work phone");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "psc-main");
            builder.AddMarkupContent(13, "<span class=\"psc-k\">Prepare code</span>");

            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "psc-code");
            // Hidden from screen readers because each character is its own span and would be read
            // one at a time; the ds-sr span after it gives the spoken form instead.
            builder.AddAttribute(16, "aria-hidden", "true");
            // Each group is drawn as a span of one span per character, so "AB" followed by "CD"
            // becomes two group spans of two character spans each.
            foreach (var group in card.Groups)
            {
                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "psc-group");
                foreach (var ch in group)
                {
                    builder.OpenElement(19, "span");
                    builder.AddAttribute(20, "class", "psc-ch");
                    builder.AddContent(21, ch.ToString());
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "class", "ds-sr");
            builder.AddContent(25, "Prepare code ");
            builder.AddContent(26, card.Spoken);
            builder.CloseElement();

            // Reads _madeExpires rather than the card, because the card's expiry was filled with
            // the current time when the server sent none.
            if (_madeExpires is { } expires)
            {
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "psc-until");
                builder.AddContent(29, WorkPhonePrepareWords.WorksLine(expires));
                builder.CloseElement();
            }

            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "psc-how");
            builder.AddContent(32, WorkPhonePrepareWords.HowTo(FirstName));
            builder.CloseElement();

            var keyLine = WorkPhonePrepareWords.KeyLine(_keyGoesTo, FirstName);
            if (keyLine != null)
            {
                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "psc-how");
                builder.AddContent(35, keyLine);
                builder.CloseElement();
            }

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "psc-acts");
            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "class", "tm-btn");
            builder.AddAttribute(41, "data-t", "danger");
            // A false bool attribute is left out of the rendered button entirely, so the button is
            // only disabled while a call runs.
            builder.AddAttribute(42, "disabled", _busy);
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
            builder.AddContent(44, _busy ? "Cancelling…" : "Cancel this phone");
            builder.CloseElement();
            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "class", "tm-btn");
            builder.AddAttribute(49, "data-t", "accent");
            // Done is never disabled; it makes no server call and only clears the local fields.
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneAsync));
            builder.AddContent(51, "Done");
            builder.CloseElement();
            builder.CloseElement();

            if (_failure != null)
            {
                builder.OpenElement(52, "span");
                builder.AddAttribute(53, "class", "psc-line");
                builder.AddAttribute(54, "data-tone", "error");
                builder.AddAttribute(55, "role", "alert");
                builder.AddContent(56, _failure);
                builder.CloseElement();
            }

            builder.OpenElement(57, "span");
            builder.AddAttribute(58, "class", "psc-note");
            builder.AddContent(59, "Done hides the code. It cannot be shown again: make a new one if the phone was not prepared.");
            builder.CloseElement();
            builder.CloseElement();

            // The SVG text is added as a MarkupString, so it is inserted as markup and renders as
            // an image rather than as escaped text; _qr is null when there was no QR text or
            // generating it threw.
            if (_qr != null)
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "psc-qr");
                builder.AddAttribute(62, "role", "img");
                builder.AddAttribute(63, "aria-label", "QR code that prepares a work phone");
                builder.AddContent(64, (MarkupString)_qr);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "psc-open");

            // The line shown here comes from the server's preparation record, not from any local
            // field.
            if (State.Preparation is { } preparation)
            {
                builder.OpenElement(67, "span");
                builder.AddAttribute(68, "class", "psc-open-line");
                builder.AddContent(69, preparation.Line);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(70, "span");
                builder.AddAttribute(71, "class", "psc-open-line");
                builder.AddContent(72, WorkPhonePrepareWords.NoneLine(FirstName));
                builder.CloseElement();
            }

            if (_notice != null)
            {
                builder.OpenElement(73, "span");
                builder.AddAttribute(74, "class", "psc-open-line");
                builder.AddAttribute(75, "role", "status");
                builder.AddContent(76, _notice);
                builder.CloseElement();
            }

            if (_failure != null)
            {
                builder.OpenElement(77, "span");
                builder.AddAttribute(78, "class", "psc-line");
                builder.AddAttribute(79, "data-tone", "error");
                builder.AddAttribute(80, "role", "alert");
                builder.AddContent(81, _failure);
                builder.CloseElement();
            }

            builder.OpenElement(82, "span");
            builder.AddAttribute(83, "class", "adm-acts");
            builder.OpenElement(84, "button");
            builder.AddAttribute(85, "type", "button");
            builder.AddAttribute(86, "class", "tm-btn");
            builder.AddAttribute(87, "data-t", "accent");
            builder.AddAttribute(88, "disabled", _busy);
            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrepareAsync));
            builder.AddContent(90, PrepareLabel);
            builder.CloseElement();
            // Cancel appears in the open view only when the server reports an open preparation; in
            // the code view it is always offered.
            if (State.Preparation != null)
            {
                builder.OpenElement(91, "button");
                builder.AddAttribute(92, "type", "button");
                builder.AddAttribute(93, "class", "tm-btn");
                builder.AddAttribute(94, "data-t", "danger");
                builder.AddAttribute(95, "disabled", _busy);
                builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                builder.AddContent(97, "Cancel this phone");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(98, "span");
        builder.AddAttribute(99, "class", "adm-cap");
        builder.AddContent(100, WorkPhonePrepareWords.Caption(FirstName));
        builder.CloseElement();

        builder.OpenElement(102, "span");
        builder.AddAttribute(103, "class", "adm-cap");
        builder.AddContent(104, "A phone handed on from someone else needs Settings › Remove this phone on it first. Signing out is not enough: the phone still opens for the person who had it.");
        builder.CloseElement();

        // Shown when a preparation is open on the server or a fresh code is on screen, the two
        // cases where there is a phone to cancel.
        if (State.Preparation != null || _made != null)
        {
            builder.OpenElement(105, "span");
            builder.AddAttribute(106, "class", "adm-cap");
            builder.AddContent(107, "If a prepared phone goes missing before they have it, Cancel this phone, and it opens to nothing.");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Re-setting parameters for the same user, for example after OnChanged makes the parent
        // refetch State, leaves the shown code and messages as they are.
        if (_shownFor == UserId) return;
        // A different person is not the person whose code is still on the screen, and a
        // cancel notice about one person's phone must not sit on another person's record.
        _shownFor = UserId;
        Forget();
        _notice = null;
        _failure = null;
    }

    /// <summary>
    /// Clears only the code fields, not _notice or _failure, so CancelAsync can set its notice
    /// after calling it.
    /// </summary>
    private void Forget()
    {
        _made = null;
        _madeExpires = null;
        _keyGoesTo = null;
        _qr = null;
    }

    // ── Calls ──────────────────────────────────────────────────────────────────

    private async Task PrepareAsync()
    {
        if (_busy) return;
        _busy = true; _failure = null; _notice = null;
        try
        {
            // Captured before the await so the reply can be checked against the UserId in force
            // when it returns.
            var forUser = UserId;
            var r = await Api.PreparePhoneAsync(forUser);
            // The parent may have switched to another person while the call ran. The reply
            // belongs to the earlier person and is not shown on this record.
            if (UserId != forUser) return;
            // A reply counts as a failure when it is not Made or carries no code; the server's own
            // wording in Says is shown as the failure line.
            if (!r.Made || string.IsNullOrEmpty(r.Code))
            {
                _failure = r.Says;
                return;
            }

            // The card's expiry falls back to the current time when the server sent none; Email
            // and Mobile are passed as null.
            _made = new PhoneSetupCodeCard(r.Code, r.ExpiresAt ?? DateTime.UtcNow, r.QrText, Email: null, Mobile: null);
            _madeExpires = r.ExpiresAt;
            _keyGoesTo = r.KeyGoesTo;
            // A QR that fails to generate does not fail the preparation: the code is still shown,
            // just without a QR.
            try
            {
                _qr = string.IsNullOrEmpty(r.QrText) ? null : PhoneSetupQr.Svg(r.QrText);
            }
            catch (Exception) { _qr = null; }
            // Awaited inside the try block, so if the parent's callback throws, the code stays on
            // screen with a failure line under it.
            await OnChanged.InvokeAsync();
        }
        catch (Exception e)
        {
            _failure = PhoneSetupCodeWords.Failure(e);
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Clears the shown code only after the server call returns; if the call throws, any code on
    /// screen stays and the failure line appears beside it.
    /// </summary>
    private async Task CancelAsync()
    {
        if (_busy) return;
        _busy = true; _failure = null; _notice = null;
        try
        {
            await Api.CancelPhonePreparationAsync(UserId);
            Forget();
            _notice = "The prepared phone was cancelled. It no longer opens to their set-up.";
            await OnChanged.InvokeAsync();
        }
        catch (Exception e)
        {
            _failure = PhoneSetupCodeWords.Failure(e);
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Makes no server call; once cleared, the code cannot be shown again, and a new Prepare makes
    /// a new one.
    /// </summary>
    private Task DoneAsync()
    {
        Forget();
        return OnChanged.InvokeAsync();
    }

    /// <summary>
    /// While a call runs the label reads "Preparing…" in every case; otherwise it offers a new code
    /// when the server reports an open preparation.
    /// </summary>
    private string PrepareLabel => _busy ? "Preparing…"
        : State.Preparation != null ? "Prepare with a new code"
        : "Prepare a work phone";
}
