/*
 * Fetches this fortnight's direct-credit figures and shows them in one of three states: an inline
 * error with a retry button, a six-line loading placeholder, or the FortnightStreams view with the
 * fetched data. On initialization it registers ReloadAsync with a cascaded freshness tracker, if
 * one is present, and then loads; Dispose removes that registration. Each read is kept in _data
 * and passed to the parent through DataChanged. An exception is turned into a message in _failure
 * instead of being rethrown.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Client;

namespace EvtaRel.UI.Payments
{
    public class FortnightPane : global::Microsoft.AspNetCore.Components.ComponentBase, IDisposable
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "ad-row");

            string? failure = _failure;

            // The error state needs both a failure and no data, so a failed refresh after an
            // earlier successful load keeps showing the earlier figures.
            if (failure is not null && _data is null)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "gm-grid");
                __builder.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(4);
                __builder.AddComponentParameter(5, "Title", "This fortnight\'s direct credits did not load");
                __builder.AddComponentParameter(6, "Message", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(failure));
                __builder.AddAttribute(7, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.OpenElement(8, "button");
                    __builder2.AddAttribute(9, "class", "pctl");
                    __builder2.AddAttribute(10, "type", "button");
                    // Retry calls LoadAsync directly; because the callback targets this component,
                    // it repaints once the handler finishes.
                    __builder2.AddAttribute(11, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, LoadAsync));
                    __builder2.AddContent(12, "Try again");
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else if (_data is null)
            {
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "gm-grid");
                __builder.OpenComponent<EvtaRel.UI.Components.DsStateLoading>(15);
                __builder.AddComponentParameter(16, "Lines", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(6));
                __builder.AddComponentParameter(17, "Label", "Reading this fortnight\'s direct credits");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenComponent<EvtaRel.UI.Payments.FortnightStreams>(18);
                __builder.AddComponentParameter(19, "Data", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<AdminDashboardDto>(_data));
                // The parent's OnOpen is passed through so that clicks on a stream row reach the
                // parent.
                __builder.AddComponentParameter(20, "OnOpen", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnOpen)));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }

        [CascadingParameter]
        public FreshnessTracker? Freshness { get; set; }

        [Parameter]
        public EventCallback<AdminDashboardDto> DataChanged { get; set; }

        [Parameter]
        public EventCallback<string> OnOpen { get; set; }

        [Inject] private IRaldalioApiClient Api { get; set; } = default!;
        [Inject] private IServiceProvider Provider { get; set; } = default!;

        /// <summary>
        /// Created on first use from the injected provider and then reused through _kept for later
        /// loads.
        /// </summary>
        private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

        private KeptLoad? _kept;
        private FreshnessSource? _freshnessSource;
        private AdminDashboardDto? _data;
        private string? _failure;

        protected override async Task OnInitializedAsync()
        {
            // The ??= stops a second registration. Without a cascaded tracker nothing is
            // registered, and the later Loaded and Dispose calls are skipped.
            _freshnessSource ??= Freshness?.Register(ReloadAsync);

            await LoadAsync();
        }

        public void Dispose() => _freshnessSource?.Dispose();

        /// <summary>Reloads the view and repaints it; registered with the freshness tracker.</summary>
        public async Task ReloadAsync()
        {
            await LoadAsync();
            // The tracker calls this from outside the normal render cycle, so StateHasChanged goes
            // through InvokeAsync to run on the renderer's context.
            await InvokeAsync(StateHasChanged);
        }

        private async Task LoadAsync()
        {
            // Clearing the failure before retrying, with no data yet, switches the view back to
            // the loading placeholder.
            _failure = null;

            try
            {
                // Kept gets the cache key, the fetch, a handler that stores each read and tells
                // the parent, and StateHasChanged as its repaint callback. How many times the
                // handler runs depends on Kept.
                await Kept.RunAsync("payments.fortnight", () => Api.GetPaymentsFortnightAsync(), async read =>
                {
                    _data = read;
                    await DataChanged.InvokeAsync(read);
                }, StateHasChanged);

                // The tracker is marked loaded only when RunAsync finishes without throwing.
                _freshnessSource?.Loaded();
            }
            catch (Exception ex)
            {
                // Any exception lands here, including one thrown by the parent's DataChanged
                // handler, and is shown as a user-facing message.
                _failure = ex.ToUserMessage();
            }
        }
    }
}
