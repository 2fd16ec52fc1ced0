/*
 * Renders the page for resetting a forgotten password, driven by one ResetPasswordFlow object that
 * holds the step, the typed values, the busy flag and the messages. OnInitialized builds that flow
 * over the injected API client and starts it with the name taken from the shared AuthFlow service.
 * BuildRenderTree reads the flow on every render and picks one of three views: the confirmation,
 * the request form, or the code-and-password form. Inputs and buttons either set flow properties
 * or call its methods, such as AskAsync, HaveCode, TypeCode and FinishAsync. Callbacks are created
 * with this component as receiver, so the component re-renders after each handler, and after an
 * async handler's task completes.
 */
using System;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Auth
{
    [Route("/reset-password")]
    public class ResetPassword : ComponentBase
    {
        /// <summary>
        /// _flow is assigned in OnInitialized, which runs before the first BuildRenderTree, so the
        /// render code never reads it while it is still null.
        /// </summary>
        private ResetPasswordFlow _flow = null!;

        /// <summary>
        /// The three injected properties are set by the framework before OnInitialized, so `null!`
        /// only silences the nullable warning.
        /// </summary>
        [Inject]
        private NavigationManager Nav { get; set; } = null!;

        [Inject]
        private AuthFlow Auth { get; set; } = null!;

        [Inject]
        private IRaldalioApiClient Api { get; set; } = null!;

        protected override void OnInitialized()
        {
            // A new flow is made per component instance, so every visit to the page starts from
            // fresh flow state.
            _flow = new ResetPasswordFlow(Api);

            // Whatever the shared AuthFlow returns here is handed unchanged to Begin, which
            // decides the starting step and name.
            var forgot = Auth.TakeForgotName();
            _flow.Begin(forgot);
        }

        void BackToSignIn()
        {
            // With forceLoad false the navigation stays inside the running app and scoped services
            // such as AuthFlow live on, so it is cleared first to keep reset state out of the
            // sign-in page.
            Auth.Clear();
            Nav.NavigateTo("/", forceLoad: false);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Three nested wrappers (auth-root, auth-body, auth-col) that stay open for the whole
            // card and are closed by the last three CloseElement calls.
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
            // The caption comes from the flow, so the brand header changes along with the step.
            builder.AddComponentParameter(10, "Caption", _flow.Caption);
            builder.CloseComponent();
            builder.CloseElement();
            // The single-space markup copies the whitespace Razor would leave between sibling
            // elements.
            builder.AddMarkupContent(11, " ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "auth-card");
            // Only one branch is emitted per render, chosen by _flow.Now. Done shows only the
            // confirmation. Ask shows the status line and the request form. Any other step shows
            // the status line and the code-and-password form.
            if (_flow.Now == ResetPasswordFlow.Step.Done)
            {
                RenderDone(builder);
            }
            else
            {
                RenderWhy(builder);

                if (_flow.Now == ResetPasswordFlow.Step.Ask)
                {
                    RenderAsk(builder);
                }
                else
                {
                    RenderFinish(builder);
                }
            }
            builder.CloseElement();
            // Sequence jumps to 153 because numbers 14-152 belong to the branch methods called
            // above.
            builder.AddMarkupContent(153, " ");

            // The footer hint is shown on every step, including Done.
            builder.OpenElement(154, "div");
            builder.AddAttribute(155, "class", "auth-foot");
            builder.OpenElement(156, "span");
            builder.AddAttribute(157, "class", "sp-foot");
            builder.AddContent(158, "No code? Your coordinator can also reset your password for you.");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Confirmation view, shown only at Step.Done; it replaces the status line and both forms.
        /// </summary>
        private void RenderDone(RenderTreeBuilder builder)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "sp-done");
            // role="status" lets assistive technology announce the confirmation when it appears.
            builder.AddAttribute(16, "role", "status");
            // AddMarkupContent inserts its string as raw HTML, so only fixed text is passed this
            // way; user values go through AddContent.
            builder.AddMarkupContent(17, "<p class=\"sp-done-lede\">Your password is changed. Sign in with it now.</p>");
            // The property pattern skips both null and an empty string, so the name line appears
            // only when there is a name to show.
            if (_flow.DoneName is { Length: > 0 } doneName)
            {
                builder.OpenElement(18, "p");
                builder.AddAttribute(19, "class", "sp-done-name");
                // Curly quotes wrap the name; DoneName "sam01" renders as: You sign in as “sam01”.
                builder.AddContent(20, "You sign in as \u201C");
                builder.AddContent(21, doneName);
                builder.AddContent(22, "\u201D.");
                builder.CloseElement();
            }
            builder.AddMarkupContent(23, "<p class=\"sp-done-name\">You have been signed out everywhere else, your PIN and other quicker sign-ins were turned off, and an email says your password changed.</p>");
            builder.CloseElement();
            builder.AddMarkupContent(24, " ");

            builder.OpenComponent<DsButtonPrimary>(25);
            builder.AddComponentParameter(26, "Label", "Back to sign in");
            builder.AddComponentParameter(27, "Size", "form");
            builder.AddComponentParameter(28, "FullWidth", true);
            // Same handler as the other Back buttons, so leaving from the confirmation also clears
            // AuthFlow.
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create(this, new Action(BackToSignIn)));
            builder.CloseComponent();
        }

        private void RenderWhy(RenderTreeBuilder builder)
        {
            // WhyIsBad picks an error box over a plain status line. Both show _flow.Why, and only the
            // error box also shows WhyTitle.
            if (_flow.WhyIsBad)
            {
                builder.OpenComponent<DsStateInlineError>(30);
                builder.AddComponentParameter(31, "Title", _flow.WhyTitle);
                builder.AddComponentParameter(32, "Message", _flow.Why);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(33, "p");
                builder.AddAttribute(34, "class", "sp-why");
                builder.AddAttribute(35, "role", "status");
                // AddContent writes Why as text, not HTML.
                builder.AddContent(36, _flow.Why);
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Request form: a name field plus three ways forward (email a code, text a code, or go
        /// straight to entering a code).
        /// </summary>
        private void RenderAsk(RenderTreeBuilder builder)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "auth-fields");
            // While Busy the fields are dimmed to opacity 0.55; this is only styling and does not
            // disable the input.
            builder.AddAttribute(39, "style", "opacity:" + (_flow.Busy ? "0.55" : "1"));
            builder.OpenComponent<DsFormField>(40);
            builder.AddComponentParameter(41, "Label", "Sign-in name or email");
            builder.AddComponentParameter(42, "For", "rp-name");
            // The field's inner input is passed as a RenderFragment method group; DsFormField
            // renders it, and its sequence numbers 44-48 sit in the gap before 49.
            builder.AddAttribute(43, "ChildContent", (RenderFragment)RenderNameInput);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenComponent<DsButtonPrimary>(49);
            builder.AddComponentParameter(50, "Label", "Email me a code");
            builder.AddComponentParameter(51, "Size", "form");
            builder.AddComponentParameter(52, "FullWidth", true);
            builder.AddComponentParameter(53, "Busy", _flow.Busy);
            // All three request actions are blocked by !_flow.CanAsk, so none of them can start while
            // the name field does not allow a request.
            builder.AddComponentParameter(54, "Disabled", !_flow.CanAsk);
            // Requests a code by email; the lambda binds the channel, and the returned task lets
            // the component re-render when the request finishes.
            builder.AddComponentParameter(55, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(() => _flow.AskAsync(PasswordResetChannel.Email))));
            builder.CloseComponent();
            builder.AddMarkupContent(56, " ");

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "auth-row sp-cancel");
            builder.OpenComponent<DsButtonTextPrimary>(59);
            builder.AddComponentParameter(60, "Label", "Text me a code instead");
            builder.AddComponentParameter(61, "Disabled", !_flow.CanAsk);
            // Same request as the email button but with the Text channel.
            builder.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(() => _flow.AskAsync(PasswordResetChannel.Text))));
            builder.CloseComponent();
            builder.AddMarkupContent(63, " ");
            builder.OpenComponent<DsButtonTextPrimary>(64);
            builder.AddComponentParameter(65, "Label", "I already have a code");
            builder.AddComponentParameter(66, "Disabled", !_flow.CanAsk);
            // HaveCode is synchronous, so the re-render that may show the finish form follows at
            // once, with no request sent from this component.
            builder.AddComponentParameter(67, "OnClick", EventCallback.Factory.Create(this, new Action(_flow.HaveCode)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(68, " ");

            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "auth-row sp-cancel");
            builder.OpenComponent<DsButtonTextPrimary>(71);
            builder.AddComponentParameter(72, "Label", "Back to sign in");
            // This Back button has no Disabled parameter, so it works even while a request is in
            // progress.
            builder.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create(this, new Action(BackToSignIn)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderNameInput(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DsInputText>(44);
            builder.AddComponentParameter(45, "Id", "rp-name");
            builder.AddComponentParameter(46, "Value", _flow.Name);
            // Each change writes straight to Name; the next render re-reads CanAsk, which enables
            // or disables the three request buttons.
            builder.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(v => _flow.Name = v)));
            // Enter in the name field calls AskAsync with Email directly, the same call as the
            // Email me a code button, without the Disabled gate that button carries.
            builder.AddComponentParameter(48, "OnEnter", EventCallback.Factory.Create(this, new Func<Task>(() => _flow.AskAsync(PasswordResetChannel.Email))));
            builder.CloseComponent();
        }

        private void RenderFinish(RenderTreeBuilder builder)
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "auth-fields");
            // Same Busy dimming as the request form, covering the code and both password fields.
            builder.AddAttribute(76, "style", "opacity:" + (_flow.Busy ? "0.55" : "1"));

            builder.OpenComponent<DsFormField>(77);
            builder.AddComponentParameter(78, "Label", "Code");
            builder.AddComponentParameter(79, "For", "rp-code");
            // A null CodeError shows no error under the field; the input's State below uses the
            // same null check.
            builder.AddComponentParameter(80, "Error", _flow.CodeError);
            builder.AddAttribute(81, "ChildContent", (RenderFragment)RenderCodeInput);
            builder.CloseComponent();
            builder.AddMarkupContent(88, " ");

            builder.OpenComponent<DsFormField>(89);
            builder.AddComponentParameter(90, "Label", "New password");
            builder.AddComponentParameter(91, "For", "rp-new");
            builder.AddAttribute(92, "ChildContent", (RenderFragment)RenderNewPasswordInput);
            builder.CloseComponent();
            builder.AddMarkupContent(101, " ");

            builder.OpenElement(102, "ul");
            builder.AddAttribute(103, "class", "sp-rules");
            // Sequence numbers 104-117 are reused on each pass, the usual pattern for a loop in a
            // render tree. Every rule is checked again against the current NewPassword on every
            // render.
            foreach (var rule in ResetPasswordFlow.Rules)
            {
                var met = rule.Met(_flow.NewPassword);
                builder.OpenElement(104, "li");
                builder.AddAttribute(105, "class", "sp-rule");
                // data-met carries the result for styling; a met rule renders data-met "1", mark
                // "✓" and hidden text " — done", an unmet one "0", "·" and " — not yet".
                builder.AddAttribute(106, "data-met", met ? "1" : "0");
                builder.OpenElement(107, "span");
                builder.AddAttribute(108, "class", "sp-rule-mark");
                // The mark is hidden from screen readers, which get the ds-sr text instead.
                builder.AddAttribute(109, "aria-hidden", "true");
                builder.AddContent(110, met ? "✓" : "·");
                builder.CloseElement();
                builder.AddMarkupContent(111, " ");
                builder.OpenElement(112, "span");
                builder.AddContent(113, rule.Text);
                builder.CloseElement();
                builder.AddMarkupContent(114, " ");
                builder.OpenElement(115, "span");
                builder.AddAttribute(116, "class", "ds-sr");
                builder.AddContent(117, met ? " — done" : " — not yet");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(118, " ");

            builder.OpenComponent<DsFormField>(119);
            builder.AddComponentParameter(120, "Label", "Confirm new password");
            builder.AddComponentParameter(121, "For", "rp-confirm");
            // The mismatch message shows only when ConfirmIsBad; null removes the error.
            builder.AddComponentParameter(122, "Error", _flow.ConfirmIsBad ? "The two passwords do not match." : null);
            builder.AddAttribute(123, "ChildContent", (RenderFragment)RenderConfirmInput);
            builder.CloseComponent();
            // Closes the dimmed auth-fields div, so the buttons after it are not dimmed while
            // Busy.
            builder.CloseElement();

            builder.OpenComponent<DsButtonPrimary>(132);
            builder.AddComponentParameter(133, "Label", "Set password");
            builder.AddComponentParameter(134, "Size", "form");
            builder.AddComponentParameter(135, "FullWidth", true);
            builder.AddComponentParameter(136, "Busy", _flow.Busy);
            builder.AddComponentParameter(137, "Disabled", !_flow.CanFinish);
            // FinishAsync is passed as a method group, so its task is awaited by the callback
            // before the re-render.
            builder.AddComponentParameter(138, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(_flow.FinishAsync)));
            builder.CloseComponent();
            builder.AddMarkupContent(139, " ");

            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "auth-row sp-cancel");
            // Offers a request on the channel named by OtherChannel: Text gives the text option,
            // and any other value gives the email option.
            if (_flow.OtherChannel == PasswordResetChannel.Text)
            {
                builder.OpenComponent<DsButtonTextPrimary>(142);
                builder.AddComponentParameter(143, "Label", "Text me a code instead");
                // These resend buttons are disabled only while Busy and are not gated by CanAsk.
                builder.AddComponentParameter(144, "Disabled", _flow.Busy);
                builder.AddComponentParameter(145, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(() => _flow.AskAsync(PasswordResetChannel.Text))));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<DsButtonTextPrimary>(146);
                builder.AddComponentParameter(147, "Label", "Email me a code instead");
                builder.AddComponentParameter(148, "Disabled", _flow.Busy);
                builder.AddComponentParameter(149, "OnClick", EventCallback.Factory.Create(this, new Func<Task>(() => _flow.AskAsync(PasswordResetChannel.Email))));
                builder.CloseComponent();
            }
            builder.OpenComponent<DsButtonTextPrimary>(150);
            builder.AddComponentParameter(151, "Label", "Back to sign in");
            builder.AddComponentParameter(152, "OnClick", EventCallback.Factory.Create(this, new Action(BackToSignIn)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderCodeInput(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DsInputText>(82);
            builder.AddComponentParameter(83, "Id", "rp-code");
            builder.AddComponentParameter(84, "Value", _flow.Code);
            // Code edits go through _flow.TypeCode, not a plain setter. Other inputs assign their
            // property directly.
            builder.AddComponentParameter(85, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(_flow.TypeCode)));
            // "error" whenever CodeError is set, otherwise "rest".
            builder.AddComponentParameter(86, "State", _flow.CodeError == null ? "rest" : "error");
            builder.AddComponentParameter(87, "OnEnter", EventCallback.Factory.Create(this, new Func<Task>(_flow.FinishAsync)));
            builder.CloseComponent();
        }

        private void RenderNewPasswordInput(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DsInputText>(93);
            builder.AddComponentParameter(94, "Id", "rp-new");
            builder.AddComponentParameter(95, "Type", "password");
            builder.AddComponentParameter(96, "Reveal", true);
            builder.AddComponentParameter(97, "Value", _flow.NewPassword);
            builder.AddComponentParameter(98, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(v => _flow.NewPassword = v)));
            // The field turns red from PasswordIsBad, a separate flag from the rule checklist.
            builder.AddComponentParameter(99, "State", _flow.PasswordIsBad ? "error" : "rest");
            // Enter in any of the three finish fields calls FinishAsync directly. Only the Set
            // password button is blocked by !_flow.CanFinish.
            builder.AddComponentParameter(100, "OnEnter", EventCallback.Factory.Create(this, new Func<Task>(_flow.FinishAsync)));
            builder.CloseComponent();
        }

        private void RenderConfirmInput(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DsInputText>(124);
            builder.AddComponentParameter(125, "Id", "rp-confirm");
            builder.AddComponentParameter(126, "Type", "password");
            builder.AddComponentParameter(127, "Reveal", true);
            builder.AddComponentParameter(128, "Value", _flow.Confirm);
            builder.AddComponentParameter(129, "ValueChanged", EventCallback.Factory.Create<string>(this, new Action<string>(v => _flow.Confirm = v)));
            // Uses the same ConfirmIsBad flag as the field's error text, so the red state and the
            // mismatch message appear together.
            builder.AddComponentParameter(130, "State", _flow.ConfirmIsBad ? "error" : "rest");
            builder.AddComponentParameter(131, "OnEnter", EventCallback.Factory.Create(this, new Func<Task>(_flow.FinishAsync)));
            builder.CloseComponent();
        }
    }
}
