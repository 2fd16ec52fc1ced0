using Raldalio.Application.Help;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Raldalio.Application.DTOs.Updates;
using Raldalio.Application.Updates;
using Raldalio.Client;
using EvtaRel.UI.Services.ViewAs;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Updates;

/// <summary>
/// The "what changed" note. It opens once, after a sign-in that moved the client to a version that
/// ships something the user can now use, and never in view-as. Dismissing it in any way is the same
/// answer; the host remembers the answer on the server, not in this browser.
/// </summary>
public class WhatsNew : ComponentBase
{
    private string _eyebrow = string.Empty;
    private string _none = string.Empty;
    private IReadOnlyList<WhatsNewLineDto> _lines = [];
    private bool _open;
    private bool _recent;
    private bool _focus;
    private ElementReference _ok;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_open) return;

        builder.AddMarkupContent(0, "<div class=\"wn-scrim\"></div>");

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "wn");
        builder.AddAttribute(3, "role", "dialog");
        builder.AddAttribute(4, "aria-modal", "true");
        builder.AddAttribute(5, "aria-labelledby", "wn-title");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "wn-card");

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "wn-eyebrow");
        builder.AddContent(10, _eyebrow);
        builder.CloseElement();

        builder.OpenElement(12, "h2");
        builder.AddAttribute(13, "class", "wn-title");
        builder.AddAttribute(14, "id", "wn-title");
        builder.AddContent(15, _recent ? "What changed recently" : "What changed since you last signed in");
        builder.CloseElement();

        if (_lines.Count > 0)
        {
            builder.OpenElement(16, "ul");
            builder.AddAttribute(17, "class", "wn-lines");
            foreach (var line in _lines)
            {
                var (area, text) = ChangeLine.Split(line.Text);
                builder.OpenElement(18, "li");
                if (area is not null)
                {
                    builder.OpenElement(19, "strong");
                    builder.AddContent(20, area + ": ");
                    builder.CloseElement();
                }
                builder.AddContent(21, text);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "wn-none");
            builder.AddContent(24, _none);
            builder.CloseElement();
        }

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "wn-foot");
        builder.AddMarkupContent(27, "<span>You can read this again any time from Settings → This computer.</span>");
        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "type", "button");
        builder.AddAttribute(30, "class", "pctl wn-ok");
        builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcknowledgeAsync));
        builder.AddElementReferenceCapture(32, value => _ok = value);
        builder.AddContent(33, "Got it");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Opens on the first sign-in after an update, and only once. Called by the shell; it decides for
    /// itself whether there is anything owed, so the caller never asks a question it cannot act on.
    /// </summary>
    public async Task ShowIfOwedAsync()
    {
        // An open note is not reopened, and view-as never sees or acknowledges another user's
        // note.
        if (ViewAs.IsActive || _open) return;

        Mine? mine = await MineAsync();
        if (mine is null) return;

        // Only lines not yet seen and within the rules' window count; none means nothing is owed
        // and nothing opens.
        var fresh = WhatsNewRules.Fresh(mine.Lines, mine.Seen, mine.Since, DateTime.UtcNow);
        if (fresh.Count == 0) return;

        Open(fresh, recent: false, failed: false);
    }

    /// <summary>
    /// Reads the same lines through Settings. Nothing is marked seen, because this is not the owed
    /// note and asking again must always find it still there.
    /// </summary>
    public async Task ShowOnDemandAsync()
    {
        Mine? mine = await MineAsync();
        // A failure is said rather than shown as the nothing-to-show wording.
        Open(mine?.Lines ?? [], recent: true, failed: mine is null);
    }

    private async Task<Mine?> MineAsync()
    {
        try
        {
            // The same word from the countdown is sent when marking seen, so the server pairs the
            // acknowledgement with this sheet.
            var sheet = await Api.GetWhatsNewAsync(WhatsNewRules.Word(WhatsNewSheet.Pc));
            var reading = HelpReader.From(await Api.GetCurrentUserPermissionsAsync());

            // A value that will not parse simply shows every line.
            Version.TryParse(Updates.CurrentVersion, out var recorded);

            // Lines are filtered by the user's permissions before anything counts as fresh, so a
            // hidden screen never triggers the note.
            return new Mine(WhatsNewRules.For(reading, sheet.Lines, WhatsNewSheet.Pc, recorded), sheet.Seen, sheet.Since);
        }
        catch (Exception)
        {
            // A note that cannot be read is not worth a message of its own. The update still installed;
            // the note will come back on the next sign-in.
            return null;
        }
    }

    private void Open(IReadOnlyList<WhatsNewLineDto> lines, bool recent, bool failed)
    {
        _lines = lines;
        _recent = recent;
        _eyebrow = WhatsNewRules.Eyebrow(lines, recent);

        _none = failed
            ? "What changed could not be loaded just now. Try again in a moment."
            : $"Nothing has changed on the screens you use in the last {60} days.";

        _open = true;
        // Focus waits for the next render, since the button's reference is captured only once it
        // is rendered.
        _focus = true;
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focus || !_open) return;
        _focus = false;
        // The focus call can fail before the element is attached; the note still works without
        // focus.
        try { await _ok.FocusAsync(); } catch (Exception) { /* Nothing to hold focus against yet. */ }
    }

    private async Task AcknowledgeAsync()
    {
        // Closed before the request so a slow or failed server call never keeps the note on
        // screen.
        _open = false;

        var ids = _lines.Select(l => l.Id).ToList();
        // The on-demand note with nothing to show, or a failed read, has no ids and sends nothing.
        if (ids.Count == 0) return;

        // A lost acknowledgement only means the note comes back once more, which is the safe direction.
        try { await Api.MarkWhatsNewSeenAsync(new WhatsNewSeenRequest(WhatsNewRules.Word(WhatsNewSheet.Pc), ids)); }
        catch (Exception) { }
    }

    private sealed record Mine(
        IReadOnlyList<WhatsNewLineDto> Lines,
        IReadOnlyList<long> Seen,
        DateTime? Since);

    [Inject] private ViewAsState ViewAs { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IUpdateService Updates { get; set; } = null!;
}
