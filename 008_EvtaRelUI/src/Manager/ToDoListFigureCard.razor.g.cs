#pragma warning disable 1591

namespace EvtaRel.UI.Manager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.AspNetCore.Components;
    using Raldalio.Core.Time;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.JSInterop;

    public class ToDoListFigureCard : ComponentBase, IDisposable
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (Quiet)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "dsb-fig");
                __builder.AddContent(2, Body);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(3, "button");
                __builder.AddAttribute(4, "type", "button");
                __builder.AddAttribute(5, "class", "dsb-fig");
                __builder.AddAttribute(6, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Nav.NavigateTo("/to-do-list")));
                __builder.AddAttribute(7, "title", "Open your To do list");
                __builder.AddContent(8, Body);
                __builder.CloseElement();
            }
        }
        #pragma warning restore 1998

    [Parameter] public bool Wide { get; set; }

    [Parameter] public bool Quiet { get; set; }

    // When the cards share a page, each says which routines it holds. An
    // empty list is the To do list itself, which holds everything. This
    // narrows the figure, never the route.
    [Parameter] public IReadOnlyList<string>? Kinds { get; set; }

    private bool Narrowed => Kinds is { Count: > 0 };

    // Narrowed, the figure counts only the routines this picks, computed from
    // the latest read so it never asks the server again.
    private int? Number => Narrowed
        ? (Count.Latest is null ? null : ToDoListCardKinds.Work(Count.Latest, Kinds!).Count)
        : Count.Count;

    private RenderFragment Body => __builder =>
    {
        __builder.OpenElement(9, "span");
        __builder.AddAttribute(10, "class", "dsb-fig-l");
        __builder.AddContent(11, ToDoListCardKinds.Title(Kinds));
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\r\n        ");
        __builder.OpenElement(13, "span");
        __builder.AddAttribute(14, "class", "dsb-fig-n");
        __builder.AddContent(15, Number?.ToString("N0") ?? "–");
        __builder.CloseElement();
        if (Wide)
        {
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "class", "dsb-fig-s");
            __builder.AddAttribute(18, "data-drop", "1");
            __builder.AddContent(19, ToDoListCardKinds.Line(Number, Kinds));
            __builder.CloseElement();
        }
    };
    protected override void OnInitialized()
    {
        Count.Changed += Changed;
        Count.Read += Changed;
    }

    private void Changed() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        Count.Changed -= Changed;
        Count.Read -= Changed;
    }

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager Nav { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ToDoListCount Count { get; set; } = default!;
    }
}
#pragma warning restore 1591
