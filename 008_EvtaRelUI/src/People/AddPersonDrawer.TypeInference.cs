/*
 * Helpers that each open one DsDateField, generic in TValue so its type follows from the value
 * argument, and set its parameters under sequence numbers the caller supplies. CreateDsDateField_0
 * sets Required, Birth, Value and the three callbacks directly. CreateDsDateField_1 and
 * CreateDsDateField_2 take the same arguments without Birth and both forward to Required, which
 * sets the same parameters minus Birth. Each value goes in as given, so the Required flag is
 * whatever the caller passes and is not forced on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace __Blazor.EvtaRel.UI.People.AddPersonDrawer;

/// <summary>
/// The date fields of the drawer's written-out render (AddPersonDrawer.razor.cs): each opens a
/// <see cref="global::EvtaRel.UI.Components.DsDateField{TValue}"/> with its flags, Value, OnChange,
/// OnBlur and OnValidityChanged.
/// </summary>
internal static class TypeInference
{
    /// <summary>Date of birth: required for a client, and a birth date.</summary>
    public static void CreateDsDateField_0<TValue>(RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, bool __arg1, int __seq2, TValue __arg2, int __seq3, EventCallback<ChangeEventArgs> __arg3, int __seq4, EventCallback __arg4, int __seq5, EventCallback<bool> __arg5)
    {
        // The parameters are added between OpenComponent and CloseComponent so they belong to this
        // field. Each uses the sequence number paired with it in the argument list, so a caller
        // must keep each number matched with its value.
        __builder.OpenComponent<global::EvtaRel.UI.Components.DsDateField<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Required", __arg0);
        __builder.AddComponentParameter(__seq1, "Birth", __arg1);
        __builder.AddComponentParameter(__seq2, "Value", __arg2);
        __builder.AddComponentParameter(__seq3, "OnChange", __arg3);
        __builder.AddComponentParameter(__seq4, "OnBlur", __arg4);
        __builder.AddComponentParameter(__seq5, "OnValidityChanged", __arg5);
        __builder.CloseComponent();
    }

    /// <summary>Start date (staff): required.</summary>
    public static void CreateDsDateField_1<TValue>(RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, TValue __arg1, int __seq2, EventCallback<ChangeEventArgs> __arg2, int __seq3, EventCallback __arg3, int __seq4, EventCallback<bool> __arg4)
        => Required(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4);

    /// <summary>Referral date (client): required.</summary>
    public static void CreateDsDateField_2<TValue>(RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, TValue __arg1, int __seq2, EventCallback<ChangeEventArgs> __arg2, int __seq3, EventCallback __arg3, int __seq4, EventCallback<bool> __arg4)
        => Required(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4);

    /// <summary>
    /// Required never sets Birth, so fields drawn through it take DsDateField's own value for that
    /// parameter.
    /// </summary>
    private static void Required<TValue>(RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, TValue __arg1, int __seq2, EventCallback<ChangeEventArgs> __arg2, int __seq3, EventCallback __arg3, int __seq4, EventCallback<bool> __arg4)
    {
        __builder.OpenComponent<global::EvtaRel.UI.Components.DsDateField<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Required", __arg0);
        __builder.AddComponentParameter(__seq1, "Value", __arg1);
        __builder.AddComponentParameter(__seq2, "OnChange", __arg2);
        __builder.AddComponentParameter(__seq3, "OnBlur", __arg3);
        __builder.AddComponentParameter(__seq4, "OnValidityChanged", __arg4);
        __builder.CloseComponent();
    }
}
