/*
 * Renders one DsDateField with its Value, Max and OnChange, taking TValue from the type of the
 * value passed in so the caller never names it. The three public entry points are identical and
 * all forward to the one private body, one for each call site.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace __Blazor.EvtaRel.UI.Training.TrainingDrawer;

/// <summary>
/// The date fields of the drawer's written-out render (TrainingDrawer.StepsView.cs): each opens a
/// <see cref="global::EvtaRel.UI.Components.DsDateField{TValue}"/> with its Value, Max and OnChange.
/// </summary>
internal static class TypeInference
{
    public static void CreateDsDateField_0<TValue>(RenderTreeBuilder __builder, int seq, int __seq0, TValue __arg0, int __seq1, string __arg1, int __seq2, EventCallback<ChangeEventArgs> __arg2)
        => DateField(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2);

    public static void CreateDsDateField_1<TValue>(RenderTreeBuilder __builder, int seq, int __seq0, TValue __arg0, int __seq1, string __arg1, int __seq2, EventCallback<ChangeEventArgs> __arg2)
        => DateField(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2);

    public static void CreateDsDateField_2<TValue>(RenderTreeBuilder __builder, int seq, int __seq0, TValue __arg0, int __seq1, string __arg1, int __seq2, EventCallback<ChangeEventArgs> __arg2)
        => DateField(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2);

    /// <summary>
    /// The caller supplies all four sequence numbers, and each call site must pass the same ones on
    /// every render so the renderer can match old and new frames. Max is always a string, whatever
    /// TValue is.
    /// </summary>
    private static void DateField<TValue>(RenderTreeBuilder __builder, int seq, int __seq0, TValue __arg0, int __seq1, string __arg1, int __seq2, EventCallback<ChangeEventArgs> __arg2)
    {
        __builder.OpenComponent<global::EvtaRel.UI.Components.DsDateField<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Value", __arg0);
        __builder.AddComponentParameter(__seq1, "Max", __arg1);
        __builder.AddComponentParameter(__seq2, "OnChange", __arg2);
        __builder.CloseComponent();
    }
}
