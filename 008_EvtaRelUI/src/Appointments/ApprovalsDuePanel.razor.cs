/*
 * Shows a panel of shifts waiting for approval, loaded from the API and redrawn each time the
 * cascading freshness tracker asks for a refresh. Initialization registers one refresh callback
 * with the tracker and loads data right away. Dispose releases that registration. The render draws
 * a summary line and a button that toggles a list of grouped shift buttons, and each shift button
 * passes its key to the parent through OnOpen.
 */
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Payroll;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Appointments
{
    public partial class ApprovalsDuePanel : ComponentBase, IDisposable
    {
        private FreshnessSource? _freshnessSource;
        private ApprovalsDueDto? _due;
        private bool _open;

        [Inject] private IRaldalioApiClient Api { get; set; } = default!;

        /// <summary>
        /// The initializer runs once, when the component is created, so without a parent value the
        /// due text is measured against that fixed moment.
        /// </summary>
        [Parameter] public DateTime Now { get; set; } = NzClock.Now;

        [Parameter] public EventCallback<string> OnOpen { get; set; }

        [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // The ??= guard keeps this to a single registration per component instance, and there
            // is none when no tracker is cascaded.
            _freshnessSource ??= Freshness?.Register(RefreshAsync);
            await RefreshAsync();
        }

        public void Dispose() => _freshnessSource?.Dispose();

        public async Task RefreshAsync()
        {
            try
            {
                // If the call throws, the previous result stays on screen and the source is not
                // marked as loaded.
                _due = await Api.GetApprovalsDueAsync();
                _freshnessSource?.Loaded();
            }
            catch (Exception) { }
            // This runs whether or not the load succeeded, and InvokeAsync lets the tracker call
            // refresh from outside the render context.
            await InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            var due = _due;
            // Nothing is rendered until the first load succeeds, or when the result says there are
            // no reviews.
            if (due is null || !due.Reviews) return;
            var overdue = due.Overdue;

            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "apc");
            __builder.AddAttribute(2, "data-tour", "review-to-approve");
            __builder.AddAttribute(3, "aria-label", "Shifts to approve");
            // The tone is set to warn only when something is overdue.
            __builder.AddAttribute(4, "data-tone", overdue ? "warn" : null);

            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "apc-head");

            __builder.OpenElement(7, "span");
            __builder.AddAttribute(8, "class", "apc-mark");
            __builder.AddAttribute(9, "aria-hidden", "true");
            // Item count is checked before the overdue flag, so zero items show ✓ even if overdue
            // is true.
            __builder.AddContent(10, due.Items.Count == 0 ? "✓" : overdue ? "!" : "·");
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n            ");

            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "apc-line");
            __builder.OpenElement(14, "b");
            __builder.AddContent(15, ApprovalChaseWords.ToApprove(due.Items.Count));
            __builder.CloseElement();
            // The due text is added only when a due time exists, for example "Three to approve ·
            // due ..." built from Now.
            __builder.AddContent(16, due.DueAt is DateTime dueAt ? " · " + ApprovalChaseWords.Due(dueAt, Now) : "");
            __builder.CloseElement();

            if (overdue)
            {
                __builder.AddMarkupContent(17, "<span class=\"apc-word\">Overdue</span>");
            }

            // With no items there is nothing to show or hide, so the toggle button is left out.
            if (due.Items.Count > 0)
            {
                __builder.OpenElement(18, "button");
                __builder.AddAttribute(19, "type", "button");
                __builder.AddAttribute(20, "class", "tlink");
                __builder.AddAttribute(21, "aria-expanded", _open ? "true" : "false");
                // The callback targets this component, so toggling re-renders the panel with the
                // new state.
                __builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _open = !_open; }));
                __builder.AddContent(23, _open ? "Hide them" : "Show them");
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // _open can stay true after the items drop to zero, and this check hides the list
            // until items return.
            if (_open && due.Items.Count > 0)
            {
                __builder.OpenElement(24, "ul");
                __builder.AddAttribute(25, "class", "apc-groups");
                // The sequence numbers inside the loops stay the same on every pass, which lets
                // the diff match repeated elements by their position.
                foreach (var group in ApprovalChaseWords.Groups(due.Items))
                {
                    __builder.OpenElement(26, "li");
                    __builder.AddAttribute(27, "class", "apc-group");

                    __builder.OpenElement(28, "span");
                    __builder.AddAttribute(29, "class", "apc-who");
                    __builder.OpenElement(30, "b");
                    __builder.AddContent(31, group.Name);
                    __builder.CloseElement();
                    __builder.OpenElement(32, "span");
                    __builder.AddAttribute(33, "class", "k");
                    __builder.AddContent(34, ApprovalChaseWords.GroupLine(group));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(35, "\r\n                        ");

                    __builder.OpenElement(36, "span");
                    __builder.AddAttribute(37, "class", "apc-shifts");
                    foreach (var item in group.Items)
                    {
                        // Copying the key into a local gives each button's lambda its own value,
                        // not a shared loop variable.
                        var key = item.Key;
                        __builder.OpenElement(38, "button");
                        __builder.AddAttribute(39, "type", "button");
                        __builder.AddAttribute(40, "class", "apc-shift");
                        __builder.AddAttribute(41, "title", "Open this shift to decide it");
                        __builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(key)));
                        __builder.AddContent(43, ApprovalChaseWords.Shift(item));
                        __builder.AddContent(44, item.Overdue ? " · overdue" : "");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();

                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}
