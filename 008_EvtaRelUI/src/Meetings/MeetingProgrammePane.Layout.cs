/*
 * Builds the programme editor's markup by hand with a RenderTreeBuilder. A single render method
 * lays out a two-column grid, then calls nested local functions that each write one part into the
 * same builder: the ordered item list, proposals waiting for a decision, the result of a
 * PowerPoint import, the chooser for adding an item, and the open item's card with its tabs. Which
 * parts appear depends on state kept elsewhere in the partial class, mainly the open form, the
 * adding flag and the item lists. The buttons and inputs here only write back to that state or
 * call handler methods. The question drawer, the bank dialog and the delete confirmation are
 * emitted after the grid closes, so they sit outside it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;

using EvtaRel.UI.Components;

namespace EvtaRel.UI.Meetings;

public partial class MeetingProgrammePane : ComponentBase, IDisposable
{
    /// <summary>
    /// The programme page: the running list on one side and, on the other, proposals waiting for a
    /// decision, what a PowerPoint brought in, the ways to add an item, or the item that is open.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Gives a form's display title. While the title is blank or whitespace, it falls back to
        // "New " plus the lower-cased kind word. For example, if ItemKindWord gives "Slide" for an
        // untitled form, this returns "New slide". Otherwise it returns the typed title unchanged.
        string Named(ItemForm f) => string.IsNullOrWhiteSpace(f.Title)
            ? "New " + MeetingsCentreRules.ItemKindWord(f.Kind).ToLowerInvariant()
            : f.Title;

        // Opens the page and the grid here, and the main column further down. The three closes
        // after the main column shut them in reverse order. When the list is shown, it is written
        // into the grid ahead of the main column.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-progpage");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "mt-prog-grid");

        // The list appears once there is at least one item, or when a new unsaved form (Id 0) is
        // open. This way the first item being written already has a row in the list, even on an
        // empty programme.
        if (Ordered.Count > 0 || _form is { Id: 0 })
        {
            ProgrammeList();
        }

        // The sequence numbers jump from 3 to 49 because 4 to 48 belong to ProgrammeList, which
        // writes into this same builder. Each local function owns its own fixed range, so Blazor's
        // diff can match frames between renders. New frames need numbers that collide with no
        // other range.
        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "mt-prog-main");

        // The proposals card is only written when at least one proposal is waiting. An empty list
        // leaves no header and no empty card.
        if (Waiting.Count > 0)
        {
            WaitingProposals();
        }

        // The import summary stays on screen after every later render until its own Close button
        // sets _imported back to null.
        if (_imported is { } imported)
        {
            ImportedSlides(imported);
        }

        // The && binds tighter than ||, so this reads as _adding, or (no items and no form open).
        // An empty programme with nothing open therefore always shows the chooser. When items
        // exist, no form is open and _adding is false, the main column holds only the optional
        // cards above.
        if (_adding || Ordered.Count == 0 && _form == null)
        {
            AddCard();
        }
        else if (_form is { } form)
        {
            FormCard(form);
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The drawer only renders while a question is being edited and the open form is a saved
        // item (Id above 0). A question with Id 0 stands for a new one, so the drawer receives a
        // null Question and the Save and Delete choices below follow that same test.
        if (_question is { } editing && _form is { Id: > 0 } forItem)
        {
            builder.OpenComponent<MeetingQuestionDrawer>(420);
            builder.AddComponentParameter(421, "Question", editing.Id == 0 ? null : editing);
            builder.AddComponentParameter(422, "Kind", forItem.Kind);
            builder.AddComponentParameter(423, "DefaultSeconds", forItem.DefaultSeconds);
            builder.AddComponentParameter(424, "DefaultPoints", forItem.DefaultPoints);
            // Save routes on the captured question's Id. An Id of 0 calls AddMeetingQuestionAsync;
            // any other Id calls UpdateMeetingQuestionAsync with that Id. Both calls are scoped to
            // this meeting and the open item. The lambda captures editing and forItem from this
            // render, so it always targets the item that was open when the drawer was drawn.
            builder.AddComponentParameter(425, "Save", new Func<SaveMeetingQuestionRequest, Task<MeetingQuestionDto>>(r => editing.Id == 0
                ? MeetingsApi.AddMeetingQuestionAsync(Api, Meeting.Id, forItem.Id, r)
                : MeetingsApi.UpdateMeetingQuestionAsync(Api, Meeting.Id, forItem.Id, editing.Id, r)));
            // A new question gets no Delete delegate at all, because it has nothing stored to
            // remove. A saved one gets a call bound to its meeting, item and question Ids.
            builder.AddComponentParameter(426, "Delete", editing.Id == 0
                ? null
                : new Func<Task>(() => MeetingsApi.DeleteMeetingQuestionAsync(Api, Meeting.Id, forItem.Id, editing.Id)));
            // Clearing _question makes the opening condition false, so the drawer drops out of the
            // tree on the next render.
            builder.AddComponentParameter(427, "OnClose", EventCallback.Factory.Create(this, () => _question = null));
            builder.AddComponentParameter(428, "OnChanged", EventCallback.Factory.Create(this, QuestionChangedAsync));
            builder.CloseComponent();
        }

        // The bank dialog is always in the tree. It is open exactly while _banks holds a list, and
        // closing it sets _banks back to null. _keeping switches the title and the body between
        // adding questions from a bank and keeping questions in one.
        builder.OpenComponent<DsDialog>(429);
        builder.AddComponentParameter(430, "Open", _banks != null);
        builder.AddComponentParameter(431, "Title", _keeping ? "Keep these questions in a bank" : "Add questions from a bank");
        builder.AddComponentParameter(432, "OnClose", EventCallback.Factory.Create(this, () => _banks = null));
        builder.AddComponentParameter(433, "Wide", true);
        // BankDialogBody is cast to a RenderFragment, so the dialog calls it with its own builder,
        // named inner there, rather than this outer builder.
        builder.AddComponentParameter(434, "ChildContent", (RenderFragment)BankDialogBody);
        builder.CloseComponent();

        builder.AddMarkupContent(501, "\r\n\r\n");

        // The confirm is open while _deletingItem is true, and the Delete button on the item card
        // sets that flag. Confirming runs DeleteItemAsync. Cancelling only clears the flag and
        // touches nothing stored.
        builder.OpenComponent<DsConfirm>(502);
        builder.AddComponentParameter(503, "Open", _deletingItem);
        builder.AddComponentParameter(504, "Title", "Delete this item?");
        builder.AddComponentParameter(505, "Body", "Its questions go with it.");
        builder.AddComponentParameter(506, "ConfirmLabel", "Delete");
        builder.AddComponentParameter(507, "Danger", true);
        builder.AddComponentParameter(508, "OnConfirm", EventCallback.Factory.Create(this, DeleteItemAsync));
        builder.AddComponentParameter(509, "OnCancel", EventCallback.Factory.Create(this, () => _deletingItem = false));
        builder.CloseComponent();

        // Writes the left-hand nav: a header with the item count, then one numbered row per item
        // in Ordered. A row can be clicked to open it, dragged to a new place, or moved with keys.
        // A trailing row is added for a new form that has not been saved yet.
        void ProgrammeList()
        {
            builder.OpenElement(4, "nav");
            builder.AddAttribute(5, "class", "mt-prog-list");
            builder.AddAttribute(6, "aria-label", "The programme");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mt-prog-list-h");
            builder.AddMarkupContent(9, "<b>Programme</b>");
            builder.OpenElement(10, "span");
            // Only a count of exactly 1 uses the singular. With a fresh form open on an empty
            // programme, the header reads "0 items", and with three items it reads "3 items".
            builder.AddContent(11, Ordered.Count == 1 ? "1 item" : $"{Ordered.Count} items");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n            ");

            builder.OpenElement(13, "ol");
            // The index from Select supplies the 1-based number shown in each row. The same
            // pairing appears in the placement select and in the item menu, so the numbers agree
            // across all three.
            foreach (var (it, i) in Ordered.Select((it, i) => (it, i)))
            {
                // A row counts as open when its Id matches the open form and the add chooser is
                // not showing. In that case open holds the form, so the row shows its unsaved
                // title and details instead of the stored ones.
                var on = !_adding && it.Id == _form?.Id;
                var open = on ? _form : null;

                builder.OpenElement(14, "li");
                // Blazor leaves out attributes whose value is null, so data-on here and
                // aria-current on the button appear only on the open row.
                builder.AddAttribute(15, "data-on", on ? "1" : null);
                builder.AddAttribute(16, "data-drop", DropEdge(it.Id));
                // Once Ended is true, rows stop being draggable, and both the grip and the
                // movement hint are left out. The drag handlers stay attached but no drag can
                // start.
                builder.AddAttribute(17, "draggable", Ended ? "false" : "true");
                // A drag records the dragged item's Id on start and the hovered row's Id on enter.
                // DropEdge reads that state for each row's data-drop value.
                builder.AddAttribute(18, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => _dragging = it.Id));
                // Browsers only fire drop on an element whose dragover default was prevented.
                // Without this line, DropAsync would never run.
                builder.AddEventPreventDefaultAttribute(19, "ondragover", true);
                builder.AddAttribute(20, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => _dropTarget = it.Id));
                // Dragend fires after every drag, dropped or not. Clearing both Ids here keeps a
                // cancelled drag, or one released outside the list, from leaving a row marked.
                builder.AddAttribute(21, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, () =>
                {
                    _dragging = null;
                    _dropTarget = null;
                }));
                // DropAsync receives the Id of the row the item was released on.
                builder.AddAttribute(22, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => DropAsync(it.Id)));

                if (!Ended)
                {
                    builder.AddMarkupContent(23, "<span class=\"mt-grip\" aria-hidden=\"true\">⠿</span>");
                }

                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "class", "mt-prog-li");
                builder.AddAttribute(27, "aria-current", on ? "true" : null);
                builder.AddAttribute(28, "title", Ended ? null : "Drag to move it, or Alt+Up and Alt+Down");
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoAsync(it.Id)));
                // The keydown handler receives both the key event and the item, which is where the
                // Alt+Up and Alt+Down moves named in the title hint are handled.
                builder.AddAttribute(30, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => ListKeyAsync(e, it)));

                builder.OpenElement(31, "i");
                builder.AddContent(32, i + 1);
                builder.CloseElement();

                builder.OpenElement(33, "span");
                builder.AddAttribute(34, "class", "mt-dd-t");
                builder.OpenElement(35, "b");
                builder.AddContent(36, open is null ? it.Title : open.Title);
                builder.CloseElement();
                builder.OpenElement(37, "i");
                // Meta describes the stored item, or a draft built from the open form, so the
                // details line follows unsaved edits in the same way the title does.
                builder.AddContent(38, Meta(open is null ? it : Draft(open)));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            // A form with Id 0 is an item not yet saved, and it is placed last in the list. Its
            // row is a plain span rather than a button, with no drag or click handlers, since
            // there is nothing stored to move or open. It is hidden while the add chooser is
            // showing.
            if (!_adding && _form is { Id: 0 } fresh)
            {
                builder.OpenElement(39, "li");
                builder.AddAttribute(40, "data-on", "1");
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "mt-prog-li");
                builder.AddMarkupContent(43, "<i>+</i>");
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "mt-dd-t");
                builder.OpenElement(46, "b");
                builder.AddContent(47, Named(fresh));
                builder.CloseElement();
                builder.AddMarkupContent(48, "<i>Not added yet</i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // Writes the card of proposed items. Each proposal shows a summary line, and either a
        // Decide link or, for the one being decided, a placement select, a note field and the
        // Cancel, Decline and Approve buttons.
        void WaitingProposals()
        {
            builder.OpenElement(51, "section");
            builder.AddAttribute(52, "class", "mt-prog-card mt-proposed");
            builder.AddAttribute(53, "aria-label", "Proposed items");

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "mt-prog-head");
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "mt-prog-head-t");
            builder.AddMarkupContent(58, "<b>Waiting for you</b>");
            builder.OpenElement(59, "span");
            // Only a count of exactly 1 uses the singular, for example "1 item proposed" against
            // "4 items proposed".
            builder.AddContent(60, Waiting.Count == 1 ? "1 item proposed" : $"{Waiting.Count} items proposed");
            builder.AddMarkupContent(61, " · approve and place it, or decline it with a reason");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n            ");

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "mt-prog-body");
            foreach (var pr in Waiting)
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "mt-min-act");

                builder.OpenElement(67, "span");
                builder.AddAttribute(68, "class", "mt-dd-t");
                builder.OpenElement(69, "b");
                builder.AddContent(70, pr.Title);
                builder.CloseElement();
                builder.OpenElement(71, "i");
                builder.AddContent(72, pr.Name);
                // Each optional part adds its own " · " separator only when it has a value. A
                // proposal of 10 planned minutes with a slide and no reason reads "name · 10 min ·
                // with a slide".
                builder.AddContent(73, pr.PlannedMinutes is { } minutes ? $" · {minutes} min" : "");
                builder.AddContent(74, pr.WithSlide ? " · with a slide" : " · a topic");
                builder.AddContent(75, pr.Why is { } why ? " · " + why : "");
                builder.CloseElement();
                builder.CloseElement();

                // _deciding holds a single proposal Id, so only one proposal shows the decision
                // controls at a time.
                if (_deciding == pr.Id)
                {
                    builder.OpenElement(76, "span");
                    builder.AddAttribute(77, "class", "mt-decide");

                    builder.OpenElement(78, "label");
                    builder.AddAttribute(79, "class", "dfield");
                    builder.AddMarkupContent(80, "<span class=\"dlab\"><span>Place it after</span></span>\r\n                                    ");
                    builder.OpenElement(81, "select");
                    // A null _after is shown as the empty string, which matches the first option
                    // with no value, "The end of the programme".
                    builder.AddAttribute(82, "value", _after?.ToString() ?? "");
                    // Any value that does not parse as an integer, including the first option's,
                    // turns back into null, which means the end of the programme. An item's option
                    // gives its Id.
                    builder.AddAttribute(83, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                        _after = int.TryParse(e.Value?.ToString(), out var after) ? after : null));
                    builder.OpenElement(84, "option");
                    builder.AddAttribute(85, "value");
                    builder.AddContent(86, "The end of the programme");
                    builder.CloseElement();
                    foreach (var (it, i) in Ordered.Select((it, i) => (it, i)))
                    {
                        builder.OpenElement(87, "option");
                        // Options carry item Ids, not positions. _after therefore names the item
                        // to follow, and the numbers beside the titles are for display only.
                        builder.AddAttribute(88, "value", it.Id);
                        builder.AddContent(89, i + 1);
                        builder.AddContent(90, ". ");
                        builder.AddContent(91, it.Title);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(92, "\r\n                                ");

                    builder.OpenElement(93, "label");
                    builder.AddAttribute(94, "class", "dfield");
                    builder.OpenElement(95, "span");
                    builder.AddAttribute(96, "class", "dlab");
                    builder.OpenElement(97, "span");
                    builder.AddContent(98, "A line to ");
                    builder.AddContent(99, pr.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(100, "<span>Needed to decline</span>");
                    builder.CloseElement();
                    builder.AddMarkupContent(101, "\r\n                                    ");
                    builder.OpenElement(102, "input");
                    builder.AddAttribute(103, "maxlength", 400);
                    builder.AddAttribute(104, "autocomplete", "off");
                    builder.AddAttribute(105, "value", _decideNote);
                    // The note is stored on every keystroke, so the Decline button's disabled
                    // state follows the typing without waiting for blur.
                    builder.AddAttribute(106, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _decideNote = e.Value?.ToString()));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(107, "\r\n                                ");

                    builder.OpenElement(108, "span");
                    builder.AddAttribute(109, "class", "mt-agenda-acts");
                    builder.OpenComponent<DsButtonControl>(110);
                    builder.AddComponentParameter(111, "Label", "Cancel");
                    builder.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create(this, () => _deciding = null));
                    builder.CloseComponent();
                    builder.AddMarkupContent(113, "\r\n                                    ");
                    builder.OpenComponent<DsButtonControl>(114);
                    builder.AddComponentParameter(115, "Label", "Decline");
                    // Declining needs a note with at least one non-space character, which is the
                    // "Needed to decline" line above. Approve is held back only while _busy.
                    builder.AddComponentParameter(116, "Disabled", _busy || string.IsNullOrWhiteSpace(_decideNote));
                    builder.AddComponentParameter(117, "OnClick", EventCallback.Factory.Create(this, () => DecideAsync(pr, false)));
                    builder.CloseComponent();
                    builder.AddMarkupContent(118, "\r\n                                    ");
                    builder.OpenComponent<DsButtonPrimary>(119);
                    builder.AddComponentParameter(120, "Label", "Approve");
                    builder.AddComponentParameter(121, "Busy", _busy);
                    builder.AddComponentParameter(122, "Disabled", _busy);
                    builder.AddComponentParameter(123, "OnClick", EventCallback.Factory.Create(this, () => DecideAsync(pr, true)));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(124, "span");
                    builder.AddAttribute(125, "class", "mt-row-acts");
                    builder.OpenElement(126, "button");
                    builder.AddAttribute(127, "type", "button");
                    builder.AddAttribute(128, "class", "ds-lnk");
                    // Opening a proposal resets the placement and the note, so values typed for a
                    // proposal decided earlier never carry over. Because _deciding holds one Id,
                    // opening this proposal also closes any other.
                    builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        _deciding = pr.Id;
                        _after = null;
                        _decideNote = null;
                    }));
                    builder.AddContent(130, "Decide");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // Writes the summary of a finished PowerPoint import: the slide count, a line that depends
        // on whether anything was left out, a Close link, and a list of what was left out when
        // there is any.
        void ImportedSlides(MeetingImportResultDto imported)
        {
            builder.OpenElement(131, "section");
            builder.AddAttribute(132, "class", "mt-prog-card mt-imported");
            builder.AddAttribute(133, "role", "status");
            builder.AddAttribute(134, "aria-label", "What was brought in");

            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "mt-prog-head");
            builder.OpenElement(137, "span");
            builder.AddAttribute(138, "class", "mt-prog-head-t");
            builder.OpenElement(139, "b");
            // The count comes from the imported items, for example "1 slide brought in" or "6
            // slides brought in".
            builder.AddContent(140, imported.Items.Count == 1 ? "1 slide brought in" : $"{imported.Items.Count} slides brought in");
            builder.CloseElement();
            builder.OpenElement(141, "span");
            // The wording switches on whether LeftOut is empty, and the list below is written only
            // when it is not.
            builder.AddContent(142, imported.LeftOut.Count == 0
                ? "Everything on them came across. Read each one through before the day."
                : "Some things could not come across. Read each slide through before the day.");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(143, "\r\n                ");
            builder.OpenElement(144, "button");
            builder.AddAttribute(145, "type", "button");
            builder.AddAttribute(146, "class", "ds-lnk");
            builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _imported = null));
            builder.AddContent(148, "Close");
            builder.CloseElement();
            builder.CloseElement();

            if (imported.LeftOut.Count > 0)
            {
                builder.OpenElement(149, "div");
                builder.AddAttribute(150, "class", "mt-prog-body");
                builder.OpenElement(151, "ul");
                builder.AddAttribute(152, "class", "mt-leftout");
                foreach (var left in imported.LeftOut)
                {
                    builder.OpenElement(153, "li");
                    builder.AddContent(154, left);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Writes the chooser for a new item in four groups: slide layouts, filled-in layouts,
        // other kinds, and a PowerPoint upload with its hint and any import error.
        void AddCard()
        {
            builder.OpenElement(155, "div");
            builder.AddAttribute(156, "class", "mt-prog-card");

            builder.OpenElement(157, "div");
            builder.AddAttribute(158, "class", "mt-prog-head");
            builder.OpenElement(159, "span");
            builder.AddAttribute(160, "class", "mt-prog-head-t");
            builder.OpenElement(161, "b");
            // An empty programme gets "Start" wording and a hint that mentions the other kinds.
            // Otherwise the card reads as an addition.
            builder.AddContent(162, Ordered.Count == 0 ? "Start the programme" : "Add to the programme");
            builder.CloseElement();
            builder.AddMarkupContent(163, "\r\n                    ");
            builder.OpenElement(164, "span");
            builder.AddContent(165, Ordered.Count == 0
                ? "Pick how the first slide looks, or start with a video, a guide, a game or a poll."
                : "Pick a layout for a slide, or something else to add.");
            builder.CloseElement();
            builder.CloseElement();
            // Cancel only appears once items exist. With no items and no form open, the chooser
            // shows whatever _adding is, so a Cancel there would change nothing.
            if (Ordered.Count > 0)
            {
                builder.OpenElement(166, "button");
                builder.AddAttribute(167, "type", "button");
                builder.AddAttribute(168, "class", "ds-lnk");
                builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _adding = false));
                builder.AddContent(170, "Cancel");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(171, "\r\n            ");

            builder.OpenElement(172, "div");
            builder.AddAttribute(173, "class", "mt-prog-body");

            builder.AddMarkupContent(174, "<p class=\"mt-adds-k\">A slide</p>\r\n                ");
            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "mt-adds");
            // Both slide groups start a Slide with the chosen layout. The third group starts its
            // own kind with the layout type's default value.
            foreach (var (layout, name, line) in MeetingSlides.Layouts)
            {
                builder.OpenElement(177, "button");
                builder.AddAttribute(178, "type", "button");
                builder.AddAttribute(179, "class", "mt-add");
                builder.AddAttribute(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Start(MeetingItemKind.Slide, layout)));
                builder.OpenElement(181, "svg");
                builder.AddAttribute(182, "class", "mt-add-pic");
                builder.AddAttribute(183, "viewBox", "0 0 120 68");
                builder.AddAttribute(184, "aria-hidden", "true");
                // MarkupString writes LayoutPic's SVG content into the svg element as raw markup,
                // without escaping.
                builder.AddContent(185, new MarkupString(LayoutPic(layout)));
                builder.CloseElement();
                builder.AddMarkupContent(186, "\r\n                            ");
                builder.OpenElement(187, "b");
                builder.AddContent(188, name);
                builder.CloseElement();
                builder.OpenElement(189, "span");
                builder.AddContent(190, line);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(191, "\r\n                ");

            builder.AddMarkupContent(192, "<p class=\"mt-adds-k\">Filled in by Raldalio</p>\r\n                ");
            builder.OpenElement(193, "div");
            builder.AddAttribute(194, "class", "mt-adds");
            foreach (var (layout, name, line) in MeetingSlides.Filled)
            {
                builder.OpenElement(195, "button");
                builder.AddAttribute(196, "type", "button");
                builder.AddAttribute(197, "class", "mt-add");
                builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Start(MeetingItemKind.Slide, layout)));
                builder.OpenElement(199, "svg");
                builder.AddAttribute(200, "class", "mt-add-pic");
                builder.AddAttribute(201, "viewBox", "0 0 120 68");
                builder.AddAttribute(202, "aria-hidden", "true");
                builder.AddContent(203, new MarkupString(LayoutPic(layout)));
                builder.CloseElement();
                builder.AddMarkupContent(204, "\r\n                            ");
                builder.OpenElement(205, "b");
                builder.AddContent(206, name);
                builder.CloseElement();
                builder.OpenElement(207, "span");
                builder.AddContent(208, line);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(209, "\r\n                ");

            builder.AddMarkupContent(210, "<p class=\"mt-adds-k\">Something else</p>\r\n                ");
            builder.OpenElement(211, "div");
            builder.AddAttribute(212, "class", "mt-adds");
            foreach (var (kind, name, line) in Adds)
            {
                builder.OpenElement(213, "button");
                builder.AddAttribute(214, "type", "button");
                builder.AddAttribute(215, "class", "mt-add");
                builder.AddAttribute(216, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Start(kind, default)));
                builder.OpenElement(217, "svg");
                builder.AddAttribute(218, "class", "mt-add-pic");
                builder.AddAttribute(219, "viewBox", "0 0 120 68");
                builder.AddAttribute(220, "aria-hidden", "true");
                // Snippet supplies the picture for a non-slide kind in the same 120 by 68 frame
                // the layouts use.
                builder.AddContent(221, new MarkupString(Snippet(kind)));
                builder.CloseElement();
                builder.AddMarkupContent(222, "\r\n                            ");
                builder.OpenElement(223, "b");
                builder.AddContent(224, name);
                builder.CloseElement();
                builder.OpenElement(225, "span");
                builder.AddContent(226, line);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(227, "\r\n                ");

            builder.AddMarkupContent(228, "<p class=\"mt-adds-k\">Already written in PowerPoint</p>\r\n                ");
            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "mt-deck");
            builder.OpenElement(231, "label");
            builder.AddAttribute(232, "class", "mt-choose");
            // data-busy and the label text both follow _importing, and the file input below is
            // disabled for the same span, so a second file cannot be chosen mid-import.
            builder.AddAttribute(233, "data-busy", _importing ? "1" : null);
            builder.AddContent(234, _importing ? "Bringing it in…" : "Bring in a PowerPoint");
            builder.AddMarkupContent(235, "\r\n                        ");
            builder.OpenComponent<InputFile>(236);
            // ImportAsync receives the chosen file through the change event, and the accept list
            // narrows the picker to .pptx files.
            builder.AddComponentParameter(237, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ImportAsync));
            builder.AddComponentParameter(238, "accept", ".pptx,application/vnd.openxmlformats-officedocument.presentationml.presentation");
            builder.AddComponentParameter(239, "disabled", _importing);
            builder.AddComponentParameter(240, "aria-label", "Choose a PowerPoint to bring in");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(241, "\r\n                    ");
            builder.AddMarkupContent(242, "<span class=\"dhint mt-deck-hint\">A .pptx file. Each slide joins the end of the programme with its title, points, bold words, speaker notes and first picture. The slides take this programme's look, not the PowerPoint's colours and fonts.</span>");
            builder.CloseElement();

            // An import error is written under the upload area in this same card, whenever
            // _importProblem holds a message.
            if (_importProblem is { } problem)
            {
                builder.OpenComponent<DsStateInlineError>(243);
                builder.AddComponentParameter(244, "Title", "The PowerPoint was not brought in");
                builder.AddComponentParameter(245, "Message", problem);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // Writes the open item's card. The header has the item picker, the item name, the tabs and
        // the delete link, plus an optional item menu. The body changes with the tab, and the save
        // bar comes last.
        void FormCard(ItemForm form)
        {
            // at is -1 when no item in Ordered has the form's Id, which is how a new form is told
            // apart here. The third item gives at 2, so the header reads "3. Title".
            var at = Ordered.FindIndex(i => i.Id == form.Id);
            // The draft is built once per render and shared by the header lines and the preview,
            // so they all describe the same unsaved state.
            var draft = Draft(form);

            builder.OpenElement(246, "div");
            builder.AddAttribute(247, "class", "mt-prog-card");

            builder.OpenElement(248, "div");
            builder.AddAttribute(249, "class", "mt-prog-cardhead");

            builder.OpenElement(250, "button");
            builder.AddAttribute(251, "type", "button");
            builder.AddAttribute(252, "class", "mt-dd");
            builder.AddAttribute(253, "aria-expanded", _menu ? "true" : "false");
            builder.AddAttribute(254, "aria-label", "The item open: choose another");
            builder.AddAttribute(255, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _menu = !_menu));
            builder.OpenElement(256, "span");
            builder.AddAttribute(257, "class", "mt-dd-t");
            builder.OpenElement(258, "b");
            // A stored item shows its position and title. A new one falls back to Named, so an
            // untitled new item still gets a label.
            builder.AddContent(259, at < 0 ? Named(form) : $"{at + 1}. {form.Title}");
            builder.CloseElement();
            builder.OpenElement(260, "i");
            builder.AddContent(261, Meta(draft));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(262, "\r\n                    ");
            builder.AddMarkupContent(263, "<svg class=\"mt-dd-chev\" viewBox=\"0 0 16 16\" aria-hidden=\"true\"><path d=\"M4 6l4 4 4-4\"></path></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(264, "\r\n                ");

            builder.OpenElement(265, "span");
            builder.AddAttribute(266, "class", "mt-pick-name mt-dd-t");
            builder.OpenElement(267, "b");
            builder.AddContent(268, Named(form));
            builder.CloseElement();
            builder.OpenElement(269, "i");
            builder.AddContent(270, Meta(draft));
            builder.AddContent(271, at < 0 ? " · not added yet" : "");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(272, "\r\n                <span class=\"mt-sp\"></span>\r\n                ");

            builder.OpenElement(273, "div");
            builder.AddAttribute(274, "class", "mt-prog-tabs");
            builder.OpenComponent<DsKindStrip>(275);
            builder.AddComponentParameter(276, "Bare", true);
            builder.AddComponentParameter(277, "AriaLabel", "This item");
            // The tab strip's segments come from ItemTabs for this form, and picking one only sets
            // _tab, which the body switch reads.
            builder.AddComponentParameter(278, "Segments", ItemTabs(form));
            builder.AddComponentParameter(279, "Value", _tab);
            builder.AddComponentParameter(280, "ValueChanged", EventCallback.Factory.Create<string>(this, t => _tab = t));
            builder.CloseComponent();
            builder.CloseElement();

            // Delete is offered only for an item already in the programme, and not once Ended. The
            // button only raises the confirm; nothing is removed until it is confirmed.
            if (at >= 0 && !Ended)
            {
                builder.OpenElement(281, "button");
                builder.AddAttribute(282, "type", "button");
                builder.AddAttribute(283, "class", "ds-lnk mt-prog-del");
                builder.AddAttribute(284, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _deletingItem = true));
                builder.AddContent(285, "Delete this item");
                builder.CloseElement();
            }

            if (_menu)
            {
                // This empty button sits behind the open menu, so a click anywhere outside the
                // menu closes it.
                builder.OpenElement(286, "button");
                builder.AddAttribute(287, "type", "button");
                builder.AddAttribute(288, "class", "mt-menu-back");
                builder.AddAttribute(289, "aria-label", "Close the list");
                builder.AddAttribute(290, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _menu = false));
                builder.CloseElement();
                builder.AddMarkupContent(291, "\r\n                    ");

                builder.OpenElement(292, "div");
                builder.AddAttribute(293, "class", "mt-menu");
                builder.AddAttribute(294, "role", "list");
                builder.AddAttribute(295, "aria-label", "The programme");
                // The menu lists every stored item with its number and details. The open one is
                // marked with data-on, and clicking a row opens that item through the same GoAsync
                // the side list uses.
                foreach (var (it, i) in Ordered.Select((it, i) => (it, i)))
                {
                    builder.OpenElement(296, "div");
                    builder.AddAttribute(297, "class", "mt-menu-row");
                    builder.AddAttribute(298, "role", "listitem");
                    builder.AddAttribute(299, "data-on", it.Id == form.Id ? "1" : null);

                    builder.OpenElement(300, "button");
                    builder.AddAttribute(301, "type", "button");
                    builder.AddAttribute(302, "class", "mt-menu-open");
                    builder.AddAttribute(303, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoAsync(it.Id)));
                    builder.OpenElement(304, "span");
                    builder.AddAttribute(305, "class", "mt-dd-t");
                    builder.OpenElement(306, "b");
                    builder.AddContent(307, i + 1);
                    builder.AddContent(308, ". ");
                    builder.AddContent(309, it.Title);
                    builder.CloseElement();
                    builder.OpenElement(310, "i");
                    builder.AddContent(311, Meta(it));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    if (!Ended)
                    {
                        builder.OpenElement(312, "span");
                        builder.AddAttribute(313, "class", "mt-row-acts");
                        builder.OpenElement(314, "button");
                        builder.AddAttribute(315, "type", "button");
                        builder.AddAttribute(316, "class", "ds-lnk");
                        // Up is disabled on the first row and Down on the last, so MoveItemAsync
                        // is only asked for a step of -1 or 1 that stays inside the list.
                        builder.AddAttribute(317, "disabled", i == 0);
                        builder.AddAttribute(318, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveItemAsync(it, -1)));
                        builder.AddContent(319, "Up");
                        builder.CloseElement();
                        builder.AddMarkupContent(320, "\r\n                                        ");
                        builder.OpenElement(321, "button");
                        builder.AddAttribute(322, "type", "button");
                        builder.AddAttribute(323, "class", "ds-lnk");
                        builder.AddAttribute(324, "disabled", i == Ordered.Count - 1);
                        builder.AddAttribute(325, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveItemAsync(it, 1)));
                        builder.AddContent(326, "Down");
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.AddMarkupContent(327, "\r\n            ");

            builder.OpenElement(328, "div");
            builder.AddAttribute(329, "class", "mt-prog-body");
            // Any _tab other than the three named values, null included, falls to CreateBlock.
            // Template and preview write straight into this builder, while questions and create
            // add content from QuestionsBlock and CreateBlock.
            switch (_tab)
            {
                case "template":
                    TemplateTab(form);
                    break;
                case "preview":
                    PreviewTab(form, draft, at);
                    break;
                case "questions":
                    builder.AddContent(409, QuestionsBlock(form));
                    break;
                default:
                    builder.AddContent(410, CreateBlock(form, draft));
                    break;
            }
            builder.CloseElement();
            builder.AddMarkupContent(411, "\r\n            ");

            builder.OpenComponent<DsSaveBar>(412);
            // The save bar shows whenever Dirty reports changes. It labels a form with Id 0 "New"
            // and any other "Changed", and explains when each kind gets saved.
            builder.AddComponentParameter(413, "HasChanges", Dirty);
            builder.AddComponentParameter(414, "Count", form.Id == 0 ? "New" : "Changed");
            builder.AddComponentParameter(415, "Line", form.Id == 0
                ? "This " + MeetingsCentreRules.ItemKindWord(form.Kind).ToLowerInvariant() + " is not on the programme until it is saved."
                : "Saved when you move to another item or leave the tab.");
            // _problem and _busy pass straight through, so a failed save shows its message here
            // and the bar reflects a save in progress. Save goes to SaveClickedAsync and discard
            // to Discard.
            builder.AddComponentParameter(416, "Problem", _problem);
            builder.AddComponentParameter(417, "Saving", _busy);
            builder.AddComponentParameter(418, "OnSave", EventCallback.Factory.Create(this, SaveClickedAsync));
            builder.AddComponentParameter(419, "OnDiscard", EventCallback.Factory.Create(this, Discard));
            builder.CloseComponent();

            builder.CloseElement();
        }

        // Shows both layout groups, with the form's current layout marked by data-on and
        // aria-pressed. A click calls PickLayout on the open form instead of starting a new item.
        // Below the layouts are three choices of look for the whole programme.
        void TemplateTab(ItemForm form)
        {
            builder.AddMarkupContent(330, "<p class=\"mt-adds-k\">Layouts</p>\r\n                        ");
            builder.OpenElement(331, "div");
            builder.AddAttribute(332, "class", "mt-adds");
            foreach (var (layout, name, line) in MeetingSlides.Layouts)
            {
                builder.OpenElement(333, "button");
                builder.AddAttribute(334, "type", "button");
                builder.AddAttribute(335, "class", "mt-add");
                builder.AddAttribute(336, "data-on", form.Layout == layout ? "1" : null);
                builder.AddAttribute(337, "aria-pressed", form.Layout == layout ? "true" : "false");
                builder.AddAttribute(338, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickLayout(form, layout)));
                builder.OpenElement(339, "svg");
                builder.AddAttribute(340, "class", "mt-add-pic");
                builder.AddAttribute(341, "viewBox", "0 0 120 68");
                builder.AddAttribute(342, "aria-hidden", "true");
                builder.AddContent(343, new MarkupString(LayoutPic(layout)));
                builder.CloseElement();
                builder.AddMarkupContent(344, "\r\n                                    ");
                builder.OpenElement(345, "b");
                builder.AddContent(346, name);
                builder.CloseElement();
                builder.OpenElement(347, "span");
                builder.AddContent(348, line);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(349, "\r\n                        ");

            builder.AddMarkupContent(350, "<p class=\"mt-adds-k\">Filled in by Raldalio</p>\r\n                        ");
            builder.OpenElement(351, "div");
            builder.AddAttribute(352, "class", "mt-adds");
            foreach (var (layout, name, line) in MeetingSlides.Filled)
            {
                builder.OpenElement(353, "button");
                builder.AddAttribute(354, "type", "button");
                builder.AddAttribute(355, "class", "mt-add");
                builder.AddAttribute(356, "data-on", form.Layout == layout ? "1" : null);
                builder.AddAttribute(357, "aria-pressed", form.Layout == layout ? "true" : "false");
                builder.AddAttribute(358, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickLayout(form, layout)));
                builder.OpenElement(359, "svg");
                builder.AddAttribute(360, "class", "mt-add-pic");
                builder.AddAttribute(361, "viewBox", "0 0 120 68");
                builder.AddAttribute(362, "aria-hidden", "true");
                builder.AddContent(363, new MarkupString(LayoutPic(layout)));
                builder.CloseElement();
                builder.AddMarkupContent(364, "\r\n                                    ");
                builder.OpenElement(365, "b");
                builder.AddContent(366, name);
                builder.CloseElement();
                builder.OpenElement(367, "span");
                builder.AddContent(368, line);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(369, "\r\n                        ");

            builder.AddMarkupContent(370, "<span class=\"dhint\">Changing the layout keeps the title and the words. Points become the left side of two columns, and two columns become one list going back.</span>");
            builder.AddMarkupContent(371, "<p class=\"mt-adds-k\">How every slide looks</p>\r\n                        ");
            builder.AddMarkupContent(372, "<span class=\"dhint\">Saved straight away, for the whole programme. A slide can choose its own under Create.</span>\r\n                        ");

            builder.OpenElement(373, "div");
            builder.AddAttribute(374, "class", "mt-bgrow");
            builder.AddMarkupContent(375, "<span class=\"mt-bg-lab\"><b>Background</b></span>");
            // Each look row passes its current value through Low, and turns the picked value back
            // with Parse. Only its own argument to SetProgrammeLookAsync is set; the other two are
            // passed as null.
            builder.AddContent(376, LookPick("bg", Low<MeetingSlideBackground>(Meeting.SlideBackground),
                v => SetProgrammeLookAsync(Parse<MeetingSlideBackground>(v), null, null), null));
            builder.CloseElement();
            builder.AddMarkupContent(377, "\r\n                        ");

            builder.OpenElement(378, "div");
            builder.AddAttribute(379, "class", "mt-bgrow");
            builder.AddMarkupContent(380, "<span class=\"mt-bg-lab\"><b>Font</b></span>");
            builder.AddContent(381, LookPick("font", Low<MeetingSlideFont>(Meeting.SlideFont),
                v => SetProgrammeLookAsync(null, Parse<MeetingSlideFont>(v), null), null));
            builder.CloseElement();
            builder.AddMarkupContent(382, "\r\n                        ");

            builder.OpenElement(383, "div");
            builder.AddAttribute(384, "class", "mt-bgrow");
            builder.AddMarkupContent(385, "<span class=\"mt-bg-lab\"><b>Pattern</b><i>On title, section, welcome, agenda and thank you slides</i></span>");
            builder.AddContent(386, LookPick("pattern", Low<MeetingSlidePattern>(Meeting.SlidePattern),
                v => SetProgrammeLookAsync(null, null, Parse<MeetingSlidePattern>(v)), null));
            builder.CloseElement();
        }

        // Shows the draft on a compact stage, with the speaker notes and the next item's title
        // underneath.
        void PreviewTab(ItemForm form, MeetingItemDto draft, int at)
        {
            builder.OpenElement(387, "div");
            builder.AddAttribute(388, "class", "mt-prev-tab");

            builder.OpenElement(389, "div");
            builder.AddAttribute(390, "class", "mt-prevbox");
            builder.OpenComponent<MeetingStage>(391);
            // The stage is built from the draft rather than the stored item, so the preview shows
            // edits before they are saved.
            builder.AddComponentParameter(392, "State", MeetingSlidePreview.Of(Meeting, draft, true));
            builder.AddComponentParameter(393, "Compact", true);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(394, "\r\n                            ");

            builder.OpenElement(395, "div");
            builder.AddAttribute(396, "class", "mt-prev-under");

            builder.OpenElement(397, "div");
            builder.AddAttribute(398, "class", "mt-notes");
            builder.AddMarkupContent(399, "<b>Speaker notes</b>\r\n                                    ");
            builder.OpenElement(400, "p");
            builder.AddContent(401, string.IsNullOrWhiteSpace(form.Notes)
                ? "None. Write them under Create; only you see them, on the presenter."
                : form.Notes);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(402, "\r\n                                ");

            builder.OpenElement(403, "div");
            builder.AddAttribute(404, "class", "mt-next");
            builder.AddMarkupContent(405, "<i>Next</i>\r\n                                    ");
            builder.OpenElement(406, "b");
            // The next item is shown only when the open item is stored and is not the last. For at
            // 0 of three items, this reads "2. " plus the second title. A new form (at -1) or the
            // last item gets "Nothing".
            builder.AddContent(407, at >= 0 && at < Ordered.Count - 1
                ? $"{at + 2}. {Ordered[at + 1].Title}"
                : "Nothing: this is the last item");
            builder.CloseElement();
            // The build hint needs both the form's Builds flag and a layout that
            // MeetingSlides.CanBuild accepts.
            if (form.Builds && MeetingSlides.CanBuild(form.Layout))
            {
                builder.AddMarkupContent(408, "<span class=\"dhint\">The points come up one at a time on the day; this shows them all.</span>");
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        // Writes the bank dialog's body with the dialog's own builder. It lists the banks and, in
        // keeping mode, a field for a new bank name. When adding from a picked bank, it shows that
        // bank's questions as checkboxes. The error line and the action buttons come last.
        void BankDialogBody(RenderTreeBuilder inner)
        {
            // While the dialog is closed, _banks is null and nothing is written.
            if (_banks is not { } banks)
            {
                return;
            }

            // An empty bank list only adds a hint and carries on. Keeping mode can still name a
            // new bank, and the hint mentions that only in that mode.
            if (banks.Count == 0)
            {
                inner.OpenElement(435, "p");
                inner.AddAttribute(436, "class", "dhint");
                inner.AddContent(437, "No question bank yet. Make one on the Meetings centre's Question banks tab");
                inner.AddContent(438, _keeping ? ", or name a new one here" : "");
                inner.AddContent(439, ".");
                inner.CloseElement();
            }

            if (_keeping)
            {
                inner.OpenElement(440, "label");
                inner.AddAttribute(441, "class", "dfield");
                inner.AddMarkupContent(442, "<span class=\"dlab\"><span>A new bank</span></span>\r\n                ");
                inner.OpenElement(443, "input");
                inner.AddAttribute(444, "maxlength", "80");
                inner.AddAttribute(445, "placeholder", "Name it");
                inner.AddAttribute(446, "value", _newBankName);
                // A null input value is stored as an empty string, so the blank-name test on the
                // Keep button treats it as unnamed.
                inner.AddAttribute(447, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _newBankName = e.Value?.ToString() ?? string.Empty));
                inner.CloseElement();
                inner.CloseElement();
            }

            inner.OpenElement(448, "ul");
            inner.AddAttribute(449, "class", "mt-banklist");
            foreach (var bank in banks)
            {
                inner.OpenElement(450, "li");
                inner.OpenElement(451, "button");
                inner.AddAttribute(452, "type", "button");
                inner.AddAttribute(453, "class", "mt-bank");
                // The picked bank is marked by comparing Ids. Choosing a bank goes through
                // PickBankAsync.
                inner.AddAttribute(454, "data-on", _bank?.Id == bank.Id ? "1" : null);
                inner.AddAttribute(455, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickBankAsync(bank)));
                inner.OpenElement(456, "b");
                inner.AddContent(457, bank.Name);
                inner.CloseElement();
                inner.OpenElement(458, "span");
                inner.AddContent(459, bank.QuestionCount);
                inner.AddContent(460, " questions");
                inner.AddContent(461, bank.KeeperName is { } keeper ? " · " + keeper : "");
                inner.CloseElement();
                inner.CloseElement();
                inner.CloseElement();
            }
            inner.CloseElement();

            // Questions are listed only when adding from a bank that has been picked. A null
            // _bankQuestions means they are still loading, and three skeleton lines are shown
            // instead.
            if (!_keeping && _bank is not null)
            {
                if (_bankQuestions == null)
                {
                    inner.OpenComponent<DsStateLoading>(462);
                    inner.AddComponentParameter(463, "Lines", 3);
                    inner.CloseComponent();
                }
                else
                {
                    inner.OpenElement(464, "div");
                    inner.AddAttribute(465, "class", "mt-acts");
                    inner.OpenComponent<DsButtonControl>(466);
                    // The toggle compares counts: with all 4 of 4 questions chosen it reads
                    // "Choose none", and otherwise "Choose all". ToggleAll does the switching.
                    inner.AddComponentParameter(467, "Label", _chosen.Count == _bankQuestions.Count ? "Choose none" : "Choose all");
                    inner.AddComponentParameter(468, "OnClick", EventCallback.Factory.Create(this, ToggleAll));
                    inner.CloseComponent();
                    inner.AddMarkupContent(469, "\r\n                    ");
                    inner.OpenElement(470, "span");
                    inner.AddAttribute(471, "class", "dhint");
                    inner.AddContent(472, _chosen.Count);
                    inner.AddContent(473, " chosen");
                    inner.CloseElement();
                    inner.CloseElement();
                    inner.AddMarkupContent(474, "\r\n                ");

                    inner.OpenElement(475, "ul");
                    inner.AddAttribute(476, "class", "mt-bankqs");
                    foreach (var q in _bankQuestions)
                    {
                        inner.OpenElement(477, "li");
                        inner.OpenComponent<DsInputCheckbox>(478);
                        // Each checkbox reflects whether its Id is in _chosen, and changes go
                        // through Choose with the new value.
                        inner.AddComponentParameter(479, "Checked", _chosen.Contains(q.Id));
                        inner.AddComponentParameter(480, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => Choose(q.Id, v)));
                        inner.AddComponentParameter(481, "Label", q.Text);
                        inner.CloseComponent();
                        inner.OpenElement(482, "span");
                        inner.AddAttribute(483, "class", "mt-bankq-sub");
                        inner.AddContent(484, MeetingsCentreRules.QuestionKindWord(q.Kind));
                        inner.AddContent(485, q.Topic is { } topic ? " · " + topic : "");
                        // Topic and the last score are added only when present, for example " ·
                        // 75% got it right last time" for a value of 75.
                        inner.AddContent(486, q.LastRightPercent is { } right ? $" · {right}% got it right last time" : "");
                        inner.CloseElement();
                        inner.CloseElement();
                    }
                    inner.CloseElement();
                }
            }

            if (_bankProblem is { } problem)
            {
                inner.OpenComponent<DsStateInlineError>(487);
                inner.AddComponentParameter(488, "Title", "That did not work");
                inner.AddComponentParameter(489, "Message", problem);
                inner.CloseComponent();
            }

            inner.OpenElement(490, "div");
            inner.AddAttribute(491, "class", "mt-acts");
            inner.OpenComponent<DsButtonPrimary>(492);
            // When adding, the label carries the chosen count, so 0 chosen reads "Add 0 to the
            // game" and the button is disabled. When keeping, the button needs a picked bank or a
            // non-blank new name. Either mode is disabled while busy.
            inner.AddComponentParameter(493, "Label", _keeping ? "Keep them" : $"Add {_chosen.Count} to the game");
            inner.AddComponentParameter(494, "Disabled", _busy || (_keeping ? _bank is null && string.IsNullOrWhiteSpace(_newBankName) : _chosen.Count == 0));
            inner.AddComponentParameter(495, "Busy", _busy);
            // The single primary button serves both modes through CopyAsync. Cancel closes the
            // dialog by clearing _banks.
            inner.AddComponentParameter(496, "OnClick", EventCallback.Factory.Create(this, CopyAsync));
            inner.CloseComponent();
            inner.AddMarkupContent(497, "\r\n            ");
            inner.OpenComponent<DsButtonControl>(498);
            inner.AddComponentParameter(499, "Label", "Cancel");
            inner.AddComponentParameter(500, "OnClick", EventCallback.Factory.Create(this, () => _banks = null));
            inner.CloseComponent();
            inner.CloseElement();
        }
    }
}
