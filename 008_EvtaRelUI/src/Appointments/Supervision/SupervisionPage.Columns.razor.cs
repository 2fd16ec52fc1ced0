/*
 * Builds three pieces of the supervision page by hand with a RenderTreeBuilder: the notes column
 * with its composer, the manager's controls in the head, and the back button. They read the loaded
 * page DTO (_page, or the p passed in) and the component's edit state (_title, _body, _busy,
 * _reclaim, _moreOpen), and send events to handlers on the same partial class. Each handled event
 * re-renders the component, so every change to that state shows up through these fragments.
 * Sequence numbers are constants tied to each call's place in the code, so the diff can match
 * elements between renders.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Supervision;

public partial class SupervisionPage
{
    // a client's name, as the list of what a note is about shows it
    string ClientLabel(int clientId) => _page?.People.FirstOrDefault(r => r.Id == clientId)?.Name ?? "A client";

    // another staff member of a group supervision than the one the page is open on
    bool IsOtherSeat(ApptSupervisionSeatDto s) => _page is { Group: true } p && s.Id != p.Staff.Id;

    /// <summary>The notes written in the supervision, each as its card, and the box a new one is written in.</summary>
    RenderFragment NotesColumn(ApptSupervisionPageDto p) => b =>
    {
        // The section is labelled by the id on the "Notes" heading in the markup just below, so
        // the two strings must stay the same.
        b.OpenElement(0, "section"); b.AddAttribute(1, "class", "sv-col"); b.AddAttribute(2, "aria-labelledby", "sv-notes");
        b.AddMarkupContent(3, "<div class=\"sv-nhd\"><b class=\"sv-h2\" id=\"sv-notes\">Notes</b></div>");
        b.OpenElement(4, "div"); b.AddAttribute(5, "class", "sv-colb");
        // Every card goes in at sequence 6 and no key is set, so the diff pairs old and new cards
        // by their order in p.Notes.
        foreach (var n in p.Notes)
        {
            b.AddContent(6, NoteCard(p, n));
        }
        b.CloseElement();
        // The saved notes show for everyone who gets this column; the writing box appears only
        // when p.CanCompose is true.
        if (p.CanCompose)
        {
            b.OpenElement(7, "div"); b.AddAttribute(8, "class", "sv-card");
            b.OpenElement(9, "select"); b.AddAttribute(10, "class", "sv-inp"); b.AddAttribute(11, "aria-label", "What the note is about");
            // The select shows whatever AboutValue(p) returns on each render, so a choice sticks
            // only through what OnAbout stores.
            b.AddAttribute(12, "value", AboutValue(p));
            b.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnAbout(e.Value as string)));
            // Abouts yields triples; the third part is not used for the options.
            foreach (var (value, label, _) in Abouts(p))
            { b.OpenElement(14, "option"); b.AddAttribute(15, "value", value); b.AddContent(16, label); b.CloseElement(); }
            b.CloseElement();
            b.OpenElement(17, "input"); b.AddAttribute(18, "class", "sv-inp"); b.AddAttribute(19, "placeholder", "Title (optional)");
            // Each keystroke goes to OnTitle or OnBody, so the boxes show _title and _body as they
            // stand; setting them from code changes the boxes on the next render.
            b.AddAttribute(20, "value", _title);
            b.AddAttribute(21, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnTitle(e.Value as string)));
            b.CloseElement();
            b.OpenElement(22, "textarea"); b.AddAttribute(23, "class", "sv-inp"); b.AddAttribute(24, "rows", "4");
            // The textarea has no visible label, so the same hint serves as its placeholder and as
            // its accessible name.
            b.AddAttribute(25, "placeholder", ComposerHint(p)); b.AddAttribute(26, "aria-label", ComposerHint(p));
            b.AddAttribute(27, "value", _body);
            b.AddAttribute(28, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnBody(e.Value as string)));
            b.CloseElement();
            b.OpenElement(29, "button"); b.AddAttribute(30, "type", "button"); b.AddAttribute(31, "class", "sv-btn"); b.AddAttribute(32, "data-t", "fill");
            // Off marks the button as off while a save is busy or while the body is blank or only
            // whitespace; the onclick is attached either way.
            b.AddAttribute(33, "aria-disabled", Off(_busy || string.IsNullOrWhiteSpace(_body)));
            b.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveNoteAsync));
            b.AddContent(35, "Save the note");
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>The manager's controls in the head beside the keep-going and finish buttons: how it is held, the next
    /// appointments, the claim, and More (the staff member's profile, previous supervisions, what the records show).</summary>
    RenderFragment HeadActs => b =>
    {
        // Nothing renders until a page is loaded, and nothing renders for a user who is neither
        // manager nor viewer.
        if (_page is not { } p || !(p.IsManager || p.IsViewer)) return;
        b.OpenElement(0, "span"); b.AddAttribute(1, "class", "sv-acts");
        if (p.CanChooseHow)
        {
            b.OpenComponent<DsSegment>(2);
            b.AddComponentParameter(3, "Options", HowOptions);
            // The segment works in the strings "phone" and "person", and ValueChanged turns them
            // back into the bool HowAsync takes; it is disabled while _busy.
            b.AddComponentParameter(4, "Value", p.ByPhone ? "phone" : "person");
            b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, v => HowAsync(v == "phone")));
            b.AddComponentParameter(6, "Small", true);
            b.AddComponentParameter(7, "Disabled", _busy);
            b.AddComponentParameter(8, "Tour", "supervision-how");
            b.AddComponentParameter(9, "AriaLabel", "How it is held");
            b.CloseComponent();
        }
        foreach (var n in p.NextAppointments)
        {
            // An appointment that overlaps or is too short gets the "warn" tone; any other gets an
            // empty tone.
            b.OpenElement(10, "span"); b.AddAttribute(11, "class", "sv-k"); b.AddAttribute(12, "data-tone", n.Overlaps || n.TooShort ? "warn" : "");
            b.AddContent(13, SupervisionView.NextAppointmentLine(n, p)); b.CloseElement();
        }
        // nothing is claimed for a supervision that did not happen, or whose pay is held
        if (p.Stage is not SupervisionStage.DidNotHappen and not SupervisionStage.NotTapped)
        {
            b.OpenElement(20, "span"); b.AddAttribute(21, "class", "sv-k sv-sum"); b.AddAttribute(22, "data-tour", "supervision-claim");
            // Warns only when nothing is claimed yet, claiming is allowed and the claim is not
            // optional; Claim.Count 0, CanClaim true and ClaimOptional false gives "warn".
            b.AddAttribute(23, "data-tone", Claim.Count == 0 && p.CanClaim && !p.ClaimOptional ? "warn" : "");
            // SumLine is given _reclaim so the line can follow a claim being changed.
            b.AddContent(24, SupervisionView.SumLine(p, ClaimRows, _reclaim)); b.CloseElement();
            var finished = p.Stage == SupervisionStage.Finished;
            // The button hides once a reclaim has started, so StartReclaim cannot be clicked twice
            // in a row.
            if (p.CanChangeClaim && !_reclaim)
            {
                b.OpenElement(33, "button"); b.AddAttribute(34, "type", "button"); b.AddAttribute(35, "class", "sv-btn");
                b.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartReclaim));
                b.AddContent(37, "Change the claim"); b.CloseElement();
            }
            // After finishing, the next supervision's time shows if there is one. Otherwise a
            // booking button shows if there is an address. If neither exists, nothing shows.
            if (finished && !_reclaim)
            {
                if (SupervisionView.NextLine(p) is { } nextWhen)
                {
                    b.OpenElement(38, "span"); b.AddAttribute(39, "class", "sv-k"); b.AddContent(40, nextWhen); b.CloseElement();
                }
                else if (SupervisionView.BookNextAddress(p) is { } bookNext)
                {
                    b.OpenElement(41, "button"); b.AddAttribute(42, "type", "button"); b.AddAttribute(43, "class", "sv-btn");
                    // forceLoad false and replace false: the app moves there without a full page
                    // load and adds a browser history entry.
                    b.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(bookNext, false, false)));
                    b.AddContent(45, "Book the next one"); b.CloseElement();
                }
            }
            // The reason the claim is closed shows whatever the stage, outside the finished and
            // reclaim checks.
            if (p.ClaimClosedWhy is { } closedWhy)
            {
                b.OpenElement(46, "span"); b.AddAttribute(47, "class", "sv-k"); b.AddContent(48, closedWhy); b.CloseElement();
            }
        }
        // The anchor span holds both the More button and its popover.
        b.OpenElement(49, "span"); b.AddAttribute(50, "class", "sv-anchor");
        b.OpenElement(51, "button"); b.AddAttribute(52, "type", "button"); b.AddAttribute(53, "class", "sv-btn");
        b.AddAttribute(54, "aria-expanded", Str(_moreOpen)); b.AddAttribute(55, "aria-haspopup", "dialog");
        // Clicking only flips _moreOpen; the re-render that follows the event adds or removes the
        // popover.
        b.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _moreOpen = !_moreOpen));
        b.AddContent(57, "More ▾"); b.CloseElement();
        if (_moreOpen)
        {
            b.OpenElement(58, "div"); b.AddAttribute(59, "class", "sv-pop"); b.AddAttribute(60, "role", "dialog"); b.AddAttribute(61, "aria-label", "More");
            b.OpenElement(62, "button"); b.AddAttribute(63, "type", "button"); b.AddAttribute(64, "class", "sv-btn");
            b.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenProfile));
            b.AddContent(66, "Open " + p.Staff.First + "'s profile"); b.CloseElement();
            b.AddMarkupContent(67, "<span class=\"sv-pk\">Previous supervisions</span>");
            // With no previous supervisions, a single line says this is the first.
            if (p.Previous.Count == 0)
            {
                b.OpenElement(68, "span"); b.AddAttribute(69, "class", "sv-k");
                b.AddContent(70, "None yet. This is the first supervision with " + p.Staff.First + "."); b.CloseElement();
            }
            else
            {
                b.OpenElement(71, "div");
                foreach (var r in p.Previous)
                {
                    b.OpenElement(72, "button"); b.AddAttribute(73, "type", "button"); b.AddAttribute(74, "class", "sv-prow");
                    // The foreach variable is new on each pass, so each row's lambda opens its own
                    // r.Key.
                    b.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPrevious(r.Key)));
                    b.OpenElement(76, "span"); b.AddAttribute(77, "class", "sv-v"); b.AddContent(78, SupervisionView.Day(r.Date)); b.CloseElement();
                    // Claimed 1 gives "1 client claimed"; 0 gives "0 clients claimed" and 3 gives
                    // "3 clients claimed".
                    b.OpenElement(79, "span"); b.AddAttribute(80, "class", "sv-k"); b.AddContent(81, r.Claimed == 1 ? "1 client claimed" : r.Claimed + " clients claimed"); b.CloseElement();
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.AddMarkupContent(82, "<span class=\"sv-pk\">What the records show</span>");
            b.OpenElement(83, "label"); b.AddAttribute(84, "class", "sv-tick");
            // The box is ticked when approved journals are not hidden; ToggleApprovedAsync
            // receives the raw change args.
            b.OpenElement(85, "input"); b.AddAttribute(86, "type", "checkbox"); b.AddAttribute(87, "checked", !p.HideApproved);
            b.AddAttribute(88, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ToggleApprovedAsync));
            b.CloseElement();
            b.AddContent(89, "Approved journals");
            b.CloseElement();
            b.AddMarkupContent(90, "<span class=\"sv-k\">Saved for you. Other managers keep their own.</span>");
            // Viewers get the profile, the previous supervisions and the records toggle, but not
            // the explanation of the claim.
            if (p.IsManager)
            {
                b.AddMarkupContent(91, "<span class=\"sv-pk\">How the claim works</span>");
                b.OpenElement(92, "span"); b.AddAttribute(93, "class", "sv-k");
                b.AddContent(94, "The whole " + SupervisionView.Quarters(p.Quarters) + " is claimed, at least 15 min a client. Tick the clients you talked about; the ones you write about are ticked for you. When you finish, you share the time between them on a slider.");
                b.CloseElement();
                // The hours-left explanation and the pay line are shown only for a one-to-one
                // supervision.
                if (!p.Group)
                {
                    b.AddMarkupContent(95, "<span class=\"sv-k\">Each client shows the hours they have left in this claim period. A client with none cannot be ticked, and no client takes more than their hours have room for. If the clients you ticked have room for less than the whole time, the rest is paid and not claimed, and your manager is told.</span>");
                    b.OpenElement(96, "span"); b.AddAttribute(97, "class", "sv-k");
                    // In person, the sentence ends after the time; by phone, it also says no km is
                    // claimed.
                    b.AddContent(98, p.Staff.First + " is paid the whole " + SupervisionView.Quarters(p.Quarters) + "." + (p.ByPhone ? " By phone, so no km is claimed." : ""));
                    b.CloseElement();
                }
                b.OpenElement(99, "span"); b.AddAttribute(100, "class", "sv-k");
                // Before finishing, it explains what Finish does; once finished, it says a changed
                // claim does not resend the notes.
                b.AddContent(101, p.Stage == SupervisionStage.Finished ? "Changing the claim does not send your notes again." : "Finish sends your notes where they go, and charges each client claimed their share of the time, for you and for " + p.Staff.First + ".");
                b.CloseElement();
            }
            b.CloseElement();
        }
        // These close the anchor span first, then the sv-acts span opened at the top.
        b.CloseElement();
        b.CloseElement();
    };

    /// <summary>The way back to where the page was opened from: the roster, else the To do list.</summary>
    RenderFragment BackButton => b =>
    {
        b.OpenComponent<DsButtonControl>(0);
        // The label names the roster when Places.Opens("/appointments") is true and the To do list
        // otherwise; Back does the navigating.
        b.AddComponentParameter(1, "Label", Pages.BackLabel(Places.Opens("/appointments") ? "Roster" : "To do list"));
        b.AddComponentParameter(2, "Size", "band");
        b.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, Back));
        b.CloseComponent();
    };
}
