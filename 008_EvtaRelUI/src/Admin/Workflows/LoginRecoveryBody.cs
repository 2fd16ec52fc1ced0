/*
 * Draws a two-screen panel purely from the workflow object passed in as Flow, keeping no state of
 * its own and deciding nothing beyond which screen to draw. Flow.Step picks the screen. On the
 * first screen the two channel buttons call Flow.Choose, after which the component renders again
 * and reads Flow.Channel to mark the chosen button. The person's details and every listed line
 * come from Flow's properties, while fixed wording is written straight into the markup.
 */
using Raldalio.Application.DTOs.Auth;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// Sending the password-reset code.
///
/// The first screen is the choice, and the record is laid ahead of it: who,
/// their role and status, and the recorded email and phone side by side.
/// The consequences of sending are listed under the two channels.
///
/// The second step reports what was sent, followed by what to tell them.
/// </summary>
public class LoginRecoveryBody : ComponentBase
{
    /// <summary>
    /// The parent must supply this. Every branch of BuildRenderTree reads from it straight away, so
    /// an unset Flow fails on the first render rather than drawing an empty panel.
    /// </summary>
    [Parameter, EditorRequired] public LoginRecoveryWorkflow Flow { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are fixed per source position so Blazor's diff can match elements between
    /// renders. The first screen uses 0 to 65 and the second uses 66 to 81, so the two never
    /// collide, and the numbers inside each foreach repeat once per item, as Blazor expects for
    /// loops.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Only a Step of exactly 1 draws the choice; any other value falls through to the sent
        // screen below.
        if (Flow.Step == 1)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wf-sc");

            // Who
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "adm-who");
            __builder.OpenComponent<DsAvatar>(4);
            __builder.AddComponentParameter(5, "Name", Flow.PersonName);
            __builder.AddComponentParameter(6, "Size", 30);
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, " ");
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "tm-stack");
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "tm-v");
            // AddContent HTML-encodes the value, so names and other profile text from Flow show as
            // plain text, while AddMarkupContent is used only for fixed literals.
            __builder.AddContent(12, Flow.PersonName);
            __builder.CloseElement();
            __builder.AddMarkupContent(13, " ");
            __builder.OpenElement(14, "span");
            __builder.AddAttribute(15, "class", "tm-k");
            __builder.AddContent(16, Flow.RoleLine);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(17, " ");
            __builder.OpenComponent<DsChip>(18);
            __builder.AddComponentParameter(19, "Label", Flow.Status);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(20, " ");

            // The record
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "adm-thru");
            __builder.OpenElement(23, "span");
            __builder.AddAttribute(24, "class", "adm-thru-k");
            __builder.AddContent(25, Flow.OnRecordLabel);
            __builder.CloseElement();
            __builder.AddMarkupContent(26, " ");
            __builder.OpenElement(27, "span");
            __builder.AddAttribute(28, "class", "adm-thru-v");
            __builder.AddContent(29, Flow.RecordedEmail);
            __builder.CloseElement();
            __builder.AddMarkupContent(30, " ");
            __builder.AddMarkupContent(31, "<span class=\"tm-k\">Email</span> ");
            __builder.OpenElement(32, "span");
            __builder.AddAttribute(33, "class", "adm-thru-v");
            __builder.AddContent(34, Flow.RecordedPhone);
            __builder.CloseElement();
            __builder.AddMarkupContent(35, " ");
            __builder.AddMarkupContent(36, "<span class=\"tm-k\">Phone</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(37, " ");

            // By email
            var byEmail = Flow.Channel == PasswordResetChannel.Email;
            __builder.OpenElement(38, "button");
            __builder.AddAttribute(39, "type", "button");
            __builder.AddAttribute(40, "class", "wf-tog");
            // data-on drives the checked styling and aria-pressed reports the same state to
            // assistive technology. Both come from Flow.Channel, so if Channel is neither Email
            // nor Text, both buttons render off and unpressed.
            __builder.AddAttribute(41, "data-on", byEmail ? "1" : "0");
            __builder.AddAttribute(42, "aria-pressed", byEmail ? "true" : "false");
            // Passing this as the receiver makes the component render again once Choose returns.
            // That is how data-on and aria-pressed pick up the new channel without a
            // StateHasChanged call here.
            __builder.AddAttribute(43, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.Choose(PasswordResetChannel.Email)));
            __builder.AddMarkupContent(44, "<span class=\"wf-chk\"></span> ");
            __builder.AddMarkupContent(45, "<span class=\"wf-pn\"><span class=\"wf-ot\">By email</span> "
                + "<span class=\"wf-od\">The main way. To the email on their profile, else the one their sign-in holds.</span></span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(46, " ");

            // By text
            var bySms = Flow.Channel == PasswordResetChannel.Text;
            __builder.OpenElement(47, "button");
            __builder.AddAttribute(48, "type", "button");
            __builder.AddAttribute(49, "class", "wf-tog");
            __builder.AddAttribute(50, "data-on", bySms ? "1" : "0");
            __builder.AddAttribute(51, "aria-pressed", bySms ? "true" : "false");
            __builder.AddAttribute(52, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Flow.Choose(PasswordResetChannel.Text)));
            __builder.AddMarkupContent(53, "<span class=\"wf-chk\"></span> ");
            __builder.AddMarkupContent(54, "<span class=\"wf-pn\"><span class=\"wf-ot\">By text</span> "
                + "<span class=\"wf-od\">The backup. To the first mobile on their profile.</span></span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(55, " ");

            // On send
            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "class", "wf-will");
            __builder.AddMarkupContent(58, "<span class=\"wf-wt\">On send</span>");
            // Each line becomes its own arrow-led row, encoded through AddContent; an empty
            // sequence leaves just the On send heading.
            foreach (var line in Flow.CodeConsequences)
            {
                __builder.OpenElement(59, "span");
                __builder.AddAttribute(60, "class", "wf-wl");
                __builder.AddMarkupContent(61, "<span>›</span>");
                __builder.OpenElement(62, "span");
                __builder.AddContent(63, line);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(64, " ");

            __builder.AddMarkupContent(65, "<span class=\"wf-hint\">Wrong on the record? Fix it on their profile first.</span>");
            __builder.CloseElement();
            // Returning here keeps the second screen out of the first; the wrapper opened at
            // sequence 0 is closed on the line above.
            return;
        }

        __builder.OpenElement(66, "div");
        __builder.AddAttribute(67, "class", "wf-sc");

        __builder.OpenElement(68, "div");
        __builder.AddAttribute(69, "class", "wf-warn");
        __builder.AddMarkupContent(70, "<span class=\"wf-tag\">Sent</span>");
        __builder.OpenElement(71, "span");
        __builder.AddContent(72, Flow.SentLine);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(73, " ");

        __builder.OpenElement(74, "div");
        __builder.AddAttribute(75, "class", "wf-will");
        __builder.AddMarkupContent(76, "<span class=\"wf-wt\">Tell them</span>");
        // This uses the same row layout as the On send list, fed from CodeTellThem; with no lines,
        // only the Tell them heading shows.
        foreach (var line in Flow.CodeTellThem)
        {
            __builder.OpenElement(77, "span");
            __builder.AddAttribute(78, "class", "wf-wl");
            __builder.AddMarkupContent(79, "<span>›</span>");
            __builder.OpenElement(80, "span");
            __builder.AddContent(81, line);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // This closes the wrapper opened at sequence 66. Each OpenElement here is paired with a
        // CloseElement so the builder's tree stays balanced.
        __builder.CloseElement();
    }
}
