/*
 * Builds the card for one supervision note on the supervision page, writing Blazor render-tree
 * frames by hand. The card has a header row (who the note is about, when it was written, kind and
 * category, an optional tier, and sent or draft). Below that it shows either the read-only title
 * and body or, when this note is being reworded, editors bound to the page's `_wordsTitle` and
 * `_words` fields. Two page fields hold a note id or null: `_openNote` marks the one note whose
 * settings panel is expanded, and `_wordsNote` the one being reworded. Buttons change those fields
 * or call `SaveWordsAsync` and `DeleteNoteAsync`.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Supervision;

public partial class SupervisionPage : ComponentBase, IDisposable
{
    // --- view ------------------------------------------------------------

    RenderFragment NoteCard(ApptSupervisionPageDto p, ApptSupervisionNoteDto n) => __b =>
    {
        // Both flags come from comparing this note's id with page state, so at most one card at a
        // time can be open or in rewording mode.
        bool open = _openNote == n.Id, rw = _wordsNote == n.Id;
        // The author's name is highlighted only when the note is about a client and that client is
        // the one currently selected in `_sel`.
        bool about = n.About == SupervisionAbout.Client && _sel == n.AboutId;
        // Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        // keep each one unique and in order when adding markup.
        __b.OpenElement(0, "article");
        __b.AddAttribute(1, "class", "sv-note");
        // General notes get a fixed label, because their about-name does not name a person.
        __b.AddAttribute(2, "aria-label", n.About == SupervisionAbout.General ? "Note about the supervision" : "Note about " + n.AboutName);

        __b.OpenElement(3, "div");
        __b.AddAttribute(4, "class", "sv-nh");
        __b.OpenElement(5, "span");
        __b.AddAttribute(6, "class", "sv-nw");
        // A null attribute value makes Blazor leave the `style` attribute out entirely, so
        // non-highlighted names carry no inline style.
        __b.AddAttribute(7, "style", about ? "color:var(--text-accent)" : null);
        __b.AddContent(8, n.AboutName);
        __b.CloseElement();
        __b.AddMarkupContent(9, "\n");
        __b.OpenElement(10, "span");
        __b.AddAttribute(11, "class", "sv-k");
        __b.AddContent(12, SupervisionView.Clock(n.WrittenAt));
        __b.CloseElement();
        __b.AddMarkupContent(13, "\n<span class=\"sv-sp\"></span>\n");
        __b.OpenElement(14, "span");
        __b.AddAttribute(15, "class", "sv-chip");
        __b.AddContent(16, SupervisionView.NoteKind(n));
        // A category is appended after a separator, for example "Observation · Safety", and
        // nothing is added when there is none.
        __b.AddContent(17, n.NoteCategoryName is { } nc ? " · " + nc : "");
        __b.CloseElement();
        // The tier chip is rendered only when the note has a tier name.
        if (n.NoteTierName is { } sl)
        {
            __b.OpenElement(18, "span");
            __b.AddAttribute(19, "class", "sv-chip");
            __b.AddAttribute(20, "title", "Who can read it on " + SupervisionView.First(n.AboutName) + "'s notes");
            __b.AddContent(21, sl);
            __b.CloseElement();
        }
        __b.OpenComponent<DsChip>(22);
        // An unsent note reads "Draft" in a neutral tone; a sent one reads "Sent" plus its clock
        // time in the good tone.
        __b.AddComponentParameter(23, "Label", n.SentAt is { } sa ? "Sent " + SupervisionView.Clock(sa) : "Draft");
        __b.AddComponentParameter(24, "Tone", n.SentAt is null ? "neutral" : "good");
        __b.CloseComponent();
        __b.CloseElement();

        // In rewording mode the editors replace the read-only title and body.
        if (rw)
        {
            __b.OpenElement(25, "input");
            __b.AddAttribute(26, "class", "sv-inp sv-tin");
            __b.AddAttribute(27, "value", _wordsTitle);
            // Each keystroke writes straight into the page's buffer, and a null value becomes an
            // empty string.
            __b.AddAttribute(28, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _wordsTitle = e.Value as string ?? string.Empty));
            __b.AddAttribute(29, "maxlength", "120");
            __b.AddAttribute(30, "placeholder", "Title, so the note reads at a glance");
            __b.AddAttribute(31, "aria-label", "The note's title");
            __b.AddAttribute(32, "spellcheck", "true");
            __b.AddAttribute(33, "lang", "en-NZ");
            __b.CloseElement();
            __b.AddMarkupContent(34, "\n");
            __b.OpenElement(35, "textarea");
            __b.AddAttribute(36, "class", "sv-inp");
            __b.AddAttribute(37, "value", _words);
            __b.AddAttribute(38, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _words = e.Value as string ?? string.Empty));
            __b.AddAttribute(39, "aria-label", "The note");
            __b.AddAttribute(40, "spellcheck", "true");
            __b.AddAttribute(41, "lang", "en-NZ");
            __b.CloseElement();
            __b.AddMarkupContent(42, "\n");
            // The grammar helper gets the current `_words`, so it re-checks on every render while
            // the user types.
            __b.OpenComponent<DsGrammar>(43);
            __b.AddComponentParameter(44, "Value", _words);
            __b.AddComponentParameter(45, "Label", "The note");
            __b.CloseComponent();
            __b.AddMarkupContent(46, "\n");
            __b.OpenElement(47, "div");
            __b.AddAttribute(48, "class", "sv-bar");
            __b.OpenElement(49, "button");
            __b.AddAttribute(50, "type", "button");
            __b.AddAttribute(51, "class", "sv-btn");
            // Cancel only leaves rewording mode; the buffers are overwritten the next time "Change
            // the words" seeds them.
            __b.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _wordsNote = null; }));
            __b.AddContent(53, "Cancel");
            __b.CloseElement();
            __b.AddMarkupContent(54, "\n");
            __b.OpenElement(55, "button");
            __b.AddAttribute(56, "type", "button");
            __b.AddAttribute(57, "class", "sv-btn");
            __b.AddAttribute(58, "data-t", "fill");
            // The disabled flag is derived from whether the body text is blank or whitespace, or a
            // save is already in progress.
            __b.AddAttribute(59, "aria-disabled", Off(string.IsNullOrWhiteSpace(_words) || _busy));
            __b.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveWordsAsync(n)));
            __b.AddContent(61, "Save the words");
            __b.CloseElement();
            __b.CloseElement();
        }
        else
        {
            // The title heading appears only when the note has a title.
            if (n.Title is { } nt)
            {
                __b.OpenElement(62, "h3");
                __b.AddAttribute(63, "class", "sv-nt");
                __b.AddContent(64, nt);
                __b.CloseElement();
            }
            __b.OpenElement(65, "p");
            __b.AddAttribute(66, "class", "sv-p");
            __b.AddContent(67, n.Body);
            __b.CloseElement();
        }

        // A quoted label, when present, is shown under the text with an arrow prefix.
        if (n.QuoteLabel is { } q)
        {
            __b.OpenElement(68, "div");
            __b.AddAttribute(69, "class", "sv-quote");
            __b.OpenElement(70, "span");
            __b.AddMarkupContent(71, "↳ ");
            __b.AddContent(72, q);
            __b.CloseElement();
            __b.CloseElement();
        }

        __b.OpenElement(73, "span");
        __b.AddAttribute(74, "class", "sv-k");
        // The manager's first name is passed only when the viewer is not the manager; for managers
        // null goes in its place.
        __b.AddContent(75, SupervisionView.NoteStateWords(n, p.Staff.First, p.IsManager ? null : p.Manager.First));
        __b.CloseElement();

        // Notes that can be changed get a toggle button, and the rest show the same summary as
        // plain text.
        if (n.CanChange)
        {
            __b.OpenElement(76, "button");
            __b.AddAttribute(77, "type", "button");
            __b.AddAttribute(78, "class", "sv-nsum");
            __b.AddAttribute(79, "aria-expanded", Str(open));
            __b.AddAttribute(80, "aria-label", (open ? "Close" : "Edit") + " the note's settings: " + SupervisionView.NoteSummary(n, p.Staff.First));
            // The lambda captures `open` as it was at render time: clicking an open card clears
            // `_openNote`, and clicking any other card sets it to this id, which closes the panel
            // of the card that was open.
            __b.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _openNote = open ? (int?)null : n.Id; }));
            __b.OpenElement(82, "span");
            __b.AddContent(83, SupervisionView.NoteSummary(n, p.Staff.First));
            __b.CloseElement();
            __b.OpenElement(84, "span");
            __b.AddAttribute(85, "class", "sv-edit");
            __b.AddAttribute(86, "aria-hidden", "true");
            __b.OpenComponent<DsStrokeIcon>(87);
            __b.AddComponentParameter(88, "Kind", "pencil");
            __b.AddComponentParameter(89, "Size", "13px");
            __b.CloseComponent();
            __b.AddContent(90, open ? "Close" : "Edit");
            __b.CloseElement();
            __b.CloseElement();
        }
        else
        {
            __b.OpenElement(91, "span");
            __b.AddAttribute(92, "class", "sv-nsum");
            __b.OpenElement(93, "span");
            __b.AddContent(94, SupervisionView.NoteSummary(n, p.Staff.First));
            __b.CloseElement();
            __b.CloseElement();
        }

        // Both conditions are checked, so a stale `_openNote` pointing at a note that can no
        // longer change shows no settings.
        if (open && n.CanChange)
        {
            __b.AddContent(95, NoteFields(p, n));
            __b.OpenElement(96, "div");
            __b.AddAttribute(97, "class", "sv-bar");
            __b.OpenElement(98, "button");
            __b.AddAttribute(99, "type", "button");
            __b.AddAttribute(100, "class", "sv-btn");
            // Rewording starts by copying the note's body and title into the buffers, with a
            // missing title becoming an empty string.
            __b.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _wordsNote = n.Id; _words = n.Body; _wordsTitle = n.Title ?? string.Empty; }));
            __b.AddContent(102, "Change the words");
            __b.CloseElement();
            __b.AddMarkupContent(103, "\n");
            __b.OpenElement(104, "button");
            __b.AddAttribute(105, "type", "button");
            __b.AddAttribute(106, "class", "sv-btn");
            __b.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteNoteAsync(n)));
            __b.AddContent(108, "Delete");
            __b.CloseElement();
            __b.CloseElement();
        }
        // Closes the article opened at the top of the card.
        __b.CloseElement();
    };
}
