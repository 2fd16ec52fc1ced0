/*
 * Shows whether form sending is on for the organisation, and lets the user switch it when the
 * server says they can. On init the component registers with a cascaded FreshnessTracker, if there
 * is one, and then loads the state from the API. The tracker can later call RefreshForPillAsync to
 * reload and re-render. Choosing a value in FdSeg calls SetAsync, which sends the choice and
 * replaces _state with the server's reply. Load and set errors become a message in _failure, and
 * nothing renders until a state has loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Designs.Tabs
{
    public class FdSendingSwitch : ComponentBase, IDisposable
    {
        /// <summary>
        /// Registration handle from the tracker. It stays null when no tracker cascades in, so the
        /// null-conditional calls on it do nothing. It is told Loaded after each successful fetch
        /// and is disposed with the component.
        /// </summary>
        private FreshnessSource? _freshnessSource;

        private const string On = "on";

        private const string Off = "off";

        /// <summary>
        /// Options handed to FdSeg. The first item of each pair matches the Value passed in, "on"
        /// or "off", and the second is the text shown.
        /// </summary>
        private static readonly IReadOnlyList<(string, string)> OnOff = new[]
        {
            (On, "On"),
            (Off, "Off")
        };

        [Inject]
        private IRaldalioApiClient Api { get; set; } = null!;

        /// <summary>
        /// Registers with the page's freshness gate when one is above.
        /// </summary>
        [CascadingParameter]
        public FreshnessTracker? Freshness { get; set; }

        /// <summary>
        /// Last state returned by the server. While it is null, BuildRenderTree renders nothing.
        /// </summary>
        private FormsSendingStateDto? _state;

        /// <summary>
        /// Message shown as an alert. SetAsync clears it before each attempt, but LoadAsync only
        /// ever sets it.
        /// </summary>
        private string? _failure;

        protected override async Task OnInitializedAsync()
        {
            // Registration happens before the first fetch, so that the fetch's Loaded call reaches
            // the new source.
            _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
            await LoadAsync();
        }

        private async Task RefreshForPillAsync()
        {
            await LoadAsync();
            // The tracker's call is not one of this component's own events, so StateHasChanged
            // goes through InvokeAsync to ask for the re-render.
            await InvokeAsync(StateHasChanged);
        }

        public void Dispose()
        {
            _freshnessSource?.Dispose();
        }

        private async Task LoadAsync()
        {
            try
            {
                _state = await Api.GetFormsSendingStateAsync();
                // Success is reported only after _state has been replaced. A failed fetch reports
                // nothing and leaves the old state in place.
                _freshnessSource?.Loaded();
            }
            catch (Exception ex)
            {
                // An ApiException's own message is shown as is. Any other exception gets fixed
                // text and its details are dropped.
                _failure = ex is ApiException api ? api.Message : "Whether sending is on did not load.";
            }
        }

        private async Task SetAsync(string v)
        {
            _failure = null;
            try
            {
                // "on" maps to true and anything else to false. The server's reply replaces
                // _state, so the switch shows what the server kept rather than what was clicked.
                _state = await Api.SetFormsSendingAsync(v == On);
            }
            catch (Exception ex)
            {
                // On failure _state is left unchanged, so the switch falls back to the value it
                // showed before.
                _failure = ex is ApiException api ? api.Message : "Sending was not changed.";
            }
        }

        /// <summary>
        /// The sequence numbers are constants so that Blazor's diff can match each element between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            FormsSendingStateDto? state = _state;
            if (state is null)
            {
                return;
            }

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "fd-setr");
            __builder.AddMarkupContent(2, "<span class=\"fd-setl\">Sending for this organisation</span>");

            // Without the right to change it, the value is shown as plain text instead of the
            // switch.
            if (state.CanChange)
            {
                __builder.OpenComponent<FdSeg>(3);
                __builder.AddComponentParameter(4, "Label", "Sending for this organisation");
                __builder.AddComponentParameter(5, "Options", OnOff);
                __builder.AddComponentParameter(6, "Value", state.On ? On : Off);
                // The callback is created with this component as receiver, so the component
                // re-renders once SetAsync finishes.
                __builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, SetAsync));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(8, "span");
                __builder.AddAttribute(9, "class", "fd-cv");
                __builder.AddContent(10, state.On ? "On" : "Off");
                __builder.CloseElement();
            }

            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "fd-k");
            __builder.AddContent(13, state.On
                ? "Forms can send email and texts from approved messages."
                : "No form sends any email or text, whatever else is set here.");
            __builder.CloseElement();

            // This line appears only when the server sends a ChannelNote.
            if (state.ChannelNote is { } note)
            {
                __builder.OpenElement(14, "span");
                __builder.AddAttribute(15, "class", "fd-k");
                __builder.AddContent(16, note);
                __builder.CloseElement();
            }

            if (_failure is { } failure)
            {
                __builder.OpenElement(17, "span");
                __builder.AddAttribute(18, "class", "fd-fh");
                __builder.AddAttribute(19, "data-bad", "1");
                __builder.AddAttribute(20, "role", "alert");
                __builder.AddContent(21, failure);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}
