/*
 * Shows one signed agreement's submission record and keeps a local draft of its email (To, Cc,
 * subject, body) that the user edits before sending. OnParametersSet copies the record's mail into
 * the four draft fields whenever a record with a different Id arrives, and the inputs write each
 * keystroke back through Typed. SendAsync checks the To field and hands the draft to the parent
 * page as an SaSendRequest; the parent does the sending and passes the outcome back in through
 * Note, OutcomeTone, OutcomeWord and SavedPdf. Two registrations span the component's life: the
 * editor registry reports the draft as unsaved while it differs from the record's mail, and the
 * export hub gets a print entry after the first render; Dispose releases both.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Shell;

using Raldalio.Application.DTOs.Agreements;
using Raldalio.Core.Time;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Agreements;


/// <summary>One signed agreement's submission record, in view mode: the agreement's own fields as the send attaches them, the drafted email ready to edit, and the trail of what has happened to it.
/// For a service agreement that can be sent the same page carries the forward actions — preview the PDF, and <strong>Send to NASC</strong>, which makes the PDF, opens the mail with it attached, and records the submission.</summary>
public class SubmitRecordView : ComponentBase, IDisposable
{
    /// <summary>
    /// Required and assumed non-null: OnParametersSet and BuildRenderTree read Record and
    /// Record.Mail without null checks.
    /// </summary>
    [Parameter, EditorRequired] public SaSubmissionDetailDto Record { get; set; } = null!;
    /// <summary>Whether this viewer may send or reopen. The record itself must also allow the action.</summary>
    [Parameter] public bool CanSend { get; set; }
    /// <summary>The send is at work.</summary>
    [Parameter] public bool Busy { get; set; }
    /// <summary>The outcome of the last send or reopen, beside its buttons — <c>null</c> when there is nothing to say.</summary>
    [Parameter] public string? Note { get; set; }
    /// <summary>The tone of <see cref="Note"/> — <c>ok</c> or <c>err</c>; <c>err</c> is announced as an alert.</summary>
    [Parameter] public string OutcomeTone { get; set; } = "ok";
    /// <summary>The outcome's lead word, shown apart from the note itself.</summary>
    [Parameter] public string? OutcomeWord { get; set; }
    /// <summary>The path of a PDF just saved; when set, the outcome offers to show it.</summary>
    [Parameter] public string? SavedPdf { get; set; }
    /// <summary>Shows the saved PDF in Downloads with the file selected.</summary>
    [Parameter] public EventCallback OnShowPdf { get; set; }
    /// <summary>
    /// Raised by the back button in the header; the view does no navigation of its own for it.
    /// </summary>
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>Carries back what was drafted — the To, Cc, subject and body as they stand in the editor.</summary>
    [Parameter] public EventCallback<SaSendRequest> OnSend { get; set; }
    /// <summary>Clears the send stamp, so the agreement reads Not sent again.</summary>
    [Parameter] public EventCallback OnReopen { get; set; }

    /// <summary>The workspace window this view is open in, when it is one; its closing ends the editor tracking.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Receives the dirty-state callback in OnInitialized; the handle it returns is kept in
    /// _tracked.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    /// <summary>
    /// Passed through to AgreementExportLauncher.Open when the agreement's printable page is
    /// opened.
    /// </summary>
    [Inject] private IRecordPopout Popout { get; set; } = null!;
    /// <summary>
    /// Used to open the client's record and passed on to the printable-page launcher.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// Registration handle from Editors.Track, released in Dispose; null only if OnInitialized has
    /// not run.
    /// </summary>
    private IDisposable? _tracked;
    /// <summary>
    /// Draft To address, seeded from Record.Mail.To and then overwritten by each keystroke; the
    /// empty string is what SendAsync rejects.
    /// </summary>
    private string _to = string.Empty;
    /// <summary>
    /// Draft Cc; whitespace-only is sent as null rather than as an empty string.
    /// </summary>
    private string _cc = string.Empty;
    /// <summary>
    /// Draft subject, sent exactly as typed, without trimming.
    /// </summary>
    private string _subject = string.Empty;
    /// <summary>
    /// Draft body, sent as typed and also passed to DsGrammar on each render.
    /// </summary>
    private string _body = string.Empty;
    /// <summary>
    /// Id of the record the draft was last seeded from. It starts at -1, so the first
    /// OnParametersSet always seeds unless a record's Id is -1. The dirty check in OnInitialized
    /// also compares it with Record.Id, so a newly bound record whose draft is still the previous
    /// record's text is not reported as edited.
    /// </summary>
    private int _boundId = -1;

    /// <summary>Declares what the editor is holding: the draft, while it differs from what the record carries.</summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(
            () => Record is { CanSend: true, Mail: { } s } && _boundId == Record.Id &&
                  (_to != s.To || _cc != s.Cc || _subject != s.Subject || _body != s.Body)
                ? "Agreement email"
                : null,
            Lifetime?.Closed ?? CancellationToken.None);

    /// <summary>The export hub this view registers with, so the toolbar can print the agreement.</summary>
    [CascadingParameter] public ExportHub? Hub { get; set; }

    /// <summary>
    /// The hub entry is added after the first render, because _root only gets its element during
    /// rendering; Anchor is a lambda, so the hub reads the current reference when it asks rather
    /// than a copy taken now.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        // Later renders skip the registration, so the view appears once in the hub however often
        // it re-renders.
        if (!firstRender) return;

        // The view itself is the registration key, the same key Unregister uses in Dispose. Open
        // starts the printable window and completes at once with a null result.
        Hub?.Register(new ExportHub.Document(
            this,
            Label: () => "Service agreement",
            Open: () => { OpenPrintable(); return Task.FromResult<string?>(null); },
            Title: "The agreement open below, as a document to print or save",
            Anchor: () => _root));
    }

    /// <summary>
    /// Filled in by the element capture on the root div in BuildRenderTree; stays default until the
    /// first render.
    /// </summary>
    private ElementReference _root;

    /// <summary>
    /// Undoes both registrations. Hub can be null when no export hub cascades into this view, and
    /// the null-conditional calls cover that case.
    /// </summary>
    public void Dispose()
    {
        Hub?.Unregister(this);

        // Ends the editor tracking here as well as through the window's Closed token, which only
        // exists when a WindowLifetime is cascaded.
        _tracked?.Dispose();
    }

    /// <summary>Re-seeds the editor from the record's mail whenever another record is bound.</summary>
    protected override void OnParametersSet()
    {
        // Parameters are set again whenever the parent re-renders. Returning while the Id is
        // unchanged keeps what the user has typed, so a new Record object with the same Id, and
        // any changed mail text it carries, does not replace the draft.
        if (_boundId == Record.Id) return;

        // The Id is stored before seeding, which makes the dirty check in OnInitialized compare
        // the draft against this record from now on.
        _boundId = Record.Id;
        // A warning about an empty To belongs to the previous record's draft, so it is cleared
        // along with the draft.
        _hint = null;

        // All four fields are replaced together, so the draft never mixes text from two records.
        var mail = Record.Mail;
        _to = mail.To; _cc = mail.Cc; _subject = mail.Subject; _body = mail.Body;
    }

    /// <summary>
    /// The warning shown under the actions when a send is tried with no To address; null means no
    /// warning is rendered.
    /// </summary>
    private string? _hint;

    /// <summary>Records one typed change into the given mail field.</summary>
    private void Typed(ref string field, ChangeEventArgs args)
    {
        // The ref parameter lets the four input handlers share this one method, each writing its
        // own draft field; a null input value is stored as an empty string so the later
        // comparisons and Trim calls always get a string.
        field     = args.Value?.ToString() ?? string.Empty;
        // Typing clears the hint about the empty To.
        _hint     = null;
    }

    /// <summary>Asks for a To address first; otherwise hands the drafted mail to the page.</summary>
    private async Task SendAsync()
    {
        // Whitespace-only counts as empty. A To of three spaces sets the hint and returns without
        // calling OnSend, so the parent never sees an incomplete send.
        if (string.IsNullOrWhiteSpace(_to))
        {
            // Stored instead of thrown; the next render shows it in the sa-acts-warn paragraph
            // below the actions.
            _hint = "Add the NASC's email address before sending. The press records the submission at the same time as it opens the mail, so there is nothing to stamp until there is somewhere to send it.";
            return;
        }

        // Cleared before the await so that a warning left over from an earlier empty attempt is
        // not shown while the parent sends.
        _hint = null;
        // To is trimmed, and Cc becomes null when blank or is trimmed otherwise: a Cc of two
        // spaces is sent as null, and " a@b " as "a@b". Subject and Body go out exactly as typed.
        await OnSend.InvokeAsync(new SaSendRequest { To = _to.Trim(), Cc = string.IsNullOrWhiteSpace(_cc) ? null : _cc.Trim(), Subject = _subject, Body = _body });
    }

    /// <summary>
    /// Goes to the people route using the record's ClientId; this replaces the current page rather
    /// than opening a window.
    /// </summary>
    private void OpenClient() => Nav.NavigateTo($"/people/{Record.ClientId}");

    /// <summary>Opens the agreement's printable page in another window.</summary>
    private void OpenPrintable() =>
        AgreementExportLauncher.Open(Popout, Nav, Record.ClientId, Record.Id, Record.ClientName);

    /// <summary>
    /// Each sequence number is a constant tied to its place in this method, so loop bodies reuse
    /// the same numbers for every item and the renderer matches repeated items by their order.
    /// Conditional blocks keep their numbers whether or not they render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Read once into a local so the whole render uses one Record instance.
        var record = Record;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sa-rec");
        // Stores the root div in _root, which the export hub's Anchor reads later.
        builder.AddElementReferenceCapture(2, element => _root = element);

        // Given the client kind and the client's Id, with no child content.
        builder.OpenComponent<RecordOpen>(3);
        builder.AddComponentParameter(4, "Kind", "Client");
        builder.AddComponentParameter(5, "Id", record.ClientId);
        builder.CloseComponent();
        builder.AddMarkupContent(6, "\r\n    ");

        // Card
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "sa-card");

        // Head
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "sa-head");

        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "sa-back");
        builder.AddAttribute(14, "title", "Back to the signed agreements (Alt+←)");
        builder.AddAttribute(15, "aria-label", "Back to the signed agreements");
        // Wraps the parent's OnBack so the click reaches it with this view as the receiver.
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        builder.AddMarkupContent(17, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n            ");

        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "sa-titles");
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "sa-title-row");
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "sa-title");
        builder.AddContent(25, record.ClientName);
        builder.CloseElement();
        builder.AddMarkupContent(26, "\r\n                    ");
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "sa-chip");
        // Shown as text, so any markup in the chip, state or meta strings is escaped.
        builder.AddContent(29, record.VersionChip);
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n                    ");
        builder.OpenElement(31, "span");
        builder.AddAttribute(32, "class", "sa-state");
        builder.AddContent(33, record.StateWord);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n                ");
        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "sa-meta");
        builder.AddContent(37, record.Meta);
        builder.CloseElement();
        builder.AddMarkupContent(38, "\r\n                ");
        // Labels the identifier with the service agreement kind and the record's own Id.
        builder.OpenComponent<DsRecordId>(39);
        builder.AddComponentParameter(40, "Kind", "Service agreement");
        builder.AddComponentParameter(41, "Id", record.Id);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(42, "\r\n\r\n        ");

        // Actions
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "sa-acts");
        builder.OpenElement(45, "span");
        builder.AddAttribute(46, "class", "sa-acts-line");
        // The record's summary line, shown to the left of the buttons.
        builder.AddContent(47, record.Bar);
        builder.CloseElement();
        builder.AddMarkupContent(48, "\r\n            <span class=\"sa-gap\"></span>\r\n            ");

        // Preview is rendered whatever CanSend says, since it only opens the printable page.
        builder.OpenComponent<DsButtonControl>(49);
        builder.AddComponentParameter(50, "Label", "Preview the PDF");
        builder.AddComponentParameter(51, "Title", "Opens the agreement exactly as the send attaches it");
        builder.AddComponentParameter(52, "OnClick", EventCallback.Factory.Create(this, OpenPrintable));
        builder.CloseComponent();

        // Both the viewer-level CanSend parameter and the record's own CanSend must be true;
        // either one alone hides the button.
        if (CanSend && record.CanSend)
        {
            builder.OpenComponent<DsButtonPrimary>(53);
            builder.AddComponentParameter(54, "Label", "Send to NASC");
            builder.AddComponentParameter(55, "Title", "Makes the agreement's PDF, opens the mail with it attached, and records the submission");
            // Busy goes to the send button's Busy parameter, while the reopen button below
            // receives it as Disabled.
            builder.AddComponentParameter(56, "Busy", Busy);
            builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create(this, SendAsync));
            builder.CloseComponent();
        }

        // Reopen follows the same two-sided rule, using the record's CanReopen flag.
        if (CanSend && record.CanReopen)
        {
            builder.OpenComponent<DsButtonControl>(58);
            builder.AddComponentParameter(59, "Label", "Not sent — put it back");
            builder.AddComponentParameter(60, "Title", "Clears the send stamp, so this agreement reads Not sent again");
            builder.AddComponentParameter(61, "Disabled", Busy);
            builder.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create(this, OnReopen));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Outcome
        if (!string.IsNullOrEmpty(Note))
        {
            // Rendered only when Note is non-empty. A tone of "err" gets role alert; any other
            // tone, including an unrecognized one, gets role status.
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "sa-out");
            builder.AddAttribute(65, "data-t", OutcomeTone);
            builder.AddAttribute(66, "role", OutcomeTone == "err" ? "alert" : "status");

            // The lead word is optional; without it only the note text shows.
            if (!string.IsNullOrEmpty(OutcomeWord))
            {
                builder.OpenElement(67, "span");
                builder.AddAttribute(68, "class", "sa-out-w");
                builder.AddContent(69, OutcomeWord);
                builder.CloseElement();
            }

            builder.OpenElement(70, "span");
            builder.AddAttribute(71, "class", "sa-out-t");
            builder.AddContent(72, Note);
            builder.CloseElement();

            // Nested inside the Note block, so a SavedPdf with no Note renders no link.
            if (!string.IsNullOrEmpty(SavedPdf))
            {
                builder.OpenElement(73, "button");
                builder.AddAttribute(74, "type", "button");
                builder.AddAttribute(75, "class", "sa-link");
                builder.AddAttribute(76, "title", "Open Downloads with the file selected");
                builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnShowPdf));
                builder.AddContent(78, "Show the PDF");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Drawn after the outcome block and independent of it, so a warning and an earlier outcome
        // can both be visible.
        if (!string.IsNullOrEmpty(_hint))
        {
            builder.OpenElement(79, "p");
            builder.AddAttribute(80, "class", "sa-acts-warn");
            builder.AddContent(81, _hint);
            builder.CloseElement();
        }

        // The agreement
        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "sa-sec");
        builder.OpenComponent<DsCardHead>(84);
        builder.AddComponentParameter(85, "Title", "The agreement");
        builder.AddComponentParameter(86, "Level", 0);
        builder.AddComponentParameter(87, "Size", "section");
        builder.CloseComponent();
        builder.AddMarkupContent(88, "\r\n            ");
        builder.OpenElement(89, "div");
        builder.AddAttribute(90, "class", "sa-fields");
        // One label and value row per entry of record.Fields, in the list's order; an empty list
        // leaves an empty sa-fields div.
        foreach (var field in record.Fields)
        {
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "sa-f");
            builder.OpenElement(93, "span");
            builder.AddAttribute(94, "class", "sa-f-l");
            builder.AddContent(95, field.Label);
            builder.CloseElement();
            builder.AddMarkupContent(96, "\r\n                        ");
            builder.OpenElement(97, "span");
            builder.AddAttribute(98, "class", "sa-f-v");
            builder.AddContent(99, field.Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(100, "\r\n            ");
        // Opens the client's record in this window through OpenClient.
        builder.OpenElement(101, "button");
        builder.AddAttribute(102, "type", "button");
        builder.AddAttribute(103, "class", "sa-link");
        builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenClient));
        builder.AddContent(105, "Open the client's record");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(106, "\r\n\r\n        ");

        // The email
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "sa-sec");
        builder.OpenComponent<DsCardHead>(109);
        builder.AddComponentParameter(110, "Title", "The email");
        builder.AddComponentParameter(111, "Level", 0);
        builder.AddComponentParameter(112, "Size", "section");
        // The record's Prefill text appears as the section heading's note.
        builder.AddComponentParameter(113, "Note", record.Mail.Prefill);
        builder.CloseComponent();
        builder.AddMarkupContent(114, "\r\n            ");
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "sa-mail");

        builder.OpenElement(117, "label");
        builder.AddAttribute(118, "class", "sa-mail-row");
        builder.AddMarkupContent(119, "<span class=\"sa-mail-l\">To</span>\r\n                    ");
        builder.OpenElement(120, "input");
        builder.AddAttribute(121, "class", "sa-mail-in");
        builder.AddAttribute(122, "type", "email");
        builder.AddAttribute(123, "autocomplete", "off");
        // The value is one-way and oninput writes every keystroke to the draft field. The next
        // render sends the same text back, so the input and the draft stay equal.
        builder.AddAttribute(124, "value", _to);
        builder.AddAttribute(125, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Typed(ref _to, e)));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(126, "\r\n                ");

        builder.OpenElement(127, "label");
        builder.AddAttribute(128, "class", "sa-mail-row");
        builder.AddMarkupContent(129, "<span class=\"sa-mail-l\">Cc</span>\r\n                    ");
        builder.OpenElement(130, "input");
        builder.AddAttribute(131, "class", "sa-mail-in");
        builder.AddAttribute(132, "type", "text");
        builder.AddAttribute(133, "autocomplete", "off");
        // Cc is a text input, not an email one, so several addresses can be typed into it.
        builder.AddAttribute(134, "value", _cc);
        builder.AddAttribute(135, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Typed(ref _cc, e)));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(136, "\r\n                ");

        builder.OpenElement(137, "label");
        builder.AddAttribute(138, "class", "sa-mail-row");
        builder.AddMarkupContent(139, "<span class=\"sa-mail-l\">Subject</span>\r\n                    ");
        builder.OpenElement(140, "input");
        builder.AddAttribute(141, "class", "sa-mail-in");
        builder.AddAttribute(142, "type", "text");
        builder.AddAttribute(143, "autocomplete", "off");
        builder.AddAttribute(144, "value", _subject);
        builder.AddAttribute(145, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Typed(ref _subject, e)));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(146, "\r\n                ");

        builder.OpenElement(147, "label");
        builder.AddAttribute(148, "class", "sa-mail-row");
        builder.AddMarkupContent(149, "<span class=\"sa-mail-l\">Message</span>\r\n                    ");
        builder.OpenElement(150, "textarea");
        builder.AddAttribute(151, "class", "sa-mail-body");
        // The message textarea follows the same value and oninput pattern as the single-line
        // inputs.
        builder.AddAttribute(152, "rows", "10");
        builder.AddAttribute(153, "value", _body);
        builder.AddAttribute(154, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Typed(ref _body, e)));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(155, "\r\n                ");

        builder.OpenComponent<DsGrammar>(156);
        // DsGrammar receives the current draft body on every render, so it follows each keystroke.
        builder.AddComponentParameter(157, "Value", _body);
        builder.AddComponentParameter(158, "Label", "Message");
        builder.CloseComponent();
        builder.AddMarkupContent(159, "\r\n                ");

        builder.OpenElement(160, "div");
        builder.AddAttribute(161, "class", "sa-mail-row");
        builder.AddMarkupContent(162, "<span class=\"sa-mail-l\">Attached</span>\r\n                    ");
        builder.OpenElement(163, "span");
        builder.AddAttribute(164, "class", "sa-attach");
        builder.OpenElement(165, "span");
        builder.AddAttribute(166, "class", "sa-attach-n");
        // The attachment's name and note come from the record and cannot be edited here.
        builder.AddContent(167, record.Mail.AttachmentName);
        builder.CloseElement();
        builder.AddMarkupContent(168, "\r\n                        ");
        builder.OpenElement(169, "span");
        builder.AddAttribute(170, "class", "sa-attach-k");
        builder.AddContent(171, record.Mail.AttachmentNote);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(172, "\r\n\r\n        ");

        // What happens
        builder.OpenElement(173, "div");
        builder.AddAttribute(174, "class", "sa-sec");
        builder.OpenComponent<DsCardHead>(175);
        // Unlike the other section titles, this one comes from the record.
        builder.AddComponentParameter(176, "Title", record.WhatHappensTitle);
        builder.AddComponentParameter(177, "Level", 0);
        builder.AddComponentParameter(178, "Size", "section");
        builder.CloseComponent();
        builder.AddMarkupContent(179, "\r\n            ");
        builder.OpenElement(180, "ul");
        builder.AddAttribute(181, "class", "sa-does");
        // One list item per step, in the record's order.
        foreach (var step in record.WhatHappens)
        {
            builder.OpenElement(182, "li");
            builder.AddAttribute(183, "class", "sa-does-i");
            builder.AddContent(184, step);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(185, "\r\n\r\n        ");

        // Trail
        builder.OpenElement(186, "div");
        builder.AddAttribute(187, "class", "sa-sec");
        builder.OpenComponent<DsCardHead>(188);
        builder.AddComponentParameter(189, "Title", "Trail");
        builder.AddComponentParameter(190, "Level", 0);
        builder.AddComponentParameter(191, "Size", "section");
        builder.CloseComponent();
        builder.AddMarkupContent(192, "\r\n            ");
        builder.OpenElement(193, "div");
        builder.AddAttribute(194, "class", "sa-trail");
        // One row per trail entry, in the order the record gives them.
        foreach (var entry in record.Trail)
        {
            builder.OpenElement(195, "div");
            builder.AddAttribute(196, "class", "sa-trail-r");
            builder.OpenElement(197, "span");
            builder.AddAttribute(198, "class", "sa-trail-w");
            builder.AddContent(199, entry.What);
            builder.CloseElement();
            builder.AddMarkupContent(200, "\r\n                        ");
            builder.OpenElement(201, "span");
            builder.AddAttribute(202, "class", "sa-trail-t");
            // NzStamp.ToStamp gets the .NET custom format d MMM yy: day without a leading zero,
            // abbreviated month, two-digit year.
            builder.AddContent(203, NzStamp.ToStamp(entry.When, "d MMM yy"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Closes the card, then the root div opened at the top of the method.
        builder.CloseElement();
        builder.CloseElement();
    }
}
