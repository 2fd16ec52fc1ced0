using System.Windows.Input;
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Keys = System.Windows.Forms.Keys;

namespace EvtaRel.Hybrid;

/// <summary>
/// The browser engine's keyboard on our window: its own accelerator keys are turned off,
/// the saved zoom is restored and every change of it is remembered, and the zoom keys step
/// through <see cref="ZoomSteps.Presets"/>.
/// </summary>
internal static class BrowserKeys {
    /// <summary>
    /// The engine's accelerator keys are turned off on the webview.
    /// </summary>
    public const bool TurnsOffBrowserKeys = true;

    public static void Attach(HybridWebView host) {
        host.BlazorWebViewInitialized += (_, e) => {
            e.WebView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            // The saved zoom is applied before the change handler is attached, so restoring it
            // does not write it back.
            if (SavedZoom.Default.Read() is { } saved) {
                e.WebView.ZoomFactor = saved;
            }
            var webView = e.WebView;
            webView.ZoomFactorChanged += (_, _) => SavedZoom.Default.Remember(webView.ZoomFactor);

            // The control's KeyDown decides the zoom step. A zoom just applied is not yet
            // the control's ZoomFactor, so presses in quick succession step on from the
            // scale last asked for.
            var pending = new PendingZoom();
            webView.KeyDown += (_, args) => {
                // The key is read from the virtual key code so the physical plus and minus keys
                // match whatever shift does to the character.
                if (!pending.TryStep(webView.ZoomFactor, KeyInterop.KeyFromVirtualKey((int)args.KeyCode), Modifiers(args), out var zoom)) {
                    return;
                }
                // Handled keeps the press from the page; the zoom itself is set later on the
                // control's thread, after this handler returns.
                args.Handled = true;
                webView.BeginInvoke(() => {
                    try {
                        webView.ZoomFactor = zoom;
                    }
                    catch (Exception) {
                        // The control is gone; the window is closing then.
                    }
                    finally {
                        // Applied runs even when setting failed, so a stale asked scale never
                        // holds the next steps back.
                        pending.Applied(zoom);
                    }
                });
            };
        };
    }

    private static ModifierKeys Modifiers(System.Windows.Forms.KeyEventArgs key) =>
        (key.Control ? ModifierKeys.Control : 0) | (key.Shift ? ModifierKeys.Shift : 0) | (key.Alt ? ModifierKeys.Alt : 0);

    /// <summary>
    /// The scale after the key press, when it is one of the zoom keys (<see cref="ZoomKeys"/>).
    /// </summary>
    internal static bool TryZoom(double current, Key key, ModifierKeys modifiers, out double zoom) {
        zoom = current;
        if (ZoomKeys.For(key, modifiers) is not { } step) {
            return false;
        }
        zoom = ZoomSteps.After(current, step);
        return true;
    }
}

/// <summary>
/// The scale asked for that has not been seen applied yet. While one stands, the next step
/// is measured from it rather than from the scale still shown; once it is applied, the
/// shown scale is the starting point again.
/// </summary>
internal sealed class PendingZoom {
    private double? _asked;

    public bool TryStep(double showing, Key key, ModifierKeys modifiers, out double zoom) {
        // Stepping from the asked scale means three quick presses from 100% reach 125%, 150%, 175%
        // instead of all landing on 110%.
        if (!BrowserKeys.TryZoom(_asked ?? showing, key, modifiers, out zoom)) {
            return false;
        }
        _asked = zoom;
        return true;
    }

    public void Applied(double zoom) {
        // Only the latest asked scale clears it; an older one applied late leaves a newer request
        // in place.
        if (_asked == zoom) {
            _asked = null;
        }
    }
}

/// <summary>
/// The zoom keys: control (with or without shift) and plus, or control and keypad plus,
/// zoom in; control (with or without shift) and minus, or control and keypad minus, zoom
/// out; control and zero, on the main row or the keypad, resets.
/// </summary>
internal static class ZoomKeys {
    private const ModifierKeys Ctrl = ModifierKeys.Control;
    private const ModifierKeys CtrlShift = Ctrl | ModifierKeys.Shift;

    /// <param name="key">
    /// The key as read from the virtual key code, so the physical plus and minus keys
    /// count with or without shift.
    /// </param>
    public static ZoomStep? For(Key key, ModifierKeys modifiers) => key switch {
        Key.OemPlus when modifiers is Ctrl or CtrlShift => ZoomStep.In,
        Key.Add when modifiers == Ctrl => ZoomStep.In,
        Key.OemMinus when modifiers is Ctrl or CtrlShift => ZoomStep.Out,
        Key.Subtract when modifiers == Ctrl => ZoomStep.Out,
        Key.D0 or Key.NumPad0 when modifiers == Ctrl => ZoomStep.Reset,
        _ => null
    };
}

/// <summary>
/// The zoom levels the keys step through; a hundred per cent is the reset.
/// </summary>
internal static class ZoomSteps {
    /// <summary>
    /// Tolerance so that a current scale of 1.0004 counts as the 100% preset: In then goes to 1.1,
    /// not to 1.
    /// </summary>
    private const double Same = 0.001;

    /// <summary>
    /// Must stay in ascending order: In takes the first larger preset and Out the last smaller one.
    /// </summary>
    public static IReadOnlyList<double> Presets { get; } = [.25, 1 / 3d, .5, 2 / 3d, .75, .8, .9, 1, 1.1, 1.25, 1.5, 1.75, 2, 2.5, 3, 4, 5];

    /// <summary>
    /// The scale after the step: the next preset above or below, staying put at the edges
    /// of the set; an unusable current scale counts as a hundred per cent.
    /// </summary>
    public static double After(double current, ZoomStep step) {
        // A zero, negative, NaN or infinite scale would make the search meaningless, so it starts
        // from 100%.
        if (!double.IsFinite(current) || current <= 0d) {
            current = 1d;
        }
        return step switch {
            ZoomStep.In => Presets.FirstOrDefault(p => p > current + Same, current),
            ZoomStep.Out => Presets.LastOrDefault(p => p < current - Same, current),
            _ => 1d
        };
    }
}
