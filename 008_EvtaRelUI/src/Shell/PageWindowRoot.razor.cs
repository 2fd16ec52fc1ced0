/*
 * Sets up the content of a popped-out window: it cascades a window context and a lifetime value to
 * everything beneath it, then renders the router type it is given. The context is built once in
 * OnInitialized from the Title, Window, Dock and Grid parameters. Both cascades are fixed, so
 * descendants see those values as they were at initialisation.
 */
using System;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace EvtaRel.UI.Shell
{
    public class PageWindowRoot : ComponentBase
    {
        private PopoutWindowContext? _context;

        protected override void OnInitialized()
        {
            // The dock delegate reads Dock when it is called, so a later Dock value is used and a
            // null one makes docking do nothing.
            _context = new PopoutWindowContext(
                Title, Window, () => Dock?.Invoke(), Grid, GridOrdinal, GridTab);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CascadingValue<PopoutWindowContext>>(0);
            builder.AddComponentParameter(1, "Value", _context);
            // A fixed cascade is not tracked for change, so descendants are not re-rendered when
            // this component re-renders, and the context built once stays the one they hold.
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(context =>
            {
                context.OpenComponent<CascadingValue<WindowLifetime>>(4);
                context.AddComponentParameter(5, "Value", Lifetime);
                context.AddComponentParameter(6, "IsFixed", true);
                context.AddComponentParameter(7, "ChildContent", (RenderFragment)(lifetime =>
                {
                    // DynamicComponent creates the component from the Router type at render time,
                    // so the shell chooses which router a window uses.
                    lifetime.OpenComponent<DynamicComponent>(8);
                    lifetime.AddComponentParameter(9, "Type", Router);
                    lifetime.CloseComponent();
                }));
                context.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>Window given to the page.</summary>
        [Parameter] [EditorRequired] public IWindowHost? Window { get; set; }

        /// <summary>Dock handler that the shell registers when opening the window.</summary>
        [Parameter] public Action? Dock { get; set; }

        [Parameter] [EditorRequired] public string Route { get; set; } = string.Empty;

        [Parameter] [EditorRequired] public string Title { get; set; } = string.Empty;

        [Parameter] public string? Grid { get; set; }

        [Parameter] public int GridOrdinal { get; set; }

        [Parameter] public string? GridTab { get; set; }

        /// <summary>Router component, rendered as the window's content.</summary>
        [Parameter] [EditorRequired] public Type Router { get; set; } = default!;

        /// <summary>Cascaded to the pages under this window.</summary>
        [Parameter] public WindowLifetime Lifetime { get; set; }
    }
}
