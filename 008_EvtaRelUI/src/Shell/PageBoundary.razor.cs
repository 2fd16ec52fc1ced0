/*
 * Wraps a page in an ErrorBoundary, so a rendering failure replaces only that page with a card
 * showing a crash reference, a retry button and a way home. The boundary is keyed on the current
 * path. OnLocationChanged re-renders when the path changes, so moving to another page discards a
 * failed boundary and starts a fresh one. ReferenceFor reports each exception object once and
 * reuses the result. Retry empties that cache and asks the captured boundary to recover.
 */
using System;
using System.Collections.Generic;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
namespace EvtaRel.UI.Shell
{
    public class PageBoundary : ComponentBase, IDisposable
    {
        [Inject] private ICrashReporter Reporter { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// Set by the reference capture in BuildRenderTree and null until the first render, which
        /// is why Retry uses a null-conditional call.
        /// </summary>
        private ErrorBoundary? _boundary;

        /// <summary>The page to protect.</summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// Last path seen. OnLocationChanged compares it with Route, so a navigation that changes
        /// only the query or fragment causes no re-render.
        /// </summary>
        private string _routeKey = string.Empty;

        // One report per failure rather than one per render attempt.
        private readonly Dictionary<Exception, string> _referenced = new(ReferenceEqualityComparer.Instance);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ErrorBoundary>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(2, ChildContent)));
            builder.AddAttribute(3, "ErrorContent", (RenderFragment<Exception>)(exception => failure => RenderFailure(failure, exception)));
            // Keying on the path makes the renderer dispose and recreate the boundary when the
            // path changes, which drops any error it was showing.
            builder.SetKey(Route);
            builder.AddComponentReferenceCapture(34, boundary => _boundary = (ErrorBoundary)boundary);
            builder.CloseComponent();
        }

        private void RenderFailure(RenderTreeBuilder builder, Exception exception)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "pgfail");
            builder.AddAttribute(6, "role", "alert");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "pgfail-card");
            builder.AddMarkupContent(9, "<h2 class=\"pgfail-t\">This page stopped</h2>\r\n\r\n                ");
            builder.AddMarkupContent(10, "<p class=\"pgfail-n\">\r\n                    Something went wrong here and the page could not finish. The rest of the app is\r\n                    still working, and nothing you had already saved is affected.\r\n                </p>\r\n\r\n                ");
            builder.AddMarkupContent(11, "<p class=\"pgfail-n\">\r\n                    It has been reported automatically. Quote this reference if you phone about it:\r\n                </p>\r\n\r\n                ");

            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "pgfail-ref");
            builder.OpenElement(14, "span");
            builder.AddContent(15, ReferenceFor(exception));
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n                    ");
            builder.OpenComponent<DsCopyGlyph>(17);
            builder.AddComponentParameter(18, "Value", ReferenceFor(exception));
            builder.AddComponentParameter(19, "Title", "Copy reference");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n\r\n                ");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "pgfail-actions");
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "ds-btn-primary");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Retry));
            builder.AddContent(27, "Try this page again");
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n                    ");
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "ds-btn-control");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoHome));
            builder.AddContent(33, "Go to People");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            _routeKey = Route;
            Nav.LocationChanged += OnLocationChanged;
        }

        /// <summary>
        /// Removes the handler added in OnInitialized, so the navigation manager holds no reference
        /// to a disposed boundary.
        /// </summary>
        public void Dispose() => Nav.LocationChanged -= OnLocationChanged;

        /// <summary>
        /// Path only, without query or fragment: a URI ending /people/7?tab=notes gives /people/7.
        /// </summary>
        private string Route => new Uri(Nav.Uri).AbsolutePath;

        /// <summary>
        /// First path segment in lower case, passed to the reporter as the area. For example,
        /// /Households/42/edit gives households and the root path gives people.
        /// </summary>
        private string Area
        {
            get
            {
                var area = Route.Trim('/');
                if (area.Length == 0)
                {
                    return "people";
                }
                var slash = area.IndexOf('/');
                return (slash < 0 ? area : area[..slash]).ToLowerInvariant();
            }
        }

        private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            if (_routeKey == Route)
            {
                return;
            }
            _routeKey = Route;
            // LocationChanged can be raised outside the renderer's context, so the re-render is
            // dispatched through InvokeAsync.
            _ = InvokeAsync(StateHasChanged);
        }

        private string ReferenceFor(Exception exception)
        {
            if (_referenced.TryGetValue(exception, out var reference))
            {
                return reference;
            }
            reference = Reporter.Report(exception, $"Page: {Route}", ReportSeverity.Error, Area);
            _referenced[exception] = reference;
            return reference;
        }

        private void Retry()
        {
            // Clears the cache before recovering, so references from the failure just dismissed
            // are not held across the retry.
            _referenced.Clear();
            _boundary?.Recover();
        }

        private void GoHome() => Nav.NavigateTo("/people");
    }
}
