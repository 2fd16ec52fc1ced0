/*
 * Renders a button and, while open, a dialog with a checkbox for each pool car. The parent owns
 * both the open state and the set of picked car ids: the component reads Open and Picked and
 * changes them only by raising OpenChanged and PickedChanged with new values. Every tick or
 * All/None click builds a fresh set and hands it up rather than altering Picked in place. After
 * each render a ShellPopover is synced with Open and the two captured elements so that a click
 * outside can close the panel. The popover is made once and disposed with the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments
{
    /// <summary>
    /// A menu of the office's pool cars, one tick for each, to show where the picked cars are
    /// booked. The button counts the cars picked.
    /// </summary>
    public class PoolCarsMenu : ComponentBase, IAsyncDisposable
    {
        /// <summary>Whether the panel is showing.</summary>
        [Parameter]
        public bool Open { get; set; }

        /// <inheritdoc cref="Open" />
        [Parameter]
        public EventCallback<bool> OpenChanged { get; set; }

        /// <summary>The office's cars, or null while the read is out.</summary>
        [Parameter]
        public ApptPoolCarsDto? Cars { get; set; }

        /// <summary>The cars ticked, at any one time none or any of them.</summary>
        [Parameter]
        public IReadOnlySet<int> Picked { get; set; } = new HashSet<int>();

        /// <inheritdoc cref="Picked" />
        [Parameter]
        public EventCallback<IReadOnlySet<int>> PickedChanged { get; set; }

        /// <summary>Used to close the panel on an outside click.</summary>
        [Inject]
        private IJSRuntime Js { get; set; } = default!;

        private ElementReference _trigger;
        private ElementReference _menu;
        private ShellPopover? _dismiss;
        /// <summary>
        /// With three cars picked this gives "Pool cars · 3 ▾", and with none it gives "Pool cars
        /// ▾". The same text feeds both the data-l attribute and the visible label.
        /// </summary>
        private string CarsWord => (Picked.Count > 0 ? $"Pool cars · {Picked.Count}" : "Pool cars") + " ▾";

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "rsh-carw");
            __builder.OpenElement(2, "button");
            __builder.AddAttribute(3, "type", "button");
            __builder.AddAttribute(4, "class", "dks-tab");
            __builder.AddAttribute(5, "data-on", RosterMarks.On(Picked.Count > 0));
            __builder.AddAttribute(6, "aria-expanded", RosterMarks.Ar(Open));
            __builder.AddAttribute(7, "aria-haspopup", "dialog");
            __builder.AddAttribute(8, "title", "Show where the office pool cars are booked");
            // Open is never set here. The panel shows or hides only after the parent passes the
            // flipped value back.
            __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenChanged.InvokeAsync(!Open)));
            // The button is captured so the popover can tell a click on it apart from a click
            // outside.
            __builder.AddElementReferenceCapture(10, (__value) => _trigger = __value);
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "dks-l");
            __builder.AddAttribute(13, "data-l", CarsWord);
            __builder.OpenElement(14, "span");
            __builder.AddContent(15, CarsWord);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            if (Open)
            {
                __builder.OpenElement(16, "div");
                __builder.AddAttribute(17, "class", "carpop");
                __builder.AddAttribute(18, "role", "dialog");
                __builder.AddAttribute(19, "aria-label", "Pool cars");
                // This reference is captured only while the panel renders. When the panel is
                // closed it keeps the last element it held.
                __builder.AddElementReferenceCapture(20, (__value) => _menu = __value);
                __builder.OpenElement(21, "div");
                __builder.AddAttribute(22, "class", "rsh-carh");
                __builder.AddMarkupContent(23, "<b>Pool cars</b>\r\n                ");
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "k");
                __builder.AddContent(26, Cars?.Office);
                __builder.CloseElement();
                // The All/None link shows only once the read is in and lists at least one car. The
                // click lambda captures c, so it acts on the list that was rendered.
                if (Cars is { } c && c.Cars is { Count: > 0 })
                {
                    __builder.OpenElement(27, "button");
                    __builder.AddAttribute(28, "type", "button");
                    __builder.AddAttribute(29, "class", "tlink");
                    __builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AllAsync(c)));
                    // The link reads "None" when every listed car is ticked, because clicking then
                    // clears the set. Otherwise it reads "All".
                    __builder.AddContent(31, AllPicked(c) ? "None" : "All");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                // A null Cars means the read is still out. Once it is in, an empty list renders no
                // rows, only the footer text.
                if (Cars is null)
                {
                    __builder.OpenComponent<DsStateLoading>(32);
                    __builder.AddComponentParameter(33, "Label", "Loading the pool cars");
                    __builder.CloseComponent();
                }
                else
                {
                    foreach (ApptPoolCarDto car in Cars.Cars)
                    {
                        bool on = Picked.Contains(car.PropertyItemId);
                        __builder.OpenElement(34, "label");
                        __builder.AddAttribute(35, "class", "cpo");
                        __builder.AddAttribute(36, "data-on", RosterMarks.On(on));
                        __builder.OpenElement(37, "input");
                        __builder.AddAttribute(38, "type", "checkbox");
                        __builder.AddAttribute(39, "checked", on);
                        // The event's checked value is ignored. The toggle goes by whether the id
                        // is already in Picked, so the box always follows the parent's set.
                        __builder.AddAttribute(40, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleAsync(car.PropertyItemId)));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(41, "\r\n                        ");
                        __builder.OpenElement(42, "span");
                        __builder.AddAttribute(43, "class", "csw");
                        __builder.AddAttribute(44, "data-car", car.Colour);
                        __builder.AddAttribute(45, "aria-hidden", "true");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(46, "\r\n                        ");
                        __builder.OpenElement(47, "span");
                        __builder.AddAttribute(48, "class", "rsh-cpn");
                        __builder.OpenElement(49, "b");
                        __builder.AddContent(50, car.Rego);
                        __builder.CloseElement();
                        if (!string.IsNullOrEmpty(car.Model))
                        {
                            __builder.OpenElement(51, "span");
                            __builder.AddAttribute(52, "class", "k");
                            __builder.AddContent(53, car.Model);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
                __builder.AddMarkupContent(54, "<span class=\"k rsh-carf\">Shows where each picked car is booked, by anyone. Cars off the road are not listed.</span>");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        /// <summary>
        /// Ids in Picked that are not in the list do not count. For example, cars 4 and 7 with
        /// Picked {4, 7, 9} give true.
        /// </summary>
        private bool AllPicked(ApptPoolCarsDto c) => c.Cars.All((x) => Picked.Contains(x.PropertyItemId));

        private Task ToggleAsync(int id)
        {
            // The set is copied so the parent's instance stays unchanged. A failed Remove means
            // the id was not picked, so it is added instead. For example, from {4}, toggling 7
            // gives {4, 7} and toggling 4 gives {}.
            HashSet<int> next = new(Picked);
            if (!next.Remove(id))
            {
                next.Add(id);
            }
            return PickedChanged.InvokeAsync(next);
        }

        /// <summary>
        /// Both outcomes replace the whole set. "None" sends an empty set, and "All" sends exactly
        /// the listed ids, so in either case any picked id missing from the list is dropped.
        /// </summary>
        private Task AllAsync(ApptPoolCarsDto c) => PickedChanged.InvokeAsync(AllPicked(c) ? new HashSet<int>() : c.Cars.Select((x) => x.PropertyItemId).ToHashSet());

        /// <inheritdoc />
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The popover is built on the first render that reaches this point and is kept
            // afterwards. Its close action asks the parent to set Open to false, and its callbacks
            // run through the component's InvokeAsync.
            _dismiss ??= new ShellPopover(Js, () => OpenChanged.InvokeAsync(false), (f) => InvokeAsync(f));
            // This runs after every render, so the popover follows each change of Open along with
            // the current element references.
            await _dismiss.SyncAsync(Open, _menu, _trigger);
        }

        /// <inheritdoc />
        public async ValueTask DisposeAsync()
        {
            // The popover is null when no render ever completed, and then there is nothing to
            // release.
            if (_dismiss is not null)
            {
                await _dismiss.DisposeAsync();
            }
        }
    }
}
#pragma warning restore 1591
