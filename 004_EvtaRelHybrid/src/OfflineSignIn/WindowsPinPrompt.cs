using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Logging;
using Application = System.Windows.Application;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>The one window the sitting puts over everything to ask for a computer PIN.</summary>
/// <remarks>
/// Owned by the user's own window when there is one, centred on the screen otherwise. Shown
/// modally and one at a time. Closing it unanswered or cancelling comes back as no answer.
/// </remarks>
internal sealed class WindowsPinPrompt : IPinPrompt
{
    private readonly SemaphoreSlim _oneAtATime = new(1, 1);
    private readonly ILogger<WindowsPinPrompt>? logger;

    public WindowsPinPrompt(ILogger<WindowsPinPrompt>? logger = null) =>
        this.logger = logger;

    public bool IsAvailable => Application.Current is not null;

    public async Task<PinPromptAnswer?> AskAsync(PinPromptRequest request,
                                                 CancellationToken cancellationToken = default)
    {
        System.ArgumentNullException.ThrowIfNull(request);

        var dispatcher = Application.Current?.Dispatcher;
        // With no running dispatcher no window can be shown, and that counts as no answer.
        if (dispatcher is null || dispatcher.HasShutdownStarted)
            return null;

        try
        {
            // Only one prompt is open at a time; later askers wait here, and a cancelled wait
            // gives no answer without taking the slot.
            await _oneAtATime.WaitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            return null;
        }

        try
        {
            // The window is built and shown on the dispatcher; Unwrap turns the nested task into
            // the prompt's answer.
            return await dispatcher.InvokeAsync(() => ShowAsync(request, cancellationToken)).Task.Unwrap();
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            // No PIN window means no answer; the sitting backs out instead of waiting on a
            // prompt nobody can see.
            logger?.LogWarning("The PIN window could not open ({Exception})", ex.GetType().Name);
            return null;
        }
        finally
        {
            // The slot is released on every path once it was taken, so one failed prompt cannot
            // block the next.
            _oneAtATime.Release();
        }
    }

    private static async Task<PinPromptAnswer?> ShowAsync(PinPromptRequest request,
                                                          CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested)
            return null;

        var owner = OwnerNow();
        var look = await PinWindowLook.ForAsync(owner);

        // Read after the await: if the sitting let go in the meantime, no window at all.
        if (cancellationToken.IsCancellationRequested)
            return null;

        var window = new PinWindow(request, look);
        if (owner is not null)
            window.Owner = owner;
        else
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

        bool closed = false;
        // Set on close so the cancel callback does not close a window that is already gone.
        window.Closed += (_, _) => { closed = true; };

        using var registration = cancellationToken.Register(() =>
            window.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!closed)
                    window.Close();
            })));

        // ShowDialog blocks until the window closes, either through the user or through the cancel
        // registration.
        window.ShowDialog();

        return window.TakeAnswer();
    }

    /// <summary>
    /// The window the user is looking at, if there is one.
    /// </summary>
    /// <remarks>
    /// The active visible window, else the main window when it is visible, else any visible
    /// window. PIN windows and minimised windows never count.
    /// </remarks>
    internal static Window? OwnerNow()
    {
        if (Application.Current is not { } app)
            return null;

        var windows = app.Windows.OfType<Window>()
                         .Where(w => w is not PinWindow
                                     && w.IsVisible
                                     && w.WindowState != WindowState.Minimized)
                         .ToList();

        var topmost = windows.FirstOrDefault(w => w.IsActive);
        if (topmost is not null)
            return topmost;

        if (app.MainWindow is { } mainWindow && windows.Contains(mainWindow))
            return mainWindow;

        return windows.FirstOrDefault();
    }
}
