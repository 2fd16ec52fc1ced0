/*
 * A Blazor page at /set-password where someone signed in with an administrator-issued temporary
 * password picks their own, and may replace their sign-in name in the same step. OnInitialized
 * reads the account, temporary password and username held by AuthFlow, and sends the person home
 * if there is no temporary password. The markup is built by hand with RenderTreeBuilder from
 * private fields plus derived properties that are recomputed on every render. Input callbacks only
 * store what was typed, and SaveAsync sends a ChangePasswordRequest. On a refusal it fills the
 * _why fields; on success it switches the card to the done view and reports the new name to
 * AuthFlow.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Auth;

/// <summary>
/// Choosing <em>your own</em> password after being shown a temporary one — and, if wanted,
/// replacing the sign-in name it was issued with.
///
/// <para>A password the administrator issued is temporary, so it has to be replaced here
/// before going on. The username it was issued with may be replaced in the same step.</para>
/// </summary>
[Route("/set-password")]
public class SetPassword : ComponentBase
{
    /// <summary>
    /// Starting text of _why, shown as a plain paragraph until a refusal or connection failure
    /// replaces it with an inline error.
    /// </summary>
    private const string Opening =
        "Your administrator issued you a temporary password. Set your own before you continue — the temporary one stops working as soon as you do.";

    /// <summary>
    /// Set by dependency injection before OnInitialized runs; Auth carries the session's account
    /// id, temporary password and username between the sign-in and this page.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    // Read on every keystroke, so kept as the same objects rather than rebuilt.
    private readonly IReadOnlyList<Rule> _rules =
    [
        new("At least 8 characters", (pw, _) => pw.Length >= 8),
        new("A letter and a number", (pw, _) => pw.Any(char.IsLetter) && pw.Any(char.IsDigit)),
        new("Not the temporary password you just used", (pw, temp) =>
            pw.Length > 0 && !string.Equals(pw, temp, StringComparison.Ordinal)),
    ];

    /// <summary>
    /// _currentName is the name the account had on arrival, replaced by the server's answer after a
    /// successful save; _signInName is whatever the name box holds, starting out equal to it.
    /// </summary>
    private string _currentName = string.Empty;
    private string _temporaryPassword = string.Empty;
    private string _signInName = string.Empty;
    private string _newPassword = string.Empty;
    private string _confirmPassword = string.Empty;
    /// <summary>
    /// Left empty unless the saved name differs from the old one; RenderDone skips the paragraph
    /// when it is empty.
    /// </summary>
    private string _doneNameLine = string.Empty;
    /// <summary>
    /// _busy is true only while the request is in flight, dimming the fields and making CanSave
    /// false so a second submit cannot start.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Stays false until the first save attempt; until then rule, name and mismatch errors are
    /// withheld so a fresh page is not shown in error.
    /// </summary>
    private bool _tried;
    /// <summary>
    /// Once true the card shows the done view instead of the form, and Caption switches its
    /// wording.
    /// </summary>
    private bool _done;

    /// <summary>
    /// _whyIsBad chooses how _why is drawn: a quiet paragraph when false, an inline error titled
    /// _whyTitle when true.
    /// </summary>
    private string _why = Opening;
    private bool _whyIsBad;
    private string _whyTitle = "That was not accepted";

    // ---- layout -------------------------------------------------------------------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site so the renderer can match frames between
        // renders; the helper methods use 14 to 117, which is why the footer continues at 118.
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
        builder.AddComponentParameter(10, "Caption", Caption);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(11, " ");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "auth-card");
        // The who header is drawn in both states, so after a rename it shows the new _currentName.
        RenderWho(builder);
        if (_done)
            RenderDone(builder);
        else
            RenderForm(builder);
        builder.CloseElement();

        builder.AddMarkupContent(118, " ");
        builder.AddMarkupContent(119,
            "<div class=\"auth-foot\"><span class=\"sp-foot\"> Trouble? Your administrator can issue a new temporary password. </span></div>");

        // Closes auth-col, auth-body and auth-root, in that order.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderWho(RenderTreeBuilder builder)
    {
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "sp-who");
        builder.OpenComponent<DsAvatar>(16);
        builder.AddComponentParameter(17, "Name", _currentName);
        builder.AddComponentParameter(18, "Size", 34);
        builder.CloseComponent();
        builder.AddMarkupContent(19, " ");
        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "sp-who-body");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "sp-who-name");
        builder.AddContent(24, _currentName);
        builder.CloseElement();
        builder.AddMarkupContent(25, " ");
        builder.AddMarkupContent(26, "<span class=\"sp-who-caption\">signed in with a temporary password</span>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// role="status" lets assistive technology announce the success text when this view replaces
    /// the form.
    /// </summary>
    private void RenderDone(RenderTreeBuilder builder)
    {
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "sp-done");
        builder.AddAttribute(29, "role", "status");
        builder.AddMarkupContent(30, "<p class=\"sp-done-lede\">Your password is set. The temporary one has stopped working.</p>");
        if (!string.IsNullOrEmpty(_doneNameLine))
        {
            builder.OpenElement(31, "p");
            builder.AddAttribute(32, "class", "sp-done-name");
            builder.AddContent(33, _doneNameLine);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenComponent<DsButtonPrimary>(34);
        builder.AddComponentParameter(35, "Label", "Continue");
        builder.AddComponentParameter(36, "Size", "form");
        builder.AddComponentParameter(37, "FullWidth", true);
        // Continue only navigates onward; the save has already happened before this view can
        // appear.
        builder.AddComponentParameter(38, "OnClick", EventCallback.Factory.Create(this, Continue));
        builder.CloseComponent();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        if (_whyIsBad)
        {
            builder.OpenComponent<DsStateInlineError>(39);
            builder.AddComponentParameter(40, "Title", _whyTitle);
            builder.AddComponentParameter(41, "Message", _why);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(42, "p");
            builder.AddAttribute(43, "class", "sp-why");
            builder.AddContent(44, _why);
            builder.CloseElement();
        }

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "auth-fields");
        // Dimming is visual only; what blocks input during a save is CanSave going false.
        builder.AddAttribute(47, "style", "opacity:" + (_busy ? "0.55" : "1"));

        builder.OpenComponent<DsFormField>(48);
        builder.AddComponentParameter(49, "Label", "Sign-in name");
        builder.AddComponentParameter(50, "For", "sp-name");
        // NameError combines the server's refusal with the local shape check, which only appears
        // after _tried is set.
        builder.AddComponentParameter(51, "Error", NameError);
        builder.AddComponentParameter(52, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<DsInputText>(53);
            field.AddComponentParameter(54, "Id", "sp-name");
            field.AddComponentParameter(55, "Value", _signInName);
            field.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<string>(this, OnNameChanged));
            field.AddComponentParameter(57, "State", NameIsBad ? "error" : "rest");
            field.CloseComponent();
        }));
        builder.CloseComponent();

        // The note appears only for a valid name that really changes. For example, with current
        // name "ana", typing "ANA" is no change, because NameChanged ignores case, so no note
        // appears and no new name is sent.
        if (NameError is null && NameChanged)
        {
            builder.OpenElement(58, "p");
            builder.AddAttribute(59, "class", "sp-namenote");
            builder.AddMarkupContent(60, " You will sign in as “");
            // AddContent encodes the typed name as text; only the fixed sentence around it goes in
            // as markup.
            builder.AddContent(61, NameTyped);
            builder.AddMarkupContent(62,
                "”. Your administrator and anyone searching for you will see this name from now on, and the change is recorded in the Admin centre's log. ");
            builder.CloseElement();
        }

        builder.OpenComponent<DsFormField>(63);
        builder.AddComponentParameter(64, "Label", "New password");
        builder.AddComponentParameter(65, "For", "sp-new");
        builder.AddComponentParameter(66, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<DsInputText>(67);
            field.AddComponentParameter(68, "Id", "sp-new");
            field.AddComponentParameter(69, "Type", "password");
            field.AddComponentParameter(70, "Reveal", true);
            field.AddComponentParameter(71, "Value", _newPassword);
            field.AddComponentParameter(72, "ValueChanged", EventCallback.Factory.Create<string>(this, OnNewPasswordChanged));
            field.AddComponentParameter(73, "State", PasswordIsBad ? "error" : "rest");
            // Enter in either password box calls the same SaveAsync as the button; SaveAsync
            // checks CanSave itself, so an early Enter only sets _tried and shows the errors.
            field.AddComponentParameter(74, "OnEnter", EventCallback.Factory.Create(this, SaveAsync));
            field.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(75, " ");

        // RenderRules uses sequence numbers 76 to 91, so the confirmation field continues at 93.
        RenderRules(builder);
        builder.AddMarkupContent(92, " ");

        builder.OpenComponent<DsFormField>(93);
        builder.AddComponentParameter(94, "Label", "Confirm new password");
        builder.AddComponentParameter(95, "For", "sp-confirm");
        // ShowMismatch is false while the confirmation box is empty, so an unfinished box gets no
        // message.
        builder.AddComponentParameter(96, "Error", ShowMismatch ? "The two passwords do not match." : null);
        builder.AddComponentParameter(97, "ChildContent", (RenderFragment)(field =>
        {
            field.OpenComponent<DsInputText>(98);
            field.AddComponentParameter(99, "Id", "sp-confirm");
            field.AddComponentParameter(100, "Type", "password");
            field.AddComponentParameter(101, "Reveal", true);
            field.AddComponentParameter(102, "Value", _confirmPassword);
            field.AddComponentParameter(103, "ValueChanged", EventCallback.Factory.Create<string>(this, OnConfirmChanged));
            field.AddComponentParameter(104, "State", ConfirmIsBad ? "error" : "rest");
            field.AddComponentParameter(105, "OnEnter", EventCallback.Factory.Create(this, SaveAsync));
            field.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DsButtonPrimary>(106);
        builder.AddComponentParameter(107, "Label", "Set password");
        builder.AddComponentParameter(108, "Size", "form");
        builder.AddComponentParameter(109, "FullWidth", true);
        builder.AddComponentParameter(110, "Busy", _busy);
        // Disabled while busy, while any rule fails, while the boxes differ or the name has a
        // shape refusal; a stored server refusal of the name alone does not disable it.
        builder.AddComponentParameter(111, "Disabled", !CanSave);
        builder.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create(this, SaveAsync));
        builder.CloseComponent();

        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "auth-row sp-cancel");
        builder.OpenComponent<DsButtonTextPrimary>(115);
        builder.AddComponentParameter(116, "Label", "Back to sign in");
        // Cancel clears the whole AuthFlow state, not just this page.
        builder.AddComponentParameter(117, "OnClick", EventCallback.Factory.Create(this, Cancel));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Each rule is checked against the new password and the held temporary password. For
    /// "abc12345" against a different temporary password, all three pass. For an empty box, all
    /// three fail, since the third demands a length above zero rather than just being different
    /// from the temporary one.
    /// </summary>
    private void RenderRules(RenderTreeBuilder builder)
    {
        builder.OpenElement(76, "ul");
        builder.AddAttribute(77, "class", "sp-rules");
        foreach (var rule in _rules)
        {
            var met = rule.Met(_newPassword, _temporaryPassword);
            builder.OpenElement(78, "li");
            builder.AddAttribute(79, "class", "sp-rule");
            // data-met exposes the result for styling, while the visible mark is hidden from
            // screen readers and the ds-sr span speaks "done" or "not yet" instead.
            builder.AddAttribute(80, "data-met", met ? "1" : "0");

            builder.OpenElement(81, "span");
            builder.AddAttribute(82, "class", "sp-rule-mark");
            builder.AddAttribute(83, "aria-hidden", "true");
            builder.AddContent(84, met ? "✓" : "·");
            builder.CloseElement();
            builder.AddMarkupContent(85, " ");

            builder.OpenElement(86, "span");
            builder.AddContent(87, rule.Text);
            builder.CloseElement();
            builder.AddMarkupContent(88, " ");

            builder.OpenElement(89, "span");
            builder.AddAttribute(90, "class", "ds-sr");
            builder.AddContent(91, met ? " — done" : " — not yet");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    // ---- derived ------------------------------------------------------------------

    private string Caption => _done ? "You are ready to sign in" : "Set your own password";

    /// <summary>
    /// Runs once before the first render, so the fields are filled before any rule or name check
    /// reads them.
    /// </summary>
    protected override void OnInitialized()
    {
        // Without a held temporary password there is nothing to replace; navigate without a
        // full reload so the state held in the session is kept.
        if (!Auth.UserAccountId.HasValue || string.IsNullOrEmpty(Auth.TemporaryPassword))
        {
            // Returning here leaves every field empty; nothing else on the page may rely on them
            // after this branch.
            Nav.NavigateTo("/", forceLoad: false);
            return;
        }

        _temporaryPassword = Auth.TemporaryPassword;
        _currentName = Auth.Username ?? string.Empty;
        // The name box starts with the current name, so NameChanged is false until the person
        // edits it.
        _signInName = _currentName;
    }

    /// <summary>The name as it will be stored — normalised the way the server normalises it.</summary>
    private string NameTyped => PasswordPolicy.NormaliseUsername(_signInName);

    /// <summary>Whether the sign-in name is actually being replaced this time.</summary>
    private bool NameChanged => !string.Equals(NameTyped, _currentName, StringComparison.OrdinalIgnoreCase);

    /// <summary>The refusal the shape check gives, or <c>null</c> if the name is fine.</summary>
    private string? NameShapeRefusal => PasswordPolicy.RefuseUsername(_signInName);

    /// <summary>The name's error, shown only when refusing to go on matters — an empty box the
    /// person has not reached is not scolded.</summary>
    private string? NameError => _nameRefusal ?? (_tried ? NameShapeRefusal : null);

    /// <summary>Set when the server refused the <em>username</em> rather than the password, so
    /// the message names the right box.</summary>
    private string? _nameRefusal;

    /// <summary>Whether the name's error is shown.</summary>
    private bool NameIsBad => NameError is not null;

    /// <summary>Editing the name clears a specific refusal on it.</summary>
    private void OnNameChanged(string value)
    {
        _signInName = value;
        // Only the server's refusal is cleared; once _tried is set, the local shape check can
        // still flag the new text.
        _nameRefusal = null;
    }

    /// <summary>
    /// Recomputed on every access; CanSave and PasswordIsBad both read it on each render.
    /// </summary>
    private bool AllRulesMet => _rules.All(r => r.Met(_newPassword, _temporaryPassword));

    /// <summary>
    /// The two boxes matching — and never on their own, because two empty boxes matching is
    /// not a password anyone meant to set.
    /// </summary>
    private bool Matches => _confirmPassword.Length > 0
                            && string.Equals(_newPassword, _confirmPassword, StringComparison.Ordinal);

    /// <summary>A field is only scolded once the person has tried — an empty page is not in error.</summary>
    private bool PasswordIsBad => _tried && !AllRulesMet;

    /// <summary>Same, and only once it has been typed into — an empty confirmation box is just unfinished.</summary>
    private bool ConfirmIsBad => _tried && _confirmPassword.Length > 0 && !Matches;

    /// <summary>
    /// Used for the confirmation field's message, while ConfirmIsBad colours the box, so the two
    /// always agree.
    /// </summary>
    private bool ShowMismatch => ConfirmIsBad;

    /// <summary>
    /// The EventCallback targets this component, so after storing the value it re-renders, and the
    /// rules, errors and CanSave are worked out again from the new text.
    /// </summary>
    private void OnNewPasswordChanged(string value) => _newPassword = value;

    private void OnConfirmChanged(string value) => _confirmPassword = value;

    private bool CanSave => !_busy && AllRulesMet && Matches && NameShapeRefusal is null;

    // ---- save ---------------------------------------------------------------------

    private async Task SaveAsync()
    {
        // Set before the CanSave check so a refused attempt still switches on the error display.
        _tried = true;
        if (!CanSave)
            return;

        _busy = true;
        // Any earlier name refusal is dropped so it cannot stay shown after a retry that the
        // server accepts.
        _nameRefusal = null;
        try
        {
            // The name goes in only when it was actually replaced: saying it always would make
            // the server rule on a name nobody typed this time.
            var result = await Api.ChangePasswordAsync(new ChangePasswordRequest
            {
                Username = _currentName,
                CurrentPassword = _temporaryPassword,
                NewPassword = _newPassword,
                NewUsername = NameChanged ? NameTyped : null,
            });

            // On refusal the form stays in place and the typed passwords are kept, so the person
            // can edit and try again.
            if (!result.Success)
            {
                // A refusal of the name is shown against the name box as well.
                if (result.UsernameRefused)
                    _nameRefusal = result.Refusal ?? "Pick another sign-in name.";

                // Fallback wording is used only when the server sends no refusal text.
                _why = result.Refusal ?? "That password was not accepted. Choose a different one.";
                _whyIsBad = true;
                // The title is picked by SignInRefusalWords from the result and whether a name
                // change was part of the request.
                _whyTitle = SignInRefusalWords.ChangeTitle(result, NameChanged);
                return;
            }

            // The server's returned name is preferred over the typed one; when it sends none the
            // old name is assumed unchanged.
            var name = result.Username ?? _currentName;
            // The done line appears only when the saved name differs from the old one ignoring
            // case, matching how NameChanged decides.
            _doneNameLine = string.Equals(name, _currentName, StringComparison.OrdinalIgnoreCase)
                ? string.Empty
                : $"You sign in as “{name}” from now on.";

            // Both passwords and the temporary one are wiped from the component once they are no
            // longer needed; _currentName takes the saved name for the header.
            _newPassword = string.Empty;
            _confirmPassword = string.Empty;
            _temporaryPassword = string.Empty;
            _currentName = name;

            // AuthFlow is told the saved name before the view switches to done.
            Auth.PasswordChanged(name);
            _done = true;
            // Resets the error flag so a later render of the form would not show a stale error.
            _whyIsBad = false;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ApiException)
        {
            // Only transport failures, cancellations or timeouts, and ApiException are handled
            // here; any other exception propagates to the caller.
            _whyTitle = "Cannot reach the Raldalio service";
            _why = "Nothing was changed. Check your connection and try again.";
            _whyIsBad = true;
        }
        finally
        {
            // Runs on every path, including the early return after a refusal, so the form never
            // stays dimmed and blocked.
            _busy = false;
        }
    }

    /// <summary>
    /// Navigates without a full reload, like the other navigations here, so the state held in the
    /// session is kept.
    /// </summary>
    private void Continue() => Nav.NavigateTo("/tenants", forceLoad: false);

    private void Cancel()
    {
        // Backing out of a required password change ends the session, so the temporary
        // password is not left behind.
        Auth.Clear();
        Nav.NavigateTo("/", forceLoad: false);
    }

    /// <summary>
    /// Met receives the new password first and the temporary password second; Text is the label
    /// listed under the password box.
    /// </summary>
    private sealed record Rule(string Text, Func<string, string, bool> Met);
}
