using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using HybridWebView = EvtaRel.Hybrid.HybridWebView;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// The Blazor shell's theme, measured, as the PIN windows read it: the page's
/// colour tokens, body and caption sizes and font, as the renderer resolves
/// them. When high contrast is on, when there is no web view to ask, or when
/// the page does not answer in time, the platform colours apply instead.
/// </summary>
internal sealed record PinWindowLook(
    IReadOnlyDictionary<string, Brush> Brushes,
    double BodySize,
    double CaptionSize,
    FontFamily Font,
    bool FromTheme,
    bool Dark)
{
    public const string Surface = "PinSurface";
    public const string Text = "PinText";
    public const string Secondary = "PinSecondary";
    public const string Label = "PinLabel";
    public const string Border = "PinBorder";
    public const string Button = "PinButton";
    public const string ButtonText = "PinButtonText";
    public const string ControlBorder = "PinControlBorder";
    public const string Input = "PinInput";
    public const string InputBorder = "PinInputBorder";
    public const string Hover = "PinHover";
    public const string HoverText = "PinHoverText";
    public const string Focus = "PinFocus";
    public const string Accent = "PinAccent";
    public const string OnAccent = "PinOnAccent";
    public const string WarnBackground = "PinWarnBackground";
    public const string WarnBar = "PinWarnBar";
    public const string WarnText = "PinWarnText";
    public const string ErrorBackground = "PinErrorBackground";
    public const string ErrorText = "PinErrorText";
    public const string Disabled = "PinDisabled";

    /// <summary>Resource keys for the body and caption sizes, the title size
    /// (1.2 × body) and the typeface.</summary>
    public const string BodySizeKey = "PinBodySize";
    public const string CaptionSizeKey = "PinCaptionSize";
    public const string TitleSizeKey = "PinTitleSize";
    public const string FontKey = "PinFont";

    private const string FallbackFont = "Segoe UI Variable Text, Segoe UI";

    /// <summary>Resource key → the CSS custom property the page resolves for
    /// it.</summary>
    internal static readonly IReadOnlyList<(string Token, string Css)> Tokens = new (string Token, string Css)[]
    {
        (Surface, "--surface-raised"),
        (Text, "--text-primary"),
        (Secondary, "--text-secondary"),
        (Label, "--text-label"),
        (Border, "--border-subtle"),
        (ButtonText, "--text-primary"),
        (ControlBorder, "--border-control"),
        (Input, "--surface-inset"),
        (InputBorder, "--border-input"),
        (Hover, "--surface-overlay-hover"),
        (HoverText, "--text-primary"),
        (Focus, "--border-focus"),
        (Accent, "--brand-primary"),
        (OnAccent, "--text-on-accent"),
        (WarnBackground, "--semantic-warning-background"),
        (WarnBar, "--semantic-warning"),
        (WarnText, "--semantic-warning-text"),
        (ErrorBackground, "--semantic-error-background"),
        (ErrorText, "--semantic-error-text"),
        (Disabled, "--text-disabled"),
    };

    /// How long <see cref="ForAsync"/> waits for the page's answer before it
    /// falls back to the system look.
    public static readonly TimeSpan ReadBudget = TimeSpan.FromSeconds(1);

    /// <summary>The rgb()/rgba() form computed style reports colours in.</summary>
    private static readonly Regex RgbPattern = new(
        @"^rgba?\(\s*([\d.]+)[\s,]+([\d.]+)[\s,]+([\d.]+)(?:\s*[,/]\s*([\d.]+)(%)?)?\s*\)$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>One script that returns every token, both type sizes, the
    /// font and the colour scheme as the renderer resolves them — a single
    /// round trip, each token probed through <c>var()</c>.</summary>
    internal static string Script()
    {
        // Distinct drops repeated properties such as --text-primary, which three tokens share, so
        // the script probes each property once and the answer holds one value per property name.
        string names = string.Join(",", Tokens.Select(t => t.Css).Distinct().Select(t => $"'{t}'"));
        // The probe must sit in the document for var() to resolve against the page's custom
        // properties; display none keeps it from affecting layout, and it is removed before the
        // result is returned.
        return "(() => { const names = [" + names + "]; const probe = document.createElement('span');"
            + " probe.style.display = 'none'; (document.body || document.documentElement).appendChild(probe);"
            + " const out = {}; for (const n of names) { probe.style.color = 'var(' + n + ')'; out[n] = getComputedStyle(probe).color; }"
            + " probe.style.fontSize = 'var(--font-size-body)'; out['body'] = getComputedStyle(probe).fontSize;"
            + " probe.style.fontSize = 'var(--font-size-caption)'; out['caption'] = getComputedStyle(probe).fontSize;"
            + " out['font'] = getComputedStyle(document.body || document.documentElement).fontFamily;"
            + " out['scheme'] = getComputedStyle(document.documentElement).colorScheme; probe.remove();"
            + " return JSON.stringify(out); })()";
    }

    /// <summary>The look of the page hosted in <paramref name="owner"/>'s web
    /// view, or the system look under high contrast, without a web view, on
    /// a late or incomplete answer, or on any failure.</summary>
    public static async Task<PinWindowLook> ForAsync(Window owner)
    {
        // High contrast skips the page entirely, so the system colours always win there, even when
        // a web view is present.
        var core = SystemParameters.HighContrast || owner is null
            ? null
            : WebViewOf(owner)?.WebView?.CoreWebView2;
        if (core is null)
        {
            // No web view, or one whose CoreWebView2 is not yet initialised, gives the system look
            // rather than waiting.
            return System();
        }

        try
        {
            var read = core.ExecuteScriptAsync(Script());
            // The script task is not cancelled on timeout; it may still finish later, but its
            // answer is ignored.
            if (await Task.WhenAny(read, Task.Delay(ReadBudget)) != read)
            {
                return System();
            }

            // ExecuteScriptAsync returns the script's result as JSON, and the script itself
            // returns a JSON string, so the answer is parsed twice in Parse.
            return Parse(await read) ?? System();
        }
        catch
        {
            return System();
        }
    }

    /// <summary>A brush the apps can put into a resource dictionary: frozen, so
    /// no consumer ever attaches to it.</summary>
    private static SolidColorBrush Frozen(Color colour)
    {
        var brush = new SolidColorBrush(colour);
        brush.Freeze();
        return brush;
    }

    /// <summary>The look the <paramref name="scriptAnswer"/> of
    /// <see cref="Script"/> gives, or <see langword="null"/> when it is not
    /// well-formed, misses a colour token or has no usable body size. A
    /// missing caption size takes the body size; the default font applies
    /// only when the page reports no font at all.</summary>
    internal static PinWindowLook? Parse(string scriptAnswer)
    {
        Dictionary<string, string?>? values;
        try
        {
            // The first pass unwraps the JSON string literal; a null literal ends as null values
            // and so as a null look.
            var inner = JsonSerializer.Deserialize<string>(scriptAnswer);
            values = inner is null ? null : JsonSerializer.Deserialize<Dictionary<string, string?>>(inner);
        }
        catch (JsonException)
        {
            return null;
        }
        if (values is null)
        {
            return null;
        }

        // Button is never read from the page: the themed button background is always transparent,
        // while the system look uses the control brush.
        var brushes = new Dictionary<string, Brush>(StringComparer.Ordinal) { [Button] = Frozen(Colors.Transparent) };
        foreach (var (token, css) in Tokens)
        {
            // One missing or non-rgb token rejects the whole answer, so a themed look never mixes
            // page and system colours.
            if (!values.TryGetValue(css, out var value) || CssColour(value) is not { } colour)
            {
                return null;
            }

            brushes[token] = Frozen(colour);
        }

        double bodySize;
        if (!values.TryGetValue("body", out var body) || Pixels(body) is not { } parsed)
        {
            return null;
        }

        bodySize = parsed;
        // A missing or out-of-range caption size falls back to the body size rather than failing.
        var captionSize = values.TryGetValue("caption", out var caption) && Pixels(caption) is { } caption1px
            ? caption1px : bodySize;
        // Only an absent font key gives the fallback; a present but blank value also reaches it
        // through Typefaces.
        var font = new FontFamily(values.TryGetValue("font", out var typeface)
            ? Typefaces(typeface) : FallbackFont);
        // Computed color-scheme may be a list such as "light dark"; only exactly "dark" counts as
        // dark.
        var dark = values.TryGetValue("scheme", out var scheme) && scheme!.Trim() == "dark";
        return new PinWindowLook(brushes, bodySize, captionSize, font, true, dark);
    }

    /// <summary>The platform colours, used under high contrast and whenever
    /// the page's theme cannot be read.</summary>
    public static PinWindowLook System()
    {
        var brushes = new Dictionary<string, Brush>(StringComparer.Ordinal)
        {
            [Surface] = SystemColors.WindowBrush,
            [Text] = SystemColors.WindowTextBrush,
            [Secondary] = SystemColors.WindowTextBrush,
            [Label] = SystemColors.WindowTextBrush,
            [Border] = SystemColors.WindowTextBrush,
            [Button] = SystemColors.ControlBrush,
            [ButtonText] = SystemColors.ControlTextBrush,
            [ControlBorder] = SystemColors.ControlTextBrush,
            [Input] = SystemColors.WindowBrush,
            [InputBorder] = SystemColors.WindowTextBrush,
            [Hover] = SystemColors.HighlightBrush,
            [HoverText] = SystemColors.HighlightTextBrush,
            [Focus] = SystemColors.HighlightBrush,
            [Accent] = SystemColors.HighlightBrush,
            [OnAccent] = SystemColors.HighlightTextBrush,
            [WarnBackground] = SystemColors.WindowBrush,
            [WarnBar] = SystemColors.WindowTextBrush,
            [WarnText] = SystemColors.WindowTextBrush,
            [ErrorBackground] = SystemColors.WindowBrush,
            [ErrorText] = SystemColors.WindowTextBrush,
            [Disabled] = SystemColors.GrayTextBrush,
        };
        // A message font size of zero or less gives 15; otherwise it is raised to at least 14. The
        // caption is then 2 below, never under 12, e.g. body 14 gives caption 12.
        var bodySize = SystemFonts.MessageFontSize > 0
            ? Math.Max(SystemFonts.MessageFontSize, 14) : 15;
        return new PinWindowLook(brushes,
            bodySize,
            Math.Max(bodySize - 2, 12),
            new FontFamily(FallbackFont),
            FromTheme: false,
            Dark: false);
    }

    /// <summary>Writes the look's brushes into a window's resources, with the
    /// body and caption sizes, the title size at 1.2 × body, and the
    /// typeface.</summary>
    public void ApplyTo(ResourceDictionary resources)
    {
        foreach (var (key, brush) in Brushes)
        {
            resources[key] = brush;
        }

        resources[BodySizeKey] = BodySize;
        resources[CaptionSizeKey] = CaptionSize;
        // Rounded to whole units, e.g. body 15 gives 18 and body 14 gives 16.8, rounded to 17.
        resources[TitleSizeKey] = Math.Round(BodySize * 1.2);
        resources[FontKey] = Font;
    }

    /// <summary>The colour of a computed-style <c>rgb()</c>/<c>rgba()</c>
    /// value, or <see langword="null"/> for anything else.</summary>
    internal static Color? CssColour(string? css)
    {
        // Channels above 255 or below 0 are clamped; fractional channels are rounded, e.g. 127.5
        // gives 128 under banker's rounding.
        static byte Channel(string value) =>
            (byte)Math.Clamp(Math.Round(double.Parse(value, CultureInfo.InvariantCulture)), 0, 255);

        if (string.IsNullOrWhiteSpace(css))
        {
            return null;
        }

        var text = css.Trim();
        var rgb = RgbPattern.Match(text);
        if (!rgb.Success)
        {
            return null;
        }

        var red = Channel(rgb.Groups[1].Value);
        var green = Channel(rgb.Groups[2].Value);
        var blue = Channel(rgb.Groups[3].Value);
        var opacity = 1.0;
        if (rgb.Groups[4].Success)
        {
            // Alpha is 0–1 unless followed by %, e.g. 50% becomes 0.5 and then 128 after scaling
            // by 255 and rounding.
            opacity = double.Parse(rgb.Groups[4].Value, CultureInfo.InvariantCulture);
            if (rgb.Groups[5].Success)
            {
                opacity /= 100;
            }
        }

        return Color.FromArgb((byte)Math.Clamp(Math.Round(opacity * 255), 0, 255), red, green, blue);
    }

    /// <summary>A computed size in pixels, or <see langword="null"/> when it
    /// is not a <c>px</c> value above 0 and below 200.</summary>
    internal static double? Pixels(string? css)
    {
        if (string.IsNullOrWhiteSpace(css))
        {
            return null;
        }

        var text = css.Trim();
        if (!text.EndsWith("px", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Negated comparisons also reject NaN, which fails every comparison; text[..^2] drops the
        // px suffix, e.g. "15.5px" gives 15.5.
        if (!double.TryParse(text[..^2], NumberStyles.Float, CultureInfo.InvariantCulture, out var pixels)
            || !(pixels > 0) || !(pixels < 200))
        {
            return null;
        }

        return pixels;
    }

    /// <summary>The family list the page resolved, without quotes and generic
    /// keywords, with Segoe UI added last.</summary>
    internal static string Typefaces(string? cssList)
    {
        if (string.IsNullOrWhiteSpace(cssList))
        {
            return FallbackFont;
        }

        // Generic CSS keywords name no installed family, so they are dropped before the list goes
        // to WPF.
        string[] generic = { "serif", "sans-serif", "monospace", "cursive", "fantasy", "system-ui", "ui-sans-serif", "ui-serif", "-apple-system", "emoji", "math", "fangsong" };
        var faces = cssList.Split(',')
            .Select(face => face.Trim().Trim('"', '\'').Trim())
            .Where(face => face.Length > 0 && !generic.Contains(face, StringComparer.OrdinalIgnoreCase))
            .ToList();
        // Segoe UI is always last, so a list of only generics still yields a usable face; Distinct
        // removes it if the page already named it.
        faces.Add("Segoe UI");
        return string.Join(", ", faces.Distinct(StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>The first Blazor web view in <paramref name="node"/>'s logical
    /// tree, the node itself included.</summary>
    internal static HybridWebView? WebViewOf(DependencyObject node)
    {
        if (node is HybridWebView webView)
        {
            return webView;
        }

        // Depth-first over the logical tree only, so a web view reachable only through the visual
        // tree, such as inside a template, is not found.
        foreach (var child in LogicalTreeHelper.GetChildren(node).OfType<DependencyObject>())
        {
            if (WebViewOf(child) is { } found)
            {
                return found;
            }
        }

        return null;
    }
}
