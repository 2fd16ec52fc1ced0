using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Interop;
namespace EvtaRel.Hybrid;

/// <summary>
/// Where each workspace's window was last, remembered in
/// <c>window-places.json</c> in the local data folder, keyed by the route its tab
/// opened at, so reopening that tab opens where it was left.
/// </summary>
public sealed class WindowPlaces
{
    readonly string _filePath;
    Dictionary<string, Place>? _places;
    readonly Lock _gate = new();

    public WindowPlaces(string filePath) => _filePath = filePath;

    /// <summary>
    /// The process-wide store, over <c>window-places.json</c> in the local data folder.
    /// </summary>
    public static WindowPlaces Default { get; } = new(
        Path.Combine(LocalDataFolder.Root, "window-places.json"));

    public readonly record struct Place(int Left, int Top, int Right, int Bottom, bool Maximised);

    public Place? Find(string route)
    {
        lock (_gate)
        {
            var places = Load();
            // The tab's own route wins over its page; for example, "orders?id=7" falls back to
            // "orders".
            return places.TryGetValue(route, out var p) ? p
                 : places.TryGetValue(PageOf(route), out var q) ? q
                 : null;
        }
    }

    public void Remember(string route, Place place)
    {
        lock (_gate)
        {
            var places = Load();
            places[route] = place; // the tab's own window
            // For a route without a query both keys are the same, so only one entry is stored.
            places[PageOf(route)] = place; // the page's default for a tab with none of its own
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
                DurableFile.WriteAllText(_filePath, JsonSerializer.Serialize(places));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Remembering where a window was is a convenience; a failed
                // write is ignored.
            }
        }
    }

    /// <summary>
    /// The part of a route before its query, so a tab with no remembered place
    /// of its own opens where its page was last.
    /// </summary>
    internal static string PageOf(string route)
    {
        int q = route.IndexOf('?');
        return q < 0 ? route : route[..q];
    }

    /// <summary>
    /// Open <paramref name="window"/> where it was last, restoring a maximised
    /// one to its restored rectangle rather than WPF's default position, and
    /// remember it again when it closes.
    /// </summary>
    public void Attach(Window window, string route)
    {
        if (Find(route) is { } place)
            OpenAt(window, place);
        // Closing also fires for a close that another handler then cancels, and the place is
        // remembered anyway.
        window.Closing += (_, _) =>
        {
            if (Read(window) is { } now)
                Remember(route, now);
        };
    }

    /// <summary>
    /// The placement goes in at <c>SourceInitialized</c>, once the window has a
    /// handle but before it is shown.
    ///
    /// The normal rectangle goes in BEFORE the window is told to maximise, so a
    /// maximised window still restores to the size it was given.
    /// </summary>
    public static void OpenAt(Window window, Place place)
    {
        // With Manual placement, WPF does not apply its own startup location.
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.SourceInitialized += (_, _) =>
        {
            Put(window, place, Native.SW_HIDE);
            Put(window, place, Native.SW_HIDE);
            if (place.Maximised)
                window.WindowState = WindowState.Maximized;
        };
    }

    Dictionary<string, Place> Load()
    {
        // The file is read once per instance and then served from memory, so changes to it made
        // elsewhere are not seen, and the next write replaces them.
        if (_places is not null) return _places;
        try
        {
            // A missing, unreadable or malformed file, or one holding JSON null, leaves an empty
            // map, so every window opens at its default place.
            _places = File.Exists(_filePath)
                ? JsonSerializer.Deserialize<Dictionary<string, Place>>(File.ReadAllText(_filePath)) ?? []
                : [];
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            _places = [];
        }
        return _places;
    }

    static Place? Read(Window window)
    {
        var hwnd = new WindowInteropHelper(window).Handle;
        // The handle is zero if the window never got its native source, so nothing is read and
        // nothing is remembered.
        if (hwnd == IntPtr.Zero) return null;
        // Win32 rejects the call unless length is set to the structure's size.
        var wp = new Native.WINDOWPLACEMENT { length = Marshal.SizeOf<Native.WINDOWPLACEMENT>() };
        if (!Native.GetWindowPlacement(hwnd, ref wp)) return null;
        // A window closed while minimised counts as maximised if it would have restored to
        // maximised, so it reopens maximised rather than minimised.
        bool maximised = wp.showCmd == Native.SW_SHOWMAXIMIZED
            || (wp.showCmd == Native.SW_SHOWMINIMIZED && (wp.flags & Native.WPF_RESTORETOMAXIMIZED) != 0);
        // rcNormalPosition holds the restored rectangle even while the window is maximised or
        // minimised, so that is the size a maximised window returns to.
        var n = wp.rcNormalPosition;
        return new Place(n.Left, n.Top, n.Right, n.Bottom, maximised);
    }

    static void Put(Window window, Place place, int showCmd)
    {
        var hwnd = new WindowInteropHelper(window).Handle;
        if (hwnd == IntPtr.Zero) return;
        var wp = new Native.WINDOWPLACEMENT
        {
            length = Marshal.SizeOf<Native.WINDOWPLACEMENT>(),
            showCmd = showCmd,
            rcNormalPosition = new Native.RECT
            {
                Left = place.Left, Top = place.Top, Right = place.Right, Bottom = place.Bottom,
            },
        };
        Native.SetWindowPlacement(hwnd, ref wp);
    }

    static class Native
    {
        public const int SW_HIDE = 0;
        public const int SW_SHOWMINIMIZED = 2;
        public const int SW_SHOWMAXIMIZED = 3;
        public const int WPF_RESTORETOMAXIMIZED = 0x0002;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT placement);

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT { public int X; public int Y; }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT { public int Left; public int Top; public int Right; public int Bottom; }

        /// <summary>
        /// Field order must match the Win32 layout, since the structure is passed by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }
    }
}
