/*
 * Builds the page's markup by hand with RenderTreeBuilder, reading state that the other half of
 * the partial class keeps: the session rows, the busy flags, the notes and the match-drawer
 * fields. The header and its actions are always drawn. The body shows a refusal, an empty drop
 * area or the queue grid, in that order of precedence. The match drawer and the profile edit
 * drawer are always in the tree, so they open and close through their parameters alone. Every file
 * input, row click and drawer button calls back into handlers on this same component.
 */
using Raldalio.Client.Import;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

public partial class BulkClaimImportPage
{
    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders, and
    /// each branch keeps its own numbers instead of sharing one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost bi");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "upload");
        builder.AddComponentParameter(4, "Title", "Import claims");
        builder.AddComponentParameter(5, "Meta", "One invoice per file · matched to a client, their service authorisation and payee · each claim is checked and added on its own form");
        // The actions fragment is a method group cast to RenderFragment, so it runs again with the
        // page's current state each time the header renders.
        builder.AddComponentParameter(6, "Actions", (RenderFragment)RenderActions);
        builder.CloseComponent();

        // The tally appears only once at least one invoice has been read; an empty queue has
        // nothing to count.
        if (Session.Rows.Count > 0)
        {
            // Each helper starts its own sequence numbers at zero, so every call into one is
            // wrapped in a region that gives it a numbering space apart from the caller's.
            builder.OpenRegion(7);
            RenderTally(builder);
            builder.CloseRegion();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "centre-body");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "bi-body");

        // A refusal outranks everything else in the body. It is set when the account cannot add
        // claims or the permission lookup failed, and then neither the drop area nor the grid is
        // offered.
        if (_refusal is { } refusal)
        {
            builder.OpenComponent<DsStateInlineError>(12);
            builder.AddComponentParameter(13, "Title", "Claims cannot be imported");
            builder.AddComponentParameter(14, "Message", refusal);
            builder.CloseComponent();
        }
        else if (Session.Rows.Count == 0)
        {
            builder.OpenRegion(15);
            RenderEmpty(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(16);
            RenderQueue(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The match drawer is rendered even while closed; its Open parameter follows whether a
        // match row is set, so opening and closing it is only a change of page state.
        builder.OpenRegion(17);
        RenderMatchDrawer(builder);
        builder.CloseRegion();

        // The drawer shows whatever the shared editor has been told to open; OpenFormAsync decides
        // that, not this render.
        builder.OpenComponent<ProfileEditDrawer>(18);
        builder.AddComponentParameter(19, "Editor", _editor);
        builder.CloseComponent();

        builder.CloseElement();
    }

    void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsExportMenu>(0);
        builder.CloseComponent();

        // Add files appears only beside an existing queue, and only for accounts that may add
        // claims; the empty state has its own Choose files button. Putting InputFile inside a
        // label makes the button-styled label open the file picker.
        if (Session.Rows.Count > 0 && _canAdd)
        {
            builder.OpenElement(1, "label");
            builder.AddAttribute(2, "class", "ds-btn-control bi-choose");
            builder.AddAttribute(3, "data-size", "band");
            builder.AddAttribute(4, "title", "Read more invoices onto this queue. The rows already here stay as they are.");
            builder.AddContent(5, "Add files");
            builder.OpenComponent<InputFile>(6);
            builder.AddComponentParameter(7, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFilesPicked));
            builder.AddComponentParameter(8, "accept", Accept);
            builder.AddComponentParameter(9, "multiple", true);
            // The picker is disabled while a batch is read; OnFilesPicked also returns early then,
            // so a second pick cannot start a parallel read.
            builder.AddComponentParameter(10, "disabled", _reading);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenComponent<DsButtonControl>(11);
        builder.AddComponentParameter(12, "Size", "band");
        builder.AddComponentParameter(13, "Label", "Back to Funding");
        builder.AddComponentParameter(14, "Title", "Leave the queue. Claims already added stay added; nothing else was written.");
        builder.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, Leave));
        builder.CloseComponent();

        if (Session.Rows.Count > 0)
        {
            builder.OpenComponent<DsButtonPrimary>(16);
            builder.AddComponentParameter(17, "Size", "band");
            builder.AddComponentParameter(18, "Label", NextLabel);
            builder.AddComponentParameter(19, "Title", "Open the next invoice that matched a client, a service authorisation and a payee, to check it and add it.");
            // Disabled when no row is Ready, while files are being read, or while a form is
            // opening; Busy shows that same opening flag.
            builder.AddComponentParameter(20, "Disabled", NextReady is null || _reading || _opening);
            builder.AddComponentParameter(21, "Busy", _opening);
            builder.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, OpenNextAsync));
            builder.CloseComponent();
        }
    }

    void RenderTally(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bi-tally");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "bi-tally-n");
        // Gets the total row count and the number already added, so the line can report progress
        // through the queue.
        builder.AddContent(6, BulkClaimRules.ReadLine(Session.Rows.Count, AddedCount));
        builder.CloseElement();

        // Buckets leaves out added rows and orders the rest by status rank, so each dot counts
        // rows that still need something.
        foreach (var bucket in Buckets)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "bi-tally-i");
            builder.AddAttribute(9, "title", bucket.Note);
            builder.OpenComponent<DsStatusDot>(10);
            builder.AddComponentParameter(11, "Tone", BulkClaimRules.ToneFor(bucket.Status));
            builder.AddComponentParameter(12, "Label", BulkClaimRules.TallyFor(bucket.Status, bucket.Count));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    void RenderReading(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bi-bar");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.AddContent(4, ReadingLine);
        builder.CloseElement();
    }

    static void RenderAlert(RenderTreeBuilder builder, string text)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "bi-bar");
        builder.AddAttribute(2, "data-t", "bad");
        builder.AddAttribute(3, "role", "alert");
        builder.AddContent(4, text);
        builder.CloseElement();
    }

    void RenderEmpty(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bi-pane");

        // While the first batch is read, the reading bar takes the drop area's place, so there is
        // no input to pick from until reading ends.
        if (_reading)
        {
            builder.OpenRegion(2);
            RenderReading(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenComponent<DsFileDrop>(3);
            builder.AddComponentParameter(4, "Class", "bi-drop");
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderDropPrompt);
            builder.CloseComponent();
        }

        // A pick note covers too many files, files not read, or a failed reading. It stays under
        // the drop area until the next pick clears it.
        if (_pickNote is { Length: > 0 } note)
        {
            builder.OpenRegion(6);
            RenderAlert(builder, note);
            builder.CloseRegion();
        }

        builder.AddMarkupContent(7, "<span class=\"bi-foot\">Reading an invoice does not record anything. Each claim opens on the same form as the client's Funding tab, filled from its invoice, and is added there once you have checked it. Nothing here creates a client or a payee.</span>");
        builder.CloseElement();
    }

    void RenderDropPrompt(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "bi-drop-i");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.OpenComponent<DsStrokeIcon>(3);
        builder.AddComponentParameter(4, "Kind", "upload");
        builder.AddComponentParameter(5, "Size", "22");
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(6, "<span class=\"bi-drop-t\">Drop invoices here</span>");
        builder.AddMarkupContent(7, "<span class=\"bi-drop-p\">PDFs or photos of the invoices, as many as you have. Each is read and matched to a client, the service authorisation covering its period, and the payee it is from.</span>");

        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "ds-btn-control bi-choose");
        builder.AddAttribute(10, "data-size", "default");
        builder.AddContent(11, "Choose files");
        // This input needs no disabled flag: the prompt holding it is rendered only when nothing
        // is being read.
        builder.OpenComponent<InputFile>(12);
        builder.AddComponentParameter(13, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFilesPicked));
        builder.AddComponentParameter(14, "accept", Accept);
        builder.AddComponentParameter(15, "multiple", true);
        builder.CloseComponent();
        builder.CloseElement();
    }

    void RenderQueue(RenderTreeBuilder builder)
    {
        // On a queue that already has rows, the reading bar sits above the grid instead of
        // replacing it, so existing rows stay visible while more are read.
        if (_reading)
        {
            builder.OpenRegion(0);
            RenderReading(builder);
            builder.CloseRegion();
        }

        if (_pickNote is { Length: > 0 } pickNote)
        {
            builder.OpenRegion(1);
            RenderAlert(builder, pickNote);
            builder.CloseRegion();
        }

        // The open note says why a row did not open a form. When a Funding route was also set, a
        // link to that client's tab follows the note.
        if (_openNote is { Length: > 0 } openNote)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "bi-bar");
            builder.AddAttribute(4, "role", "status");
            builder.AddAttribute(5, "aria-live", "polite");
            builder.AddContent(6, openNote);
            if (_openRoute is { } route)
            {
                builder.AddMarkupContent(7, "<span> · </span>");
                builder.OpenElement(8, "a");
                builder.AddAttribute(9, "class", "bi-open");
                builder.AddAttribute(10, "href", route);
                builder.AddMarkupContent(11, "Open their Funding tab ›");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenComponent<DsFileDrop>(12);
        builder.AddComponentParameter(13, "Class", "bi-queue");
        // Dropping onto the queue is turned off while a batch is being read.
        builder.AddComponentParameter(14, "Enabled", !_reading);
        builder.AddComponentParameter(15, "ChildContent", (RenderFragment)RenderQueueDrop);
        builder.CloseComponent();
    }

    void RenderQueueDrop(RenderTreeBuilder builder)
    {
        // This input is kept out of the tab order and hidden from assistive technology; the
        // keyboard path to more files is the Add files label in the header.
        builder.OpenComponent<InputFile>(0);
        builder.AddComponentParameter(1, "class", "bi-queue-input");
        builder.AddComponentParameter(2, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFilesPicked));
        builder.AddComponentParameter(3, "accept", Accept);
        builder.AddComponentParameter(4, "multiple", true);
        builder.AddComponentParameter(5, "tabindex", "-1");
        builder.AddComponentParameter(6, "aria-hidden", "true");
        builder.CloseComponent();

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "bi-over");
        builder.AddAttribute(9, "aria-hidden", "true");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "bi-over-c");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "bi-over-i");
        builder.OpenComponent<DsStrokeIcon>(14);
        builder.AddComponentParameter(15, "Kind", "upload");
        builder.AddComponentParameter(16, "Size", "20");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(17, "<span class=\"bi-over-t\">Drop to add to the queue</span>");
        builder.AddMarkupContent(18, "<span class=\"bi-over-p\">Each invoice is read and matched, and joins the rows already here. Nothing is added until you add it.</span>");
        builder.CloseElement();
        builder.CloseElement();

        // The grid gets the session's list as it stands. The add, remove, rematch and save paths
        // assign a new list to Session.Rows, so each render passes the current one.
        builder.OpenComponent<DsDataGrid<BulkClaimRow>>(19);
        builder.AddComponentParameter(20, "Columns", (IReadOnlyList<GridColumn<BulkClaimRow>>)_columns);
        builder.AddComponentParameter(21, "Rows", (IReadOnlyList<BulkClaimRow>)Session.Rows);
        builder.AddComponentParameter(22, "SearchPlaceholder", "Search file, client, payee or invoice");
        builder.AddComponentParameter(23, "InitialSort", _initialSort);
        // A row click goes through OpenRowAsync, which decides from the row whether the form, the
        // match drawer, the authorisation choice or just a note opens.
        builder.AddComponentParameter(24, "OnRowClick", EventCallback.Factory.Create<BulkClaimRow>(this, OpenRowAsync));
        builder.AddComponentParameter(25, "RowActions", new Func<BulkClaimRow, IReadOnlyList<GridMenuItem>>(RowActionsFor));
        builder.AddComponentParameter(26, "CountNoun", new GridCountNoun("invoice", "invoices"));
        builder.AddComponentParameter(27, "Note", "Reading the invoices adds nothing. Each claim is added from its own form, where it is checked as it would be on the client's profile.");
        builder.CloseComponent();
    }

    // ── The match drawer ────────────────────────────────────────────────

    void RenderMatchDrawer(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        // The drawer is open exactly while a match row is set, so ResetMatch, which clears that
        // row, also closes the drawer.
        builder.AddComponentParameter(1, "Open", _matchRow is not null);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, CloseMatch));
        builder.AddComponentParameter(3, "Title", MatchTitle);
        builder.AddComponentParameter(4, "SaveLabel", "Continue");
        // Continue needs a pick. It is also held off while a form is opening or a rematch is
        // running, because both of those set the opening flag.
        builder.AddComponentParameter(5, "CanSave", _pickedId.HasValue && !_opening);
        builder.AddComponentParameter(6, "OnSave", EventCallback.Factory.Create(this, ContinueMatchAsync));
        builder.AddComponentParameter(7, "HeadExtra", (RenderFragment)RenderMatchHead);
        builder.AddComponentParameter(8, "FootLeft", (RenderFragment)RenderMatchFoot);
        builder.AddComponentParameter(9, "Body", (RenderFragment)RenderMatchBody);
        builder.CloseComponent();
    }

    void RenderMatchHead(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "dhead-s bi-m-file");
        builder.AddContent(2, _matchRow?.FileName);
        builder.CloseElement();
    }

    void RenderMatchFoot(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "dstat");
        // Blazor leaves an attribute with a null value out of the markup, so data-t="bad" appears
        // only while there is a continue note to show.
        builder.AddAttribute(2, "data-t", _continueNote is null ? null : "bad");
        builder.AddAttribute(3, "role", "status");
        builder.AddAttribute(4, "aria-live", "polite");
        builder.AddContent(5, _continueNote);
        builder.CloseElement();
    }

    void RenderMatchBody(RenderTreeBuilder builder)
    {
        // With no match row the drawer is closed, and its body renders nothing.
        if (_matchRow is not { } row)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bi-m-body");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "bi-m-read");
        builder.AddMarkupContent(4, "<span class=\"bi-m-k\">Read from the invoice</span>");
        foreach (var (label, value) in MatchRead(row))
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "bi-m-row");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "bi-m-l");
            builder.AddContent(9, label);
            builder.CloseElement();
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "bi-m-v");
            builder.AddContent(12, value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "bi-m-list");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "bi-m-head");
        builder.OpenComponent<DsStatusDot>(17);
        builder.AddComponentParameter(18, "Tone", row.StatusTone);
        builder.AddComponentParameter(19, "Label", MatchHead(row));
        builder.CloseComponent();
        builder.CloseElement();

        // The choosing flag switches the drawer between two lists that share one picked id:
        // service authorisation document ids when choosing, client ids when matching.
        if (_choosing)
        {
            builder.OpenRegion(20);
            RenderAuthorisationPicks(builder, row);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(21);
            RenderClientSearch(builder, row);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    void RenderAuthorisationPicks(RenderTreeBuilder builder, BulkClaimRow row)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "role", "radiogroup");
        builder.AddAttribute(2, "aria-label", MatchHead(row));
        builder.AddAttribute(3, "class", "bi-m-picks");
        // Each covering authorisation becomes one radio-style entry. Picking it stores its
        // document id, and its period shows as day, short month name and full year on each side of
        // the dash.
        foreach (var choice in row.Choices)
        {
            builder.OpenRegion(4);
            RenderPick(
                builder,
                _pickedId == choice.DocumentId,
                () => _pickedId = choice.DocumentId,
                choice.LineName,
                null,
                $"{choice.Start:d MMM yyyy} – {choice.End:d MMM yyyy}");
            builder.CloseRegion();
        }
        builder.CloseElement();
    }

    void RenderClientSearch(RenderTreeBuilder builder, BulkClaimRow row)
    {
        // For a NoClient row the candidates come from the reading itself, so no search field is
        // drawn; every other row is matched by searching.
        if (row.Status != BulkClaimStatus.NoClient)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "class", "bi-m-q");
            builder.AddAttribute(2, "type", "search");
            builder.AddAttribute(3, "placeholder", "Search name or NHI");
            builder.AddAttribute(4, "aria-label", "Search name or NHI");
            builder.AddAttribute(5, "value", _matchQuery);
            builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMatchQuery));
            // The captured reference is what OnAfterRenderAsync focuses when a match opens with no
            // candidates from the reading.
            builder.AddElementReferenceCapture(7, element => _matchInput = element);
            builder.CloseElement();
        }

        // Loading outranks a failure message, a failure outranks the empty message, and only after
        // those is the list drawn.
        if (_matchLoading)
        {
            builder.AddMarkupContent(8, "<span class=\"bi-m-none\" role=\"status\">Looking…</span>");
        }
        else if (_matchFailure is { Length: > 0 } failure)
        {
            builder.OpenRegion(9);
            RenderAlert(builder, failure);
            builder.CloseRegion();
        }
        else if (_candidates.Count == 0)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "bi-m-none");
            // An empty list on a NoClient row means the reading's candidates produced nothing to
            // show; on any other row the message depends on the query typed so far.
            builder.AddContent(12, row.Status == BulkClaimStatus.NoClient
                ? "Neither client could be read. Close this and try again."
                : BulkImportRules.MatchNone(_matchQuery));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "role", "radiogroup");
            builder.AddAttribute(15, "aria-label", MatchHead(row));
            builder.AddAttribute(16, "class", "bi-m-picks");
            foreach (var candidate in _candidates)
            {
                builder.OpenRegion(17);
                RenderPick(
                    builder,
                    _pickedId == candidate.Id,
                    () => _pickedId = candidate.Id,
                    candidate.Name,
                    candidate.Nhi,
                    candidate.Sub);
                builder.CloseRegion();
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// One selectable entry, used by both lists: on marks the current pick, pick runs on click, and
    /// the NHI and sub line are drawn only when non-empty.
    /// </summary>
    void RenderPick(RenderTreeBuilder builder, bool on, Action pick, string name, string? nhi, string? sub)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "bi-pick");
        builder.AddAttribute(3, "role", "radio");
        builder.AddAttribute(4, "aria-checked", on ? "true" : "false");
        builder.AddAttribute(5, "data-on", on ? "1" : "0");
        // Wrapping the action in an EventCallback bound to this component makes the page re-render
        // after the click, so the new pick shows as checked and Continue becomes enabled.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, pick));
        builder.AddMarkupContent(7, "<span class=\"bi-radio\" aria-hidden=\"true\"></span>");

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "bi-pick-t");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "bi-pick-n");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "bi-pick-name");
        builder.AddContent(14, name);
        builder.CloseElement();
        if (nhi is { Length: > 0 })
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "bi-pick-nhi");
            builder.AddContent(17, nhi);
            builder.CloseElement();
        }
        builder.CloseElement();
        if (sub is { Length: > 0 })
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "bi-pick-s");
            builder.AddContent(20, sub);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
