/*
 * Draws a FileViewHost for the given record, passing the record's Request in as Windowed and
 * handing OnShowing through unchanged.
 */
namespace EvtaRel.UI.Components;

public class FileWindowView : global::Microsoft.AspNetCore.Components.ComponentBase
{
    public FileWindowView()
    {
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<global::EvtaRel.UI.Components.FileViewHost>(0);
        // Record.Request is read on every render, so Record has to be set before the first one.
        builder.AddComponentParameter(1, "Windowed", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::EvtaRel.UI.Services.FileViewer.Request>(Record.Request));
        builder.AddComponentParameter(2, "OnShowing", OnShowing);
        builder.CloseComponent();
    }

    [global::Microsoft.AspNetCore.Components.ParameterAttribute]
    [global::Microsoft.AspNetCore.Components.EditorRequiredAttribute]
    public EvtaRel.UI.Components.FileWindowRecord Record { get; set; }

    [global::Microsoft.AspNetCore.Components.ParameterAttribute]
    public System.Action<System.String> OnShowing { get; set; }
}
