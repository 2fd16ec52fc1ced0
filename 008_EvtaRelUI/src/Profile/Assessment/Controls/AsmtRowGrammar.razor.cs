/*
 * Shows a punctuation and spelling check of one row's text, fetched through
 * AsmtGrammarCheck.RunAsync with the injected API client when the component first initialises. The
 * text that was sent is kept in _checked and compared with the current Text parameter to tell
 * whether the proposal is out of date. While loading, the panel shows a waiting line. Once the
 * result arrives it shows the proposed text with changed stretches marked, the list of corrections
 * and an optional note. The footer offers either using the proposal, which hands its text to
 * OnUse, or checking again when the row has changed, plus a button that raises OnClose.
 */
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Controls;

// One row's punctuation and spelling.
public class AsmtRowGrammar : ComponentBase
{
    [Parameter, EditorRequired] public string Text { get; set; } = string.Empty;

    [Parameter, EditorRequired] public string Label { get; set; } = string.Empty;

    [Parameter] public EventCallback<string> OnUse { get; set; }

    [Parameter] public EventCallback OnClose { get; set; }

    [Inject] IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The exact text the current proposal was made from; empty until the first check starts.
    /// </summary>
    string _checked = string.Empty;
    EvtaRel.UI.Components.DsGrammarProposal? _proposal;
    /// <summary>
    /// True once the parent passes a Text that differs from what was checked, for example after the
    /// row is edited while the panel is open.
    /// </summary>
    bool Stale => Text != _checked;

    /// <summary>
    /// Examples: no proposal gives an empty string, zero entries give "Nothing to correct", one
    /// gives "1 correction", and four give "4 corrections".
    /// </summary>
    string Count =>
        _proposal is null ? string.Empty
        : _proposal.Fixes.Count == 0 ? "Nothing to correct"
        : _proposal.Fixes.Count == 1 ? "1 correction"
        : $"{_proposal.Fixes.Count} corrections";

    /// <summary>
    /// Blazor renders once before the awaited check finishes and again when it completes, so the
    /// first paint shows the loading line.
    /// </summary>
    protected override Task OnInitializedAsync() => CheckAsync();

    async Task CheckAsync()
    {
        // Recording the text before awaiting ties the proposal to _checked even if Text changes
        // during the call.
        _checked = Text;
        // Clearing the old proposal first puts the panel back into its loading state while a
        // repeat check runs, instead of showing corrections made for the earlier text.
        _proposal = null;
        _proposal = await AsmtGrammarCheck.RunAsync(Api, _checked, Label);
    }

    async Task UseAsync()
    {
        // Copying the proposal to a local keeps the null check and the hand-off on the same
        // proposal.
        var p = _proposal;
        // The button that calls this is only drawn when nothing is stale, but Text can change
        // between that render and the click, so the check is made again here.
        if (p is null || Stale) return;
        await OnUse.InvokeAsync(p.Text);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "abpan asmt-adj rgram");
        builder.AddAttribute(2, "aria-label", "Punctuation and spelling, " + Label);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "abph");
        builder.AddMarkupContent(5, "<span class=\"lbl\">Punctuation and spelling</span>\r\n        <span class=\"asmt-flex\"></span>");
        if (_proposal is not null)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "mut");
            builder.AddContent(8, Count);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n    ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "abpb");
        builder.AddAttribute(12, "data-mode", "prop");
        builder.AddAttribute(13, "aria-live", "polite");
        if (_proposal is null)
        {
            builder.AddMarkupContent(14, "<span class=\"mut\">Raldalio is reading the punctuation and spelling…</span>");
        }
        else if (_proposal.Fixes.Count == 0)
        {
            builder.AddMarkupContent(15, "<span class=\"mut\">The punctuation and spelling are already right.</span>");
        }
        else
        {
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "rgram-t");
            // Marks are computed against _checked rather than Text, because _checked is the text
            // the proposal corrects.
            foreach (var segment in EvtaRel.UI.Components.DsGrammarMarks.Of(_checked, _proposal.Text))
            {
                if (segment.Changed)
                {
                    builder.OpenElement(18, "mark");
                    builder.AddContent(19, segment.Text);
                    builder.CloseElement();
                }
                else
                {
                    builder.AddContent(20, segment.Text);
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n            ");
            builder.OpenElement(22, "ul");
            builder.AddAttribute(23, "class", "rgram-l");
            builder.AddAttribute(24, "aria-label", "The corrections");
            foreach (var fix in _proposal.Fixes)
            {
                builder.OpenElement(25, "li");
                builder.AddContent(26, fix);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // The note is shown whenever it is present, whether or not there were corrections.
        var note = _proposal?.Note;
        if (!string.IsNullOrEmpty(note))
        {
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "mut");
            builder.AddContent(29, note);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n    ");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "abpf");
        // Both footer actions appear only when there is at least one correction, so with none, a
        // stale row gets no "Check again" button.
        if (_proposal?.Fixes is { Count: > 0 })
        {
            if (Stale)
            {
                builder.OpenElement(33, "button");
                builder.AddAttribute(34, "type", "button");
                builder.AddAttribute(35, "class", "cta");
                // Re-running clears the proposal, so the body falls back to the loading line until
                // the new result arrives.
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckAsync));
                builder.AddContent(37, "Check again");
                builder.CloseElement();
                builder.AddMarkupContent(38, "\r\n                ");
                builder.AddMarkupContent(39, "<span class=\"mut\">The row has changed since this was read.</span>");
            }
            else
            {
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "type", "button");
                builder.AddAttribute(42, "class", "cta");
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UseAsync));
                builder.OpenComponent<AsmtGlyph>(44);
                builder.AddComponentParameter(45, "Kind", "tick");
                builder.AddComponentParameter(46, "Size", "12px");
                builder.AddComponentParameter(47, "Stroke", 2.2);
                builder.CloseComponent();
                builder.AddContent(48, "Use it");
                builder.CloseElement();
                builder.AddMarkupContent(49, "\r\n                ");
                builder.AddMarkupContent(50, "<span class=\"mut\">No wording changed.</span>");
            }
        }
        builder.AddMarkupContent(51, "<span class=\"asmt-flex\"></span>\r\n        ");
        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "type", "button");
        builder.AddAttribute(54, "class", "asmt-lk");
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
        // When corrections are on offer, leaving the panel is labelled as discarding them;
        // otherwise it is simply closing.
        builder.AddContent(56, _proposal?.Fixes is { Count: > 0 } ? "Discard" : "Close");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
