// Stand-in for the WinForms BlazorWebView of the package Microsoft.AspNetCore.Components.WebView.WindowsForms,
// which is not served here. It keeps that package's names and holds only what EvtaRel.Hybrid uses
// (HybridWebView, ShellWindow, PageWindow, RecordWindow, BrowserLaunch, App): a WebView2 control that
// serves the host page and its assets from the app origin and runs the root components through the
// real WebViewManager of Microsoft.AspNetCore.Components.WebView.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.FileProviders;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace Microsoft.AspNetCore.Components.WebView
{
    /// <summary>Lets the caller set the engine's options before the engine starts.</summary>
    public sealed class BlazorWebViewInitializingEventArgs : EventArgs
    {
        public string? BrowserExecutableFolder { get; set; }
        public string? UserDataFolder { get; set; }
        public CoreWebView2EnvironmentOptions? EnvironmentOptions { get; set; }
    }

    /// <summary>Raised once the engine has started.</summary>
    public sealed class BlazorWebViewInitializedEventArgs : EventArgs
    {
        public WebView2 WebView { get; internal set; } = default!;
    }
}

namespace Microsoft.AspNetCore.Components.WebView.WindowsForms
{
    /// <summary>A root component and the element it is rendered into.</summary>
    public sealed class RootComponent(string selector, Type componentType, IDictionary<string, object?>? parameters)
    {
        public string Selector { get; } = selector;
        public Type ComponentType { get; } = componentType;
        public IDictionary<string, object?>? Parameters { get; } = parameters;
    }

    public sealed class RootComponentsCollection : ObservableCollection<RootComponent>
    {
        public JSComponentConfigurationStore JSComponents { get; } = new();
    }

    /// <summary>A WinForms control that shows Razor components in a WebView2.</summary>
    public class BlazorWebView : ContainerControl
    {
        private readonly WebView2 _webview = new() { Dock = DockStyle.Fill };
        private WebView2Manager? _webviewManager;
        private string? _hostPage;
        private IServiceProvider? _services;
        private string _startPath = "/";

        public BlazorWebView()
        {
            Controls.Add(_webview);
            RootComponents.CollectionChanged += OnRootComponentsChanged;
        }

        public WebView2 WebView => _webview;
        public RootComponentsCollection RootComponents { get; } = new();

        public string? HostPage { get => _hostPage; set { _hostPage = value; StartIfPossible(); } }
        public string StartPath { get => _startPath; set { _startPath = value; StartIfPossible(); } }
        public IServiceProvider? Services { get => _services; set { _services = value; StartIfPossible(); } }

        public event EventHandler<BlazorWebViewInitializingEventArgs>? BlazorWebViewInitializing;
        public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            StartIfPossible();
        }

