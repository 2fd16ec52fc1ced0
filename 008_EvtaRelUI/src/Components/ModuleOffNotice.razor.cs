/*
 * Shows one fixed message saying that this part of the product is not switched on for the
 * organisation, in one of three forms chosen by two flags. Band takes precedence over InRecord.
 * Band draws an info status band, InRecord alone draws a DsStateEmpty with the message, and with
 * neither flag set the same DsStateEmpty is centred inside two wrapper divs.
 */
namespace EvtaRel.UI.Components;

public class ModuleOffNotice : global::Microsoft.AspNetCore.Components.ComponentBase
{
    public ModuleOffNotice()
    {
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        if (Band)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mx-band");
            builder.AddAttribute(2, "data-tone", "info");
            // The status role lets screen readers announce the band when it appears.
            builder.AddAttribute(3, "role", "status");
            // The bar is only decoration, so it is hidden from assistive technology.
            builder.AddMarkupContent(4, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>\r\n        ");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "mx-band-verb");
            builder.AddAttribute(7, "title", "This part of Raldalio is not switched on for your organisation.");
            builder.AddContent(8, "This part of Raldalio is not switched on for your organisation.");
            builder.CloseElement();
            builder.CloseElement();
            // Returning here keeps the other two forms from being drawn as well.
            return;
        }

        if (InRecord)
        {
            builder.OpenComponent<global::EvtaRel.UI.Components.DsStateEmpty>(9);
            builder.AddComponentParameter(10, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("This part of Raldalio is not switched on for your organisation."));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "centre dhost");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "centre-body");
        builder.OpenComponent<global::EvtaRel.UI.Components.DsStateEmpty>(15);
        builder.AddComponentParameter(16, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("This part of Raldalio is not switched on for your organisation."));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    [global::Microsoft.AspNetCore.Components.ParameterAttribute]
    public bool Band { get; set; }

    [global::Microsoft.AspNetCore.Components.ParameterAttribute]
    public bool InRecord { get; set; }
}
