using Microsoft.JSInterop;

namespace EvtaRel.UI.Services;

/// <summary>The application's current appearance: its theme and its accent.</summary>
/// <remarks>
/// One value shared by every attached window: each change is pushed to all of
/// them and announced through <see cref="Changed"/>.
/// </remarks>
public sealed class ThemeState
{
    public const string DefaultTypefaceKey = "SegoeUI";
    public const string TakeTheThemesBrand = "Default";

    private static readonly TimeSpan WindowAnswerLimit = TimeSpan.FromSeconds(5);

    private readonly List<Window> _windows = [];
    private bool _applied;
    private bool _adopted;
    private bool _offline;

    public IReadOnlyList<string> Themes { get; } =
        ["Dark", "Light", "Soft", "Calm", "HighContrast"];

    // "Default" is not an eleventh colour - it clears the attribute and leaves
    // each theme's own base.
    public IReadOnlyList<string> Accents { get; } =
        ["Default", "Amber", "Blue", "Purple", "Violet",
         "Teal", "Green", "Rose", "Orange", "Indigo",
         "Sage"];
    public IReadOnlyList<string> Scales { get; } = ["090", "100", "115", "130"];
    public IReadOnlyList<string> Typefaces { get; } =
        ["SegoeUI", "Verdana", "Tahoma", "Calibri", "Arial", "ComicSansMS", "OpenDyslexic"];

    /// <summary>
    /// Attaches a window's JS runtime.  A window without a cancellable token is
    /// the main one and replaces any earlier main window; pop-outs leave when
    /// their token is cancelled.
    /// </summary>
    public async Task AttachAsync(IJSRuntime js, CancellationToken windowClosed = default)
    {
        // A runtime already attached is not added twice, so one window never holds two entries or
        // two watchers.
        if (windowClosed.IsCancellationRequested || _windows.Any(w => w.Js == js)) return;

        // Only the main window attaches with an uncancellable token; a new one means the old main
        // window is gone, so earlier main entries are dropped rather than left to time out on
        // every push.
        if (!windowClosed.CanBeCanceled)
        {
            foreach (var stale in _windows.Where(w => !w.Popout).ToArray())
            {
                _windows.Remove(stale);
                stale.Self?.Dispose();
            }
        }

        var window = new Window(js) { Popout = windowClosed.CanBeCanceled };
        _windows.Add(window);
        // On a token that cannot be cancelled this registers nothing, which is why main windows
        // are removed by the next main attach instead.
        windowClosed.Register(() =>
        {
            _windows.Remove(window);
            window.Self?.Dispose();
        });

        try
        {
            var module = await ModuleAsync(window);
            // The reference is created once per window and reused, so every dispose path in this
            // class releases the same handle.
            await module.InvokeVoidAsync("watchForcedColours", window.Self ??= DotNetObjectReference.Create(this));
        }
        catch (Exception ex) when (IsGone(ex))
        {
            _windows.Remove(window);
            return;
        }
        catch
        {
            // Without the watcher the window still wears what it is told.
        }

        // Once any choice has been made or adopted this session, a newly opened window is brought
        // up to it instead of being read from.
        if (_applied || _adopted)
        {
            try
            {
                await ApplyToAsync(window);
            }
            catch (Exception ex) when (IsGone(ex))
            {
                _windows.Remove(window);
            }
            catch
            {
                // One window that did not answer is not fatal.
            }
            finally
            {
                Changed?.Invoke();
            }
            return;
        }

        // Before any choice, the first window is read instead of written, so the page's own look
        // becomes the starting state rather than being overwritten by the defaults.
        await AdoptFromDocumentAsync();
        // Offline may have been switched on before anything was adopted; that push was skipped
        // then, so it happens now.
        if (_offline)
        {
            await PushAsync();
        }
    }