        private void StartIfPossible()
        {
            if (!Created || _webviewManager != null || _hostPage is null || _services is null)
                return;
            var hostPagePath = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, _hostPage));
            var contentRoot = Path.GetDirectoryName(hostPagePath)!;
            _webviewManager = new WebView2Manager(
                _webview, _services, new ControlDispatcher(this), new PhysicalFileProvider(contentRoot),
                RootComponents.JSComponents, Path.GetFileName(hostPagePath));
            foreach (var root in RootComponents)
                _ = _webviewManager.Dispatcher.InvokeAsync(() => Add(root));
            _ = StartEngineAsync(_webviewManager);
        }

        private async Task StartEngineAsync(WebView2Manager manager)
        {
            var initializing = new BlazorWebViewInitializingEventArgs();
            BlazorWebViewInitializing?.Invoke(this, initializing);
            var environment = await CoreWebView2Environment.CreateAsync(
                initializing.BrowserExecutableFolder, initializing.UserDataFolder, initializing.EnvironmentOptions);
            await _webview.EnsureCoreWebView2Async(environment);
            await manager.AttachAsync(environment);
            BlazorWebViewInitialized?.Invoke(this, new BlazorWebViewInitializedEventArgs { WebView = _webview });
            manager.Navigate(_startPath);
        }

        private Task Add(RootComponent root) => _webviewManager!.AddRootComponentAsync(
            root.ComponentType, root.Selector,
            root.Parameters is null ? ParameterView.Empty : ParameterView.FromDictionary(root.Parameters));

        private void OnRootComponentsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (_webviewManager is not { } manager)
                return;
            _ = manager.Dispatcher.InvokeAsync(async () =>
            {
                foreach (RootComponent root in e.OldItems ?? Array.Empty<RootComponent>())
                    await manager.RemoveRootComponentAsync(root.Selector);
                foreach (RootComponent root in e.NewItems ?? Array.Empty<RootComponent>())
                    await Add(root);
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The manager is disposed off the UI thread, as the real control does, so a
                // component's disposal cannot wait on the thread that is tearing down.
                var manager = _webviewManager;
                _webviewManager = null;
                if (manager != null)
                    _ = Task.Run(async () => await manager.DisposeAsync());
                _webview.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>Runs the components' work on the control's own thread.</summary>
    internal sealed class ControlDispatcher(Control control) : Dispatcher
    {
        public override bool CheckAccess() => !control.InvokeRequired;

        public override Task InvokeAsync(Action workItem)
            => InvokeAsync(() => { workItem(); return true; });

        public override Task InvokeAsync(Func<Task> workItem)
            => InvokeAsync(async () => { await workItem(); return true; });

        public override Task<TResult> InvokeAsync<TResult>(Func<TResult> workItem)
            => InvokeAsync(() => Task.FromResult(workItem()));

        public override Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> workItem)
        {
            if (CheckAccess())
                return workItem();
            var done = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            control.BeginInvoke(async () =>
            {
                try { done.SetResult(await workItem()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task;
        }
    }

    /// <summary>Joins a WebView2 to the WebViewManager: requests, messages and navigation.</summary>
    internal sealed class WebView2Manager : WebViewManager
    {
        internal const string AppOrigin = "https://0.0.0.1/";
        private readonly WebView2 _webview;

        public WebView2Manager(WebView2 webview, IServiceProvider services, Dispatcher dispatcher,
            IFileProvider files, JSComponentConfigurationStore jsComponents, string hostPage)
            : base(services, dispatcher, new Uri(AppOrigin), files, jsComponents, hostPage)
            => _webview = webview;

        public async Task AttachAsync(CoreWebView2Environment environment)
        {
            var core = _webview.CoreWebView2;
            core.AddWebResourceRequestedFilter(AppOrigin + "*", CoreWebView2WebResourceContext.All);
            core.WebResourceRequested += (_, e) =>
            {
                var document = e.ResourceContext == CoreWebView2WebResourceContext.Document;
                if (TryGetResponseContent(e.Request.Uri, document, out var status, out var statusText, out var content, out var headers))
                {
                    var headerText = string.Join(Environment.NewLine, headers.Select(h => $"{h.Key}: {h.Value}"));
                    e.Response = environment.CreateWebResourceResponse(content, status, statusText, headerText);
                }
            };
            core.WebMessageReceived += (_, e) => MessageReceived(new Uri(e.Source), e.TryGetWebMessageAsString());
            // Only new-window requests are checked in this stub. The library's control also checks
            // in-page navigations through NavigationStarting and raises UrlLoading for both, so
            // here a link that moves the page itself to an outside address is not sent to the
            // browser.
            core.NewWindowRequested += CoreWebView2_NewWindowRequested;
            await core.AddScriptToExecuteOnDocumentCreatedAsync("""
                window.external = {
                    sendMessage: message => window.chrome.webview.postMessage(message),
                    receiveMessage: callback => window.chrome.webview.addEventListener('message', e => callback(e.data))
                };
                """);
        }

        /// <summary>Addresses outside the app open in the default browser, never in a new engine window.</summary>
        private void CoreWebView2_NewWindowRequested(object? sender, CoreWebView2NewWindowRequestedEventArgs args)
        {
            if (Uri.TryCreate(args.Uri, UriKind.Absolute, out var uri) && !uri.AbsoluteUri.StartsWith(AppOrigin, StringComparison.Ordinal))
            {
                args.Handled = true;
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
        }

        protected override void NavigateCore(Uri absoluteUri)
            => _webview.BeginInvoke(() => _webview.CoreWebView2.Navigate(absoluteUri.AbsoluteUri));

        protected override void SendMessage(string message)
            => _webview.BeginInvoke(() => _webview.CoreWebView2.PostWebMessageAsString(message));
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>The services the WinForms <c>BlazorWebView</c> needs: those of the web view itself.</summary>
    public static class BlazorWebViewServiceCollectionExtensions
    {
        /// <summary>
        /// Here this adds only what AddBlazorWebView adds and returns the collection itself. The
        /// library's method returns an IWindowsFormsBlazorWebViewBuilder instead.
        /// </summary>
        public static IServiceCollection AddWindowsFormsBlazorWebView(this IServiceCollection services)
            => services.AddBlazorWebView();
    }
}
