#pragma warning disable 1591

namespace EvtaRel.UI.Manager
{
    using System;
    using Microsoft.AspNetCore.Components;
    using Raldalio.Core.Time;

    public class UrgentPopup : ComponentBase, IDisposable
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            if (!Held)
            {
                if (_turns.Current(ToDoList.Urgent, NzClock.Now) is { } row)
                {
                    __builder.OpenComponent<UrgentFollowUpSheet>(0);
                    __builder.AddComponentParameter(1, "Row", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Manager.ToDoListRow>(row));
                    __builder.AddComponentParameter(2, "Opens", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder.AddComponentParameter(3, "Floats", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
                    __builder.AddComponentParameter(4, "CancelLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>("Not now"));
                    __builder.AddComponentParameter(5, "OnFollowedUp", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<EvtaRel.UI.Manager.ToDoListRow>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<EvtaRel.UI.Manager.ToDoListRow>(this, _ => StateHasChanged())));
                    __builder.AddComponentParameter(6, "OnClose", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<EvtaRel.UI.Manager.ToDoListRow>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<EvtaRel.UI.Manager.ToDoListRow>(this, r => _turns.PutOff(r, NzClock.Now))));
                    __builder.AddComponentParameter(7, "OnOpen", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<EvtaRel.UI.Manager.ToDoListRow>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<EvtaRel.UI.Manager.ToDoListRow>(this, Open)));
                    __builder.SetKey(row.Key);
                    __builder.CloseComponent();
                }
            }
        }
        #pragma warning restore 1998

    [Inject] private ToDoListCount ToDoList { get; set; } = default!;

    // Decides which urgent row is on show now and keeps track of the rows
    // that were put off.
    private readonly UrgentTurns _turns = new();

    // A page that lists the same routines beside the popup holds it back, so
    // the two never show the same row twice.
    [Parameter] public bool Held { get; set; }

    protected override void OnInitialized() => ToDoList.Changed += OnChanged;

    public void Dispose() => ToDoList.Changed -= OnChanged;

    private void Open(ToDoListRow row)
    {
        _turns.PutOff(row, NzClock.Now);
        Nav.NavigateTo(row.Route);
    }

    private void OnChanged() => InvokeAsync(StateHasChanged);

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager Nav { get; set; } = default!;
    }
}
#pragma warning restore 1591
