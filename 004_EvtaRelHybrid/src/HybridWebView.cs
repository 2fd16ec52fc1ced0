using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.AspNetCore.Components.WebView.WindowsForms;
using Microsoft.Web.WebView2.WinForms;

namespace EvtaRel.Hybrid;

/// <summary>
/// A Blazor web view for WPF windows, hosted through a WindowsFormsHost.
/// </summary>
public sealed class HybridWebView : WindowsFormsHost, IAsyncDisposable
{
    private readonly BlazorWebView _view = new() { Dock = DockStyle.Fill };

    public HybridWebView()
    {
        Child = _view;
        // A DPI change keeps the same logical size, so arrange may not run; remeasuring forces a
        // new device-pixel size.
        DpiChanged += (_, _) => InvalidateMeasure();
    }

    /// <summary>Sizes the child and its parent to the arranged size in device pixels.</summary>
    protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
    {
        // The WPF size is in device-independent units, while the Forms child needs device pixels:
        // at 150% a width of 801 becomes 1201.5, which rounds to 1202.
        base.ArrangeOverride(finalSize);
        var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
        // Rounded to the nearest device pixel at this element's DPI.
        var devicePixels = new System.Drawing.Size(
            (int)Math.Round(finalSize.Width * dpi.DpiScaleX),
            (int)Math.Round(finalSize.Height * dpi.DpiScaleY));
        // Sizes are set only when they differ, so an unchanged arrange does not make the Forms
        // controls lay out again.
        if (_view.Parent is { } slot && slot.Size != devicePixels)
            slot.Size = devicePixels;
        if (_view.Size != devicePixels)
            _view.Size = devicePixels;
        return finalSize;
    }

    public string HostPage { get => _view.HostPage; set => _view.HostPage = value; }
    public string StartPath { get => _view.StartPath; set => _view.StartPath = value; }

    /// <summary>Pushed through to the inner view, which is the one that builds the Razor services.</summary>
    public IServiceProvider? Services { get => _view.Services; set => _view.Services = value; }
    public RootComponentsCollection RootComponents => _view.RootComponents;
    public WebView2 WebView => _view.WebView;

    public event EventHandler<BlazorWebViewInitializingEventArgs>? BlazorWebViewInitializing
    {
        add => _view.BlazorWebViewInitializing += value;
        remove => _view.BlazorWebViewInitializing -= value;
    }

    public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized
    {
        add => _view.BlazorWebViewInitialized += value;
        remove => _view.BlazorWebViewInitialized -= value;
    }

    /// <summary>
    /// Disposing the inner view is synchronous, so this completes at once.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        _view.Dispose();
        return ValueTask.CompletedTask;
    }
}
