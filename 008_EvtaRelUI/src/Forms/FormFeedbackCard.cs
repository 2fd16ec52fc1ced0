/*
 * Shows the notes written on a form record and, when the record allows it, a box to write one
 * more. The typed text is kept in _note, updated on every keystroke, and registered with the
 * editor registry, so the card reports unsent work while the box is not blank; disposing the card
 * ends that registration. Send trims the note and hands it to OnSend, whose answer decides whether
 * the box clears. Labels and hints change with whether the record is the viewer's own and whether
 * it was sent back.
 */
using Raldalio.Application.DTOs.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Forms;

/// <summary>
/// What somebody wrote on a form, and the box to add to it.
///
/// Every form that carries feedback shows this the same way: the writer sees their own reply
/// against the report, and anybody upstream with the right to write adds one. The card says who
/// the note goes to and whether it moves the report, so the answer to those two questions stops
/// being something a reader has to work out.
/// </summary>
public partial class FormFeedbackCard : ComponentBase, IDisposable
{
    /// <summary>
    /// The draft text: it drives the Send button, the grammar check and the unsent-work report, and
    /// it is cleared only after a send that succeeded.
    /// </summary>
    private string _note = "";

    /// <summary>
    /// The registration handle returned by Track; Dispose releases it.
    /// </summary>
    private IDisposable? _tracked;
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "fm-card");
        __builder.AddAttribute(2, "aria-label", Title);
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "fm-cardh");
        __builder.OpenElement(5, "span");
        __builder.AddAttribute(6, "class", "fm-cardt");
        __builder.AddContent(7, Title);
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\r\n        <span class=\"fm-gap\"></span>\r\n        ");
        __builder.OpenElement(9, "span");
        __builder.AddAttribute(10, "class", "fm-k");
        __builder.AddContent(11, "Seen by ");
        // Falls back to "the reporter" when the record names nobody.
        __builder.AddContent(12, (Record.FeedbackTo ?? "the reporter"));
        __builder.AddContent(13, ", their team leader and senior management");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\r\n    ");
        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "fm-cardb");
        // The empty line shows only when there is nothing to read and no box to write in; when the
        // box shows, it stands in instead.
        if (Record.Feedback.Count == 0 && !Record.CanWriteFeedback)
        {
            __builder.AddMarkupContent(17, "<span class=\"fm-k\">No feedback was written.</span>");
        }
        // Notes are shown in the order the record gives them.
        foreach (var feedback in Record.Feedback)
        {
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "fm-frow");
            __builder.OpenElement(20, "span");
            __builder.AddAttribute(21, "class", "fm-flab");
            __builder.AddContent(22, feedback.Who);
            __builder.AddMarkupContent(23, "<br>");
            __builder.OpenElement(24, "span");
            __builder.AddAttribute(25, "class", "fm-k");
            __builder.AddContent(26, FormThreadWords.When(feedback.At));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n                ");
            __builder.OpenElement(28, "span");
            __builder.AddAttribute(29, "class", "fm-fval fm-quote");
            __builder.AddContent(30, feedback.Note);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (Record.CanWriteFeedback)
        {
            __builder.OpenElement(31, "label");
            __builder.AddAttribute(32, "class", "fm-compose-f");
            __builder.OpenElement(33, "span");
            // On one's own record the wording is a reply; on others it names the person the
            // feedback goes to.
            __builder.AddContent(34, Mine ? "Reply about this incident" : "Feedback to " + Record.FeedbackTo + " on this incident");
            __builder.CloseElement();
            __builder.AddMarkupContent(35, "\r\n                ");
            __builder.OpenElement(36, "textarea");
            __builder.AddAttribute(37, "class", "fm-ta");
            __builder.AddAttribute(38, "data-size", "short");
            __builder.AddAttribute(39, "placeholder", Mine ? "Your reply about this incident" : "What went well, and what to do differently");
            __builder.AddAttribute(40, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_note));
            // Updates _note on each input event rather than on leaving the box, so the Send button
            // and the grammar check follow the typing.
            __builder.AddAttribute(41, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _note = __value, _note));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(42, "\r\n            ");
            __builder.OpenComponent<EvtaRel.UI.Components.DsGrammar>(43);
            // Given the same label as the box above it.
            __builder.AddComponentParameter(44, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_note));
            __builder.AddComponentParameter(45, "Label", (object?)(Mine ? "Reply about this incident" : "Feedback to " + Record.FeedbackTo + " on this incident"));
            __builder.CloseComponent();
            __builder.AddMarkupContent(46, "\r\n            ");
            __builder.OpenElement(47, "span");
            __builder.AddAttribute(48, "class", "fm-compose-go");
            __builder.OpenElement(49, "span");
            __builder.AddAttribute(50, "class", "fm-k");
            // One's own record uses MineHint; on others the hint starts with the first word of
            // FeedbackTo.
            __builder.AddContent(51, Mine ? MineHint : First(Record.FeedbackTo) + " gets it as soon as you press Send. It does not move the report.");
            __builder.CloseElement();
            __builder.AddMarkupContent(52, "\r\n                ");
            __builder.OpenElement(53, "button");
            __builder.AddAttribute(54, "type", "button");
            __builder.AddAttribute(55, "class", "fm-btn fm-btnp");
            // Disabled while the parent is busy, or while the note is empty or only whitespace.
            __builder.AddAttribute(56, "disabled", Busy || string.IsNullOrWhiteSpace(_note));
            __builder.AddAttribute(57, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SendAsync));
            __builder.AddContent(58, "Send");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    [Parameter, EditorRequired] public FormRecordDto Record { get; set; } = new();
    [Parameter] public bool Busy { get; set; }
    /// <summary>
    /// Receives the trimmed note; returning true clears the box, and false keeps the text for
    /// another try.
    /// </summary>
    [Parameter] public Func<string, Task<bool>>? OnSend { get; set; }

    /// <summary>
    /// May be absent; then Track gets the default value of Closed's type.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;

    /// <summary>
    /// The callback returns the card title while the trimmed draft has text and null while it is
    /// empty, so an empty box reports nothing.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(() => _note.Trim().Length > 0 ? "Feedback on this incident" : null,
            Lifetime?.Closed ?? default);

    public void Dispose() => _tracked?.Dispose();

    private string Title => "Feedback on this incident";

    private bool Mine => Record.Row.IsMine;

    /// <summary>
    /// Records that were sent back add a pointer to Reply and send on, because this note alone does
    /// not pass the report on.
    /// </summary>
    private string MineHint => Record.SentBackFrom is null
        ? "They get it as soon as you press Send."
        : "They get it as soon as you press Send. It does not send the report on: use Reply and send on for that.";

    /// <summary>
    /// Takes the first word of the name and skips extra spaces: "  Team  Lead" gives "Team". A
    /// null, empty or all-space name gives "They".
    /// </summary>
    private static string First(string? name) => name?.Split(' ', StringSplitOptions.RemoveEmptyEntries) is [var first, ..]
        ? first
        : "They";

    private async Task SendAsync()
    {
        // Checks again for a missing OnSend or a blank note, and returns with the draft unchanged
        // in either case.
        if (OnSend is null || string.IsNullOrWhiteSpace(_note)) return;
        // A false result leaves the draft in place.
        if (await OnSend(_note.Trim())) _note = "";
    }
}
