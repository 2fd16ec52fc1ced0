/*
 * Shows a modal notice for a crash that the reporter says should be announced. The user can add an
 * optional note about what they were doing, then send it or skip. OnInitialized registers an edit
 * guard with the editor registry and then loads the record; while _problem is null, nothing
 * renders and the guard reports nothing. Sending records whether it worked in _sent and switches
 * to a result view that repeats the reference. Skip acknowledges with no note and closes. Dispose
 * releases the guard registration.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Services.Editors;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Shell;

/// <summary>
/// The notice that follows a crash, and the tool for telling us what you were doing.
/// </summary>
public class ProblemNotice : ComponentBase, IDisposable
{
    /// <summary>
    /// When no lifetime cascades, Track receives the default token.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IDraftInventory Drafts { get; set; } = default!;
    [Inject] private ICrashReporter Reporter { get; set; } = default!;

    private ProblemRecord? _problem;
    /// <summary>
    /// _busy is true only while a send is awaited and disables both buttons. _done is set after any
    /// send attempt, whether it worked or not, and switches to the result view.
    /// </summary>
    private bool _busy, _done;
    private bool _sent;
    /// <summary>
    /// A snapshot taken once, so the message does not change while the notice is open.
    /// </summary>
    private int _heldDrafts;
    /// <summary>
    /// Registration returned by Track, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// A whitespace-only note counts as blank, which keeps Send disabled and the guard quiet.
    /// </summary>
    private bool Blank => string.IsNullOrWhiteSpace(_note);

    /// <inheritdoc/>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// The guard is registered before _problem is loaded; its lambda reads the fields each time it
    /// is called, so it follows later changes.
    /// </summary>
    protected override void OnInitialized()
    {
        // The record is unsent, so while it is on screen Quit behind it loses it entirely. That is exactly
        // a held edit — say so, and let them get here later from the problem in their inbox. Closing forfeits
        // nothing held: if they type first, the edit guard already makes them account for the text.
        _tracked = Editors.Track(() => _problem is null || _done || Blank ? null : "Problem report", Lifetime?.Closed ?? default);

        // A null result means no crash to announce: the component renders nothing and the draft
        // count stays zero.
        _problem = Reporter.CrashToNotifyAbout();

        // Counted when it opens rather than when they close it, because the saved drafts are already where
        // they will be when they come back — and that is the one thing they will look for.
        if (_problem is not null) _heldDrafts = Drafts.Current.Count;
    }

    /// <summary>
    /// Bound through oninput, so it changes on every keystroke and Blank stays current for the
    /// button and the guard.
    /// </summary>
    private string _note = string.Empty;

    /// <summary>Friendly date, so a drain from yesterday does not read as having just happened.</summary>
    private static string WhenSuffix(ProblemRecord problem)
    {
        // Both dates are compared in NZ local time, so "yesterday" follows the local calendar
        // rather than UTC. For example, days 0 gives no suffix and -1 gives " yesterday". Any
        // other value, earlier or later, gives " on " plus the "ddd d MMM" stamp.
        var when = NzClock.ToNz(problem.WhenUtc);
        var days = (when.Date - NzClock.Now.Date).Days;
        return days == 0 ? string.Empty : days == -1 ? " yesterday" : " on " + NzStamp.ToStamp(when, "ddd d MMM");
    }

    private async Task SendAsync()
    {
        // Repeats the disabled-button rule in case the handler runs anyway.
        if (_problem is null || Blank) return;
        _busy = true;
        // Any exception counts as not sent. The finally block always clears _busy and sets _done,
        // so the result view appears either way, and Blazor re-renders once the handler completes.
        try { _sent = await Reporter.AcknowledgeAsync(_problem.Reference, _note); }
        catch (Exception) { _sent = false; }
        finally { _busy = false; _done = true; }
    }

    private async Task Skip()
    {
        if (_problem is null) return;
        // A null note acknowledges the report without adding any text.
        await Reporter.AcknowledgeAsync(_problem.Reference, null);
        Close();
    }

    /// <summary>
    /// Clearing _problem empties the render and makes the guard report nothing.
    /// </summary>
    private void Close() => _problem = null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Copies the record into a local for the rest of the render.
        if (_problem is not { } problem) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pnote-scrim");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pnote");
        builder.AddAttribute(4, "role", "dialog");
        builder.AddAttribute(5, "aria-modal", "true");
        builder.AddAttribute(6, "aria-labelledby", "pnote-t");

        builder.OpenElement(7, "h2");
        builder.AddAttribute(8, "class", "pnote-t");
        builder.AddAttribute(9, "id", "pnote-t");
        builder.AddContent(10, "The app closed unexpectedly");
        builder.AddContent(11, WhenSuffix(problem));
        builder.CloseElement();

        if (_done)
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "pnote-n");
            builder.AddAttribute(14, "role", "status");
            // The failure text still points to the reference, because only the note failed to
            // send.
            builder.AddContent(15, _sent
                ? "Thank you — that has been sent with the report."
                : "That could not be sent. The report itself did reach us, so the reference below still finds it.");
            builder.CloseElement();
            builder.AddMarkupContent(16, " ");

            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "pnote-ref");
            builder.OpenElement(19, "span");
            builder.AddContent(20, problem.Reference);
            builder.CloseElement();
            builder.AddMarkupContent(21, " ");
            builder.OpenComponent<DsCopyGlyph>(22);
            builder.AddComponentParameter(23, "Value", problem.Reference);
            builder.AddComponentParameter(24, "Title", "Copy reference");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(25, " ");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "pnote-actions");
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "class", "ds-btn-primary");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(32, "Close");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(33,
                "<p class=\"pnote-n\">Something went wrong and the app had to stop. It has been reported already — you do not need to do anything.</p>");

            builder.OpenElement(34, "p");
            builder.AddAttribute(35, "class", "pnote-n");
            builder.AddMarkupContent(36, "<b>Anything you had saved is safe.</b>");
            // Pluralises the count: 1 gives "1 form" and 4 gives "4 forms".
            if (_heldDrafts > 0)
            {
                builder.AddMarkupContent(37, " This computer is also still holding ");
                builder.AddContent(38, _heldDrafts == 1 ? "1 form" : $"{_heldDrafts} forms");
                builder.AddMarkupContent(39, " you had part-written — open the same record and it will be there. You can see them under Settings. ");
            }
            else
            {
                builder.AddMarkupContent(40, " Nothing was part-written when it stopped, so there is nothing waiting to be picked back up. ");
            }
            builder.CloseElement();

            builder.AddMarkupContent(41, "<p class=\"pnote-n\">If you phone about this, quote:</p> ");

            builder.OpenElement(42, "p");
            builder.AddAttribute(43, "class", "pnote-ref");
            builder.OpenElement(44, "span");
            builder.AddContent(45, problem.Reference);
            builder.CloseElement();
            builder.AddMarkupContent(46, " ");
            builder.OpenComponent<DsCopyGlyph>(47);
            builder.AddComponentParameter(48, "Value", problem.Reference);
            builder.AddComponentParameter(49, "Title", "Copy reference");
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(50,
                "<label class=\"pnote-l\" for=\"pnote-doing\">What were you doing? <span class=\"pnote-opt\">Optional</span></label> ");

            builder.OpenElement(51, "textarea");
            builder.AddAttribute(52, "id", "pnote-doing");
            builder.AddAttribute(53, "class", "pnote-in");
            builder.AddAttribute(54, "rows", "3");
            // The browser caps input at 2000 characters, and nothing else here limits the note's
            // length.
            builder.AddAttribute(55, "maxlength", "2000");
            builder.AddAttribute(56, "placeholder", "In your own words — it helps more than you would think.");
            builder.AddAttribute(57, "value", BindConverter.FormatValue(_note));
            // The binder writes each input into _note, and the value attribute above feeds it back
            // on re-render.
            builder.AddAttribute(58, "oninput", EventCallback.Factory.CreateBinder(this, value => _note = value!, _note));
            // Tells the renderer that the oninput event updates the value attribute, so diffing
            // treats the browser's current text as that attribute's value.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(59, " ");

            builder.OpenComponent<DsGrammar>(60);
            builder.AddComponentParameter(61, "Value", _note);
            builder.AddComponentParameter(62, "Label", "What were you doing");
            builder.CloseComponent();

            builder.AddMarkupContent(63,
                "<p class=\"pnote-note\">Sent with this: your name and the app version. Nothing you type here is read by anyone but Raldalio support, and nothing about any client is attached.</p>");

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "pnote-actions");
            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "type", "button");
            builder.AddAttribute(68, "class", "ds-btn-primary");
            // Send needs a non-blank note, but Skip is blocked only during a send.
            builder.AddAttribute(69, "disabled", _busy || Blank);
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
            builder.AddContent(71, _busy ? "Sending…" : "Send this");
            builder.CloseElement();
            builder.AddMarkupContent(72, " ");
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "type", "button");
            builder.AddAttribute(75, "class", "ds-btn-control");
            builder.AddAttribute(76, "disabled", _busy);
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Skip));
            builder.AddContent(78, "Skip");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Closes the dialog box and then the scrim around it.
        builder.CloseElement();
        builder.CloseElement();
    }
}