    /// <summary>The live background colour of each theme and accent - the swatches.</summary>
    /// <remarks>
    /// Read from the DOM rather than mirrored here: the palette rules live in
    /// the stylesheet, and a copy kept in C# would drift.
    /// </remarks>
    public async Task<Swatches> ReadSwatchesAsync()
    {
        try
        {
            var raw = await ReadRawAsync();
            var themes = SetOf(raw, "themes");
            var accents = SetOf(raw, "accents");

            return new Swatches(
                Themes.ToDictionary(t => t, t => NonBlankValueOf(themes, t.ToLowerInvariant())),
                Accents.ToDictionary(a => a, a => NonBlankValueOf(accents, a == TakeTheThemesBrand ? string.Empty : a.ToLowerInvariant())));
        }
        catch (Exception ex)
        {
            // The failure is kept as text and an empty result returned, so a swatch picker shows
            // nothing rather than throwing.
            LastSwatchError = ex.GetType().Name + ": " + ex.Message;
            return new Swatches(new Dictionary<string, string?>(), new Dictionary<string, string?>());
        }
    }

    /// <summary>
    /// Why the last <see cref="ReadSwatchesAsync"/> came back empty, or null.
    /// </summary>
    public string? LastSwatchError { get; private set; }

    // --- Writes: each one sets the value and announces it, so everyone is told. ---

    /// <summary>Wears a theme.  An unknown name is ignored.</summary>
    public Task ApplyThemeAsync(string theme)
    {
        if (!Themes.Contains(theme, StringComparer.Ordinal)) return Task.CompletedTask;
        CurrentTheme = theme;
        _applied = true;
        // High Contrast wears no accent, so switching to it resets the accent to Default;
        // switching away later does not bring the old accent back.
        if (!TakesAccent(theme))
        {
            CurrentAccent = TakeTheThemesBrand;
        }
        return PushAsync();
    }

    /// <summary>Wears an accent colour.</summary>
    public Task ApplyAccentAsync(string accent)
    {
        if (!Accents.Contains(accent, StringComparer.Ordinal)) return Task.CompletedTask;
        CurrentAccent = accent;
        _applied = true;
        return PushAsync();
    }

    /// <summary>Wears a text size.</summary>
    public Task ApplyScaleAsync(string scale)
    {
        if (!Scales.Contains(scale, StringComparer.Ordinal)) return Task.CompletedTask;
        CurrentScale = scale;
        _applied = true;
        return PushAsync();
    }

    /// <summary>Wears a typeface.</summary>
    public Task ApplyTypefaceAsync(string typeface)
    {
        if (!Typefaces.Contains(typeface, StringComparer.Ordinal)) return Task.CompletedTask;
        CurrentTypeface = typeface;
        _applied = true;
        return PushAsync();
    }

    /// <summary>Turns "More colour" on or off.</summary>
    public Task ApplyMoreColourAsync(bool on)
    {
        MoreColour = on;
        _applied = true;
        return PushAsync();
    }

    /// <summary>
    /// Wears a backdrop - the pattern behind everything - with its tint and
    /// line strength.
    /// </summary>
    public Task ApplyBackdropAsync(string pattern, string tint, string lines)
    {
        // Pattern, tint and line strength are normalised by BackdropLook before they are stored,
        // so what is kept may differ from what was passed.
        Backdrop = BackdropLook.Pattern(pattern);
        Tint = BackdropLook.Tint(tint);
        Lines = BackdropLook.LineStrength(lines);
        _applied = true;
        return PushAsync();
    }

    /// <summary>
    /// Wears the scrollbars' size, whether they are always shown, and their colour.
    /// </summary>
    public Task ApplyScrollbarsAsync(string size, bool always, string colour)
    {
        ScrollSize = ScrollbarLook.Size(size);
        ScrollAlways = always;
        ScrollColour = ScrollbarLook.Colour(colour);
        _applied = true;
        return PushAsync();
    }

    /// <summary>Whether a theme's look still gets laid over the cards.</summary>
    public bool ColouredCards { get; private set; }

    /// <summary>Turns the coloured cards on or off.</summary>
    public void ApplyColouredCards(bool on)
    {
        // Only a real change announces, so handlers of Changed can call this without looping.
        if (ColouredCards == on) return;
        ColouredCards = on;
        Changed?.Invoke();
    }

