using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Phone;

#pragma warning disable BL0007

/// <summary>
/// The form beside the phone it would run on.
/// </summary>
public partial class PfPreview : ComponentBase
{
    /// <summary>The content drawn beside the phone.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// The form to run on the device, used when no <see cref="Invite"/> is given.
    /// </summary>
    [Parameter]
    public FormPreview? Preview { get; set; }

    /// <summary>
    /// The survey to run on the device. Takes precedence over <see cref="Preview"/>.
    /// </summary>
    [Parameter]
    public SurveyInviteDto? Invite { get; set; }

    /// <summary>
    /// A value changed by the writer, with the step it was changed on.
    /// </summary>
    [Parameter]
    public EventCallback<(string Step, FormValue Value)> Changed { get; set; }

    /// <summary>The form's name, shown on the device and read by a screen reader.</summary>
    [Parameter]
    public string Name { get; set; } = "Form";

    /// <summary>The tenant the survey runs under.</summary>
    [Parameter]
    public string Tenant { get; set; } = "us";

    /// <summary>
    /// The word the device shows for the submitting button.
    /// </summary>
    /// <returns>
    /// "Send" where there is no write step, "Acknowledge" where the step signs
    /// without approving, otherwise "Approve".
    /// </returns>
    private static string SendWord(FormPreview pv)
    {
        // A write step named but not found in the body counts as no write step, so the word falls
        // back to "Send".
        FormStepDef? submit = pv.WriteStep is { } name ? pv.Body.Step(name) : null;

        if (submit == null)
        {
            return "Send";
        }

        // Acknowledge only when the step can sign but cannot approve; a step with both, or with
        // neither, reads "Approve".
        return !submit.Decisions.Contains(FormDecision.Approve)
            && submit.Decisions.Contains(FormDecision.Sign)
                ? "Acknowledge"
                : "Approve";
    }

    /// <summary>
    /// The key of the survey run under way; closing the run raises it so the
    /// survey starts afresh.
    /// </summary>
    private int _run;

    /// <summary>
    /// An identifier linking the device legend to the device it labels.
    /// </summary>
    private readonly string _capId = "pf-dev-" + Guid.NewGuid().ToString("N");

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PfScope>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(2, "div");
            __builder2.AddAttribute(3, "class", "pf-beside");
            __builder2.OpenElement(4, "div");
            __builder2.AddAttribute(5, "class", "pf-beside-card");
            __builder2.AddContent(6, ChildContent);
            __builder2.CloseElement();
            // Whitespace between elements is kept as markup so spacing matches the markup-written
            // layout.
            __builder2.AddMarkupContent(7, "\r\n        ");
            __builder2.OpenElement(8, "aside");
            __builder2.AddAttribute(9, "class", "pf-device");
            __builder2.AddAttribute(10, "aria-labelledby", _capId);
            __builder2.OpenElement(11, "span");
            __builder2.AddAttribute(12, "class", "pf-device-cap");
            __builder2.AddAttribute(13, "id", _capId);
            __builder2.AddContent(14, "On the phone");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(15, "\r\n            ");
            __builder2.OpenElement(16, "div");
            __builder2.AddAttribute(17, "class", "pf-device-screen");
            __builder2.AddAttribute(18, "role", "region");
            __builder2.AddAttribute(19, "aria-label", Name + " as the phone app shows it");
            __builder2.OpenElement(20, "div");
            __builder2.AddAttribute(21, "class", "pf-device-top");
            __builder2.OpenElement(22, "span");
            __builder2.AddAttribute(23, "class", "pf-device-title");
            __builder2.AddContent(24, Name);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(25, "\r\n                ");
            __builder2.OpenElement(26, "div");
            __builder2.AddAttribute(27, "class", "pf-device-body");
            // A survey invite wins over a form preview; with neither, the device body stays empty.
            SurveyInviteDto? invite = Invite;
            if (invite != null)
            {
                __builder2.OpenComponent<PfSurveyRun>(28);
                __builder2.AddComponentParameter(29, "Invite", invite);
                __builder2.AddComponentParameter(30, "Tenant", Tenant);
                __builder2.AddComponentParameter(31, "Frame", true);
                __builder2.AddComponentParameter(32, "CloseLabel", "Start again");
                __builder2.AddComponentParameter(33, "OnClose", EventCallback.Factory.Create(this,
                    () => _run++));
                // A new key makes Blazor discard the survey run and build a fresh one, so raising
                // _run on close restarts the survey with no answers kept.
                __builder2.SetKey(_run);
                __builder2.CloseComponent();
            }
            else
            {
                FormPreview? pv = Preview;
                if (pv != null)
                {
                    __builder2.OpenComponent<PfForm>(34);
                    __builder2.AddComponentParameter(35, "Body", pv.Body);
                    __builder2.AddComponentParameter(36, "Answers", pv.Answers);
                    __builder2.AddComponentParameter(37, "Writing", true);
                    __builder2.AddComponentParameter(38, "WriteStep", pv.WriteStep);
                    __builder2.AddComponentParameter(39, "Quiz", pv.Quiz);
                    __builder2.AddComponentParameter(40, "Preview", pv);
                    __builder2.AddComponentParameter(41, "Frame", true);
                    // Changes from the previewed form are passed straight to this component's own
                    // Changed callback.
                    __builder2.AddComponentParameter(42, "Changed", EventCallback.Factory
                        .Create<(string Step, FormValue Value)>(this, Changed));
                    __builder2.AddAttribute(43, "Finish", (RenderFragment)(__builder3 =>
                    {
                        __builder3.OpenElement(44, "p");
                        __builder3.AddAttribute(45, "class", "pf-note");
                        // The button word is worked out on each render, so it follows changes to
                        // the write step.
                        __builder3.AddContent(46, "On the phone, " + SendWord(pv)
                            + " is here. A preview sends nothing.");
                        __builder3.CloseElement();
                    }));
                    __builder2.CloseComponent();
                }
            }
            // These two closes end the device body and the device screen; the next two end the
            // aside and the outer row.
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(47, "\r\n            ");
            __builder2.AddMarkupContent(48,
                "<span class=\"pf-meta\">Drawn as the phone app draws it. Nothing entered here is saved or filed.</span>");
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        b.CloseComponent();
    }
}
