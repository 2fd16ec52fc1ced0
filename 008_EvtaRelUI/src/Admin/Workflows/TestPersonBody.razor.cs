/*
 * Builds the test person card by hand with a RenderTreeBuilder, reading every value from Flow and
 * handing every edit back through Flow's setters, so the component keeps no state of its own. Step
 * 1 draws the form, and any other step draws only the outcome held in Flow.Result. Each event
 * callback is created against this component, so Blazor re-renders it after the handler runs and
 * the fields then show Flow's updated values. Which fields appear depends on Flow.NeedsClient and
 * Flow.IsAgency, both read again on each render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// The body of the make test person card. It asks for the kind, the test client when the kind needs
/// one, then the name that fits the kind, the mailbox and the mobile. Once the person is made, it shows
/// what was done and what comes next.
/// </summary>
public class TestPersonBody : ComponentBase
{
    /// <summary>
    /// Every render reads Flow without a null check, so the parent must set it before the first
    /// render.
    /// </summary>
    [Parameter, EditorRequired] public TestPersonWorkflow Flow { get; set; } = default!;

    /// <summary>
    /// The literal sequence numbers let Blazor's diff match frames between renders, so each must
    /// stay constant and rise in code order. New elements need numbers of their own, while
    /// repeating the same numbers on each loop pass is expected.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Only step 1 draws the form. The return at the end of this branch keeps the outcome view
        // from also being drawn below it.
        if (Flow.Step == 1)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wf-sc");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "role", "radiogroup");
            builder.AddAttribute(4, "aria-label", "Kind of test person");
            // Draws one radio-styled button per kind. A button counts as picked when Flow.Kind
            // equals its kind, and both data-on and aria-checked are set from that one test, so
            // the styling and screen readers agree.
            foreach (var choice in Flow.Kinds)
            {
                var picked = Flow.Kind == choice.Kind;
                builder.OpenElement(5, "button");
                builder.AddAttribute(6, "type", "button");
                builder.AddAttribute(7, "class", "wf-tog");
                builder.AddAttribute(8, "role", "radio");
                builder.AddAttribute(9, "data-on", picked ? "1" : "0");
                builder.AddAttribute(10, "aria-checked", picked ? "true" : "false");
                // choice is a new variable on each foreach pass, so every button's lambda picks
                // its own kind rather than the last one in the list.
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.Choose(choice.Kind)));
                builder.AddMarkupContent(12, "<span class=\"wf-chk\"></span>\r\n                    ");
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "wf-pn");
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "wf-ot");
                builder.AddContent(17, choice.Label);
                builder.CloseElement();
                builder.AddMarkupContent(18, "\r\n                        ");
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "wf-od");
                builder.AddContent(21, choice.Line);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The client picker appears only for kinds that need a client. The mobile field
            // further down uses the opposite test, so the two are never shown together.
            if (Flow.NeedsClient)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "wf-f");
                builder.AddMarkupContent(24, "<span>Test client <span class=\"wf-req\">Required</span></span>\r\n                ");
                builder.OpenElement(25, "select");
                builder.AddAttribute(26, "value", Flow.ClientId);
                // A null change value becomes an empty string, so SetClient always receives a
                // string.
                builder.AddAttribute(27, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Flow.SetClient(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(28, "aria-label", "Test client");
                foreach (var client in Flow.Clients)
                {
                    builder.OpenElement(29, "option");
                    builder.AddAttribute(30, "value", client.ClientId);
                    builder.AddContent(31, client.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(32, "\r\n                ");
                builder.AddMarkupContent(33, "<span class=\"wf-hint\">The test client whose main login they share.</span>");
                builder.CloseElement();
            }

            // An agency keeps its name in FirstName and has no last name field. Because both
            // branches write to FirstName, text typed there stays when the kind is switched.
            if (Flow.IsAgency)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "wf-f");
                builder.AddMarkupContent(36, "<span>Agency name <span class=\"wf-req\">Required</span></span>\r\n                ");
                builder.OpenElement(37, "input");
                builder.AddAttribute(38, "type", "text");
                builder.AddAttribute(39, "value", Flow.FirstName);
                // oninput calls SetFirst on every keystroke, not only when the field loses focus.
                builder.AddAttribute(40, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Flow.SetFirst(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(41, "aria-label", "Agency name");
                builder.CloseElement();
                builder.AddMarkupContent(42, "\r\n                ");
                builder.AddMarkupContent(43, "<span class=\"wf-hint\">The company's name, shown after [TEST]. Nobody's own name is needed: whoever signs in with its login gives theirs each time.</span>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "wf-f");
                builder.AddMarkupContent(46, "<span>First name <span class=\"wf-req\">Required</span></span>\r\n            ");
                builder.OpenElement(47, "input");
                builder.AddAttribute(48, "type", "text");
                builder.AddAttribute(49, "value", Flow.FirstName);
                builder.AddAttribute(50, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Flow.SetFirst(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(51, "aria-label", "First name");
                builder.CloseElement();
                builder.AddMarkupContent(52, "\r\n            ");
                builder.AddMarkupContent(53, "<span class=\"wf-hint\">Their record shows it after [TEST], so every list shows them for what they are.</span>");
                builder.CloseElement();

                builder.OpenElement(54, "div");
                builder.AddAttribute(55, "class", "wf-f");
                builder.AddMarkupContent(56, "<span>Last name <span class=\"wf-req\">Required</span></span>\r\n            ");
                builder.OpenElement(57, "input");
                builder.AddAttribute(58, "type", "text");
                builder.AddAttribute(59, "value", Flow.LastName);
                builder.AddAttribute(60, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Flow.SetLast(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(61, "aria-label", "Last name");
                builder.CloseElement();
                builder.CloseElement();
            }

            // A mailbox error shows only once something has been typed. For example, with Mailbox
            // "" the error is null, data-bad is "0" and the hint shows Flow.MailboxHint, while a
            // non-empty mailbox shows Flow.MailboxError whenever that is not null.
            var mailboxError = Flow.Mailbox.Length > 0 ? Flow.MailboxError : null;
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "wf-f");
            builder.AddAttribute(64, "data-bad", mailboxError != null ? "1" : "0");
            builder.AddMarkupContent(65, "<span>Mailbox to send to <span class=\"wf-req\">Required</span></span>\r\n            ");
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "type", "email");
            builder.AddAttribute(68, "value", Flow.Mailbox);
            builder.AddAttribute(69, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Flow.SetMailbox(e.Value?.ToString() ?? string.Empty)));
            builder.AddAttribute(70, "aria-label", "Mailbox to send to");
            builder.AddAttribute(71, "autocomplete", "email");
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n            ");
            builder.OpenElement(73, "span");
            builder.AddAttribute(74, "class", "wf-hint");
            // The same span shows either the error or the hint, so the error replaces the hint
            // instead of adding a second line.
            builder.AddContent(75, mailboxError ?? Flow.MailboxHint);
            builder.CloseElement();
            builder.CloseElement();

            // The mobile field is offered only when no test client is needed.
            if (!Flow.NeedsClient)
            {
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "wf-f");
                builder.AddMarkupContent(78, "<span>Mobile</span>\r\n                ");
                builder.OpenElement(79, "input");
                builder.AddAttribute(80, "type", "tel");
                builder.AddAttribute(81, "value", Flow.Mobile);
                builder.AddAttribute(82, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Flow.SetMobile(e.Value?.ToString() ?? string.Empty)));
                builder.AddAttribute(83, "aria-label", "Mobile");
                builder.AddAttribute(84, "autocomplete", "tel");
                builder.CloseElement();
                builder.AddMarkupContent(85, "\r\n                ");
                builder.AddMarkupContent(86, "<span class=\"wf-hint\">Optional. A text goes here only if you choose to send one.</span>");
                builder.CloseElement();
            }

            // This markup is fixed and is the same whatever kind is chosen.
            builder.AddMarkupContent(87, "<div class=\"wf-will\"><span class=\"wf-wt\">On make</span>\r\n            <span class=\"wf-wl\"><span>›</span><span>A test record is made, kept out of reports, claims and pay.</span></span>\r\n            <span class=\"wf-wl\"><span>›</span><span>It is logged against your name in the access history.</span></span></div>");
            builder.CloseElement();
            return;
        }

        // Past step 1, nothing is drawn until Flow.Result is set, so the body stays empty until
        // then.
        if (Flow.Result is { } result)
        {
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "wf-sc");
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "wf-warn");
            builder.AddAttribute(92, "role", "status");
            builder.AddMarkupContent(93, "<span class=\"wf-tag\">Made</span>");
            builder.OpenElement(94, "span");
            builder.AddContent(95, result.Says);
            builder.CloseElement();
            builder.CloseElement();

            var next = result.Next;
            // The Next line is left out when Next is null or empty, so a result that has only Says
            // shows the Made line alone.
            if (!string.IsNullOrEmpty(next))
            {
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "wf-will");
                builder.AddMarkupContent(98, "<span class=\"wf-wt\">Next</span>\r\n                ");
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "wf-wl");
                builder.AddMarkupContent(101, "<span>›</span>");
                builder.OpenElement(102, "span");
                builder.AddContent(103, next);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