    /// <summary>Whether "More colour" is on.</summary>
    public bool MoreColour { get; private set; }

    /// <summary>The attribute for the typeface.  "" means Segoe UI, so none is worn.</summary>
    private string TypefaceAttribute =>
        CurrentTypeface == DefaultTypefaceKey ? string.Empty : CurrentTypeface.ToLowerInvariant();

    /// <summary>Wears the current choices onto <c>&lt;html&gt;</c> in every attached window.</summary>
    public async Task PushAsync()
    {
        try
        {
            // Every answer is bounded; a window that has gone is forgotten.
            foreach (var window in _windows.ToArray())
            {
                try
                {
                    // A window stuck past five seconds is left in the list; only a disconnected or
                    // disposed one is dropped.
                    await ApplyToAsync(window).WaitAsync(WindowAnswerLimit);
                }
                catch (Exception ex) when (IsGone(ex))
                {
                    _windows.Remove(window);
                }
                catch
                {
                    // One window that did not answer does not take the others
                    // with it.
                }
            }
        }
        finally
        {
            // Changed is raised even when every window failed, since the stored choices have still
            // changed.
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Wear the offline look without forgetting the user's, or let go again.
    /// </summary>
    /// <remarks>
    /// Offline is not a theme anyone has chosen, so it does not go through
    /// <see cref="ApplyThemeAsync"/>.  Does nothing to the windows until a
    /// theme has been applied or adopted in this session.
    /// </remarks>
    public Task WearOfflineAsync(bool on)
    {
        // Repeated reports of the same connectivity state do not push again.
        if (_offline == on) return Task.CompletedTask;
        _offline = on;
        // Before anything is applied or adopted, pushing would paint the defaults over the page's
        // own look; the flag is kept and worn later by AttachAsync.
        if (!_applied && !_adopted) return Task.CompletedTask;
        return PushAsync();
    }

    /// <summary>Whether the offline look is what the document wears right now.</summary>
    public bool WearsOffline =>
        _offline && DocumentLookRules.Wear(CurrentTheme, AccentAttribute, ForcedColoursOn, true).Theme == DocumentLookRules.OfflineTheme;

    /// <summary>Whether the platform is forcing its own colour scheme.</summary>
    public bool ForcedColoursOn { get; private set; }

    private static async Task<bool> ForcedColoursAsync(IJSObjectReference module)
    {
        try
        {
            return await module.InvokeAsync<bool>("forcedColours");
        }
        catch (Exception ex) when (!IsGone(ex))
        {
            return false;
        }
    }

    /// <summary>The platform has changed its mind; wear the rule again.</summary>
    [JSInvokable]
    public Task ForcedColoursChanged() => PushAsync();

    private static bool IsGone(Exception ex) => ex is JSDisconnectedException or ObjectDisposedException;

    /// <summary>
    /// Wear every one of the per-document attributes in one window.
    /// </summary>
    private async Task ApplyToAsync(Window window)
    {
        var module = await ModuleAsync(window);

        // A forced platform colour scheme outranks everything chosen here.
        var forced = await ForcedColoursAsync(module);
        // The last window asked decides ForcedColoursOn, since it is one flag shared by all
        // windows.
        ForcedColoursOn = forced;
        var (theme, accent) = DocumentLookRules.Wear(CurrentTheme, AccentAttribute, forced, _offline);
        // Backdrop and scrollbars are resolved against the worn theme, not the chosen one, so a
        // forced or offline look can override them too.
        var (backdrop, tint, lines) = BackdropLook.Wear(theme, Backdrop, Tint, Lines);
        var (scrollSize, always, colour) = ScrollbarLook.Wear(theme, ScrollSize, ScrollAlways, ScrollColour);
        await module.InvokeVoidAsync("apply", theme, accent,
            CurrentScale, TypefaceAttribute, DocumentLookRules.Colour(theme, MoreColour),
            backdrop, tint, lines, scrollSize, always, colour);
    }

    /// <summary>The attribute the accent is painted with.  Empty when it is Default, which paints nothing.</summary>
    private string AccentAttribute => CurrentAccent == TakeTheThemesBrand ? string.Empty : CurrentAccent.ToLowerInvariant();

    private static async Task<IJSObjectReference> ModuleAsync(Window window) =>
        window.Module ??= await window.Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/theme.js");

    /// <summary>
    /// Asks the most recently attached window first, falling back to earlier
    /// ones when a window has gone or does not answer in time.
    /// </summary>
    private async Task<T> OnAnyWindowAsync<T>(Func<IJSObjectReference, Task<T>> call)
    {
        // Walking backwards lets a gone window be removed at i without skipping the next one to
        // ask.
        for (var i = _windows.Count - 1; i >= 0; i--)
        {
            var window = _windows[i];
            try
            {
                return await AskAsync(window, call).WaitAsync(WindowAnswerLimit);
            }
            catch (Exception ex) when (IsGone(ex))
            {
                _windows.Remove(window);
            }
            catch (TimeoutException)
            {
            }
        }
        // Also reached when every window timed out or none is attached.
        throw new InvalidOperationException("No webview is attached yet.");
    }

    private static async Task<T> AskAsync<T>(Window window, Func<IJSObjectReference, Task<T>> call)
    {
        var module = await ModuleAsync(window);
        return await call(module);
    }

    private sealed class Window(IJSRuntime js)
    {
        public IJSRuntime Js { get; } = js;
        public IJSObjectReference? Module { get; set; }
        public bool Popout { get; init; }
        public DotNetObjectReference<ThemeState>? Self { get; set; }
    }

    /// <summary>The swatch colours per theme and per accent.</summary>
    public sealed record Swatches(IReadOnlyDictionary<string, string?> Themes, IReadOnlyDictionary<string, string?> Accents);

    /// <summary>The value stored under a key, or null.</summary>
    internal static string? ValueOf(Dictionary<string, string>? from, string key) =>
        from is not null && from.TryGetValue(key, out var v) ? v : null;

    // Holds a worn value only against the vocabulary this state actually
    // paints - so a webview carrying one it has never heard of is wearing
    // nothing.
    internal static string? InVocabulary(IReadOnlyList<string> vocabulary, string? lower) =>
        !string.IsNullOrEmpty(lower) ? vocabulary.FirstOrDefault(v => v.ToLowerInvariant() == lower) : null;

    /// <summary>One of the two sets out of what theme.js read.</summary>
    internal static Dictionary<string, string>? SetOf(Dictionary<string, Dictionary<string, string>>? read, string key) =>
        read is not null && read.TryGetValue(key, out var v) ? v : null;

    internal static string? NonBlankValueOf(Dictionary<string, string>? from, string key) =>
        from is not null && from.TryGetValue(key, out var v) && !string.IsNullOrWhiteSpace(v) ? v : null;

    private Task<Dictionary<string, Dictionary<string, string>>?> ReadRawAsync() =>
        OnAnyWindowAsync(m => m.InvokeAsync<Dictionary<string, Dictionary<string, string>>?>("readSwatches",
            Themes.Select(t => t.ToLowerInvariant()).ToArray(),
            Accents.Select(a => a == TakeTheThemesBrand ? string.Empty : a.ToLowerInvariant()).ToArray(),
            // Offline is not a theme anyone has chosen, but when it is worn
            // it is read as well.
            WearsOffline ? CurrentTheme.ToLowerInvariant() : string.Empty).AsTask());

    // Adopted once per session, from an attached window.  Under a forced
    // colour scheme the remembered choices are read; otherwise what the page
    // already has.
    private async Task AdoptFromDocumentAsync()
    {
        try
        {
            // Current is always read, since text size, typeface and scrollbar size and visibility
            // are taken from the page even under a forced scheme.
            var current = await OnAnyWindowAsync(m => m.InvokeAsync<Dictionary<string, string>?>("current").AsTask());
            var forced = await OnAnyWindowAsync(ForcedColoursAsync);
            // Under a forced scheme the page shows the high-contrast look, not the user's, so
            // theme, accent, colour and backdrop come from what was remembered instead.
            var stored = forced
                ? await OnAnyWindowAsync(m => m.InvokeAsync<Dictionary<string, string>?>("remembered").AsTask())
                : current;

            // What is wearing, adopted as it stands.  Not pushed back.
            var any = stored;
            ForcedColoursOn = forced;
            // A value outside the lists leaves the default in place, so an unknown attribute never
            // becomes the current theme.
            if (InVocabulary(Themes, ValueOf(any, "theme")) is { } theme)
            {
                CurrentTheme = theme;
            }
            CurrentAccent = TakesAccent(CurrentTheme) ? (InVocabulary(Accents, ValueOf(any, "accent")) ?? TakeTheThemesBrand) : TakeTheThemesBrand;

            // Text size and typeface are asked of the page itself.
            if (InVocabulary(Scales, ValueOf(current, "scale")) is { } scale)
            {
                CurrentScale = scale;
            }
            CurrentTypeface = InVocabulary(Typefaces, ValueOf(current, "typeface")) ?? DefaultTypefaceKey;

            // Anything but the exact "more" value reads as off.
            MoreColour = ValueOf(any, "colour") == DocumentLookRules.MoreColour;

            Backdrop = BackdropLook.Pattern(ValueOf(any, "backdrop"));
            Tint = BackdropLook.Tint(ValueOf(any, "tint"));
            Lines = BackdropLook.LineStrength(ValueOf(any, "lines"));

            ScrollSize = ScrollbarLook.Size(ValueOf(current, "scrollsize"));
            ScrollAlways = ScrollbarLook.AlwaysShown(ValueOf(current, "scrollshow"));
            ScrollColour = ScrollbarLook.Colour(ValueOf(any, "scrollcolour"));
        }
        catch
        {
            // No attached webview to ask: keep the defaults.
        }
        finally
        {
            // Set even on failure, so later offline switches push instead of waiting for an
            // adoption that never came.
            _adopted = true;
            Changed?.Invoke();
        }
    }

    /// <summary>Remembers the currently applied choices on this machine.</summary>
    public async Task RememberOnThisMachineAsync()
    {
        try
        {
            // Only one window is asked, as the choices are kept per machine rather than per
            // window.
            await OnAnyWindowAsync(async m =>
            {
                // The user's own theme is stored, never the worn offline or forced one; scrollbar
                // visibility goes as "always" or "hover".
                await m.InvokeVoidAsync("remember", CurrentTheme.ToLowerInvariant(), AccentAttribute,
                    CurrentScale, TypefaceAttribute, MoreColour ? DocumentLookRules.MoreColour : string.Empty,
                    Backdrop, Tint, Lines, ScrollSize, ScrollAlways ? "always" : "hover", ScrollColour);
                return true;
            });
        }
        catch
        {
            // Nothing to ask: nothing has been remembered.
        }
    }

    /// <summary>Whether the current theme is one on which an accent can be worn.</summary>
    public bool CurrentThemeTakesAccent => TakesAccent(CurrentTheme);

    /// <summary>
    /// Compared by exact name, as stored in CurrentTheme, not by the lower-cased document value.
    /// </summary>
    private static bool TakesAccent(string theme) => theme != "HighContrast";

    public string DefaultAccent => TakeTheThemesBrand;

    public string CurrentTheme { get; private set; } = "Calm";
    public string CurrentAccent { get; private set; } = "Default";

    /// <summary>The size of the text.</summary>
    public string CurrentScale { get; private set; } = "100";

    /// <summary>The typeface worn over the whole application.</summary>
    public string CurrentTypeface { get; private set; } = "SegoeUI";

    /// <summary>The backdrop pattern, its tint and its line strength.</summary>
    public string Backdrop { get; private set; } = "none";
    public string Tint { get; private set; } = "none";
    public string Lines { get; private set; } = "light";

    /// <summary>The scrollbars' look - see <see cref="ApplyScrollbarsAsync"/>.</summary>
    public string ScrollSize { get; private set; } = "standard";
    public string ScrollColour { get; private set; } = "quiet";
    public bool ScrollAlways { get; private set; }

    public event Action? Changed;
}
