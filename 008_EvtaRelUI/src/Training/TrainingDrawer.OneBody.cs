/*
 * Builds the record form's render tree by hand. It starts with a hidden file input, then shows
 * either the certificate drop zone or a summary of what was read. After that come type, training,
 * near-match or new-course fields, providers, and started or finished with its date. It ends with
 * either the single fixed person or a searchable list of people to tick. Every value shown is read
 * from the drawer's fields, and every change goes back through its handlers, such as PickType,
 * PickCourse, SetFinished, Toggle and SetClient, before Blazor re-renders. Sequence numbers are
 * fixed literals per call site so Blazor can diff each element between renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Training;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Training;

public partial class TrainingDrawer
{
    /// <summary>
    /// The record form: one person's certificate (One set), or a course logged for the people
    /// ticked, with any other training read from the same drop (<paramref name="mix"/>) below.
    /// </summary>
    private void OneBody(RenderTreeBuilder builder, List<AttachPlan> mix)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tr-f");
        // This input is rendered on every pass, in hand mode and after a read too, and it shares
        // DroppedOnFormAsync with the visible picker below.
        builder.OpenComponent<InputFile>(2);
        builder.AddComponentParameter(3, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, DroppedOnFormAsync));
        builder.AddComponentParameter(4, "style", "display:none");
        // Several files are allowed only when One is null; a single person's form takes one
        // certificate.
        builder.AddComponentParameter(5, "multiple", One is null);
        builder.AddComponentParameter(6, "accept", ".pdf,image/*");
        builder.AddComponentParameter(7, "aria-hidden", "true");
        builder.AddComponentParameter(8, "tabindex", "-1");
        builder.CloseComponent();
        // Before anything is read, the form offers reading or hand entry; once read, it shows what
        // was found and a way to start again.
        if (!FormRead)
        {
            // Without change rights the switch is not shown, and _hand keeps whatever value it
            // already has.
            if (Viewer.CanChange)
            {
                builder.OpenComponent<DsSegment>(9);
                builder.AddComponentParameter(10, "Class", "tr-how");
                // On means reading a certificate, so it is the inverse of _hand, and the callback
                // inverts it back.
                builder.AddComponentParameter(11, "On", !_hand);
                builder.AddComponentParameter(12, "OnChanged", EventCallback.Factory.Create<bool>(this, v => _hand = !v));
                builder.AddComponentParameter(13, "OnLabel", "Read a certificate");
                builder.AddComponentParameter(14, "OffLabel", "Enter by hand");
                builder.AddComponentParameter(15, "AriaLabel", "How to record it");
                builder.AddComponentParameter(16, "Fill", true);
                builder.CloseComponent();
            }
            if (!_hand)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "tr-drop");
                builder.OpenElement(19, "span");
                builder.AddAttribute(20, "class", "tr-drop-t");
                builder.AddContent(21, One is not null ? "Drop the certificate to fill this in" : "Drop the certificates to fill this in");
                builder.CloseElement();
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "dhint");
                builder.AddContent(24, One is not null ? "PDF or a photo" : "One for each person. PDF or a photo.");
                builder.CloseElement();
                builder.OpenElement(25, "label");
                builder.AddAttribute(26, "class", "tr-choose");
                builder.AddContent(27, One is not null ? "Choose a file" : "Choose files");
                // The input sits inside the label, so clicking the label text opens the file
                // dialog.
                builder.OpenComponent<InputFile>(28);
                builder.AddComponentParameter(29, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, DroppedOnFormAsync));
                builder.AddComponentParameter(30, "multiple", One is null);
                builder.AddComponentParameter(31, "accept", ".pdf,image/*");
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "tr-file");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "tr-file-t");
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "tr-file-n");
            builder.AddContent(38, FormReadTitle);
            builder.CloseElement();
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "dhint");
            // Polite live region, so screen readers announce FormReadLine when it changes without
            // interrupting.
            builder.AddAttribute(41, "aria-live", "polite");
            builder.AddContent(42, FormReadLine);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "class", "dlink");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartAgainOnForm));
            builder.AddContent(47, "Start again");
            builder.CloseElement();
            builder.CloseElement();
        }

        // Type
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "dfield");
        LabelRow(builder, 50, "Type", TypeTag);
        builder.OpenComponent<DsSegment>(51);
        builder.AddComponentParameter(52, "Options", TypeOptions);
        builder.AddComponentParameter(53, "Value", FormType?.ToString());
        builder.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) =>
        {
            // A value that does not parse as a TrainingType is ignored, and the type stays as it
            // was.
            if (Enum.TryParse<TrainingType>(v, out var picked)) PickType(picked);
        }));
        builder.AddComponentParameter(55, "AriaLabel", "Type");
        builder.AddComponentParameter(56, "Fill", true);
        builder.CloseComponent();
        builder.CloseElement();

        // Training
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "dfield");
        LabelRow(builder, 59, "Training", _oneTag);
        builder.OpenComponent<TrainingPick>(60);
        builder.AddComponentParameter(61, "Items", FormCourseItems);
        // "new" selects the new-course item; otherwise this is the chosen course id, or null when
        // none is chosen.
        builder.AddComponentParameter(62, "Value", _oneNew ? "new" : _courseId?.ToString());
        builder.AddComponentParameter(63, "Label", "Training");
        builder.AddComponentParameter(64, "Placeholder", CoursePlaceholder);
        builder.AddComponentParameter(65, "NoMatch", (Func<string, string?>)CourseNoMatch);
        builder.AddComponentParameter(66, "Last", OffersNewCourse ? NewCourseItem : null);
        builder.AddComponentParameter(67, "OnPick", EventCallback.Factory.Create<string?>(this, PickCourse));
        builder.CloseComponent();
        // The caption describes an existing course only, and is hidden while a new course is being
        // drafted.
        if (!_oneNew && Course is { } course)
        {
            builder.OpenElement(68, "span");
            builder.AddAttribute(69, "class", "dhint");
            builder.AddContent(70, CourseCaption(course));
            builder.CloseElement();
        }
        builder.CloseElement();

        // A near match to answer, or the new course's own fields.
        if (One is not null
            && (_oneMeanId is { } chosen && CourseOf(chosen) is not null || (_oneNew && OneDraft is not null)))
        {
            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "dfield nc-stack");
            // Each part is checked again on its own, so both the near-match choice and the
            // new-course fields can show in the same group.
            if (_oneMeanId is { } meanId && CourseOf(meanId) is { } meanCourse)
                builder.AddContent(73, MeanChoice(meanCourse, _oneRead?.TitleAsPrinted!, _oneMeanAnswer!, PickOneMean));
            if (_oneNew && OneDraft is { } draft)
                builder.AddContent(74, NewCourseFields(draft));
            builder.CloseElement();
        }
        // Providers are listed for a single person, or whenever the same drop held other training.
        if (One is not null || mix.Count > 0)
            builder.AddContent(75, ProviderList());

        // What happened, and when.
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "dfield half");
        builder.AddMarkupContent(78, "<span class=\"dlab\">What happened</span>");
        builder.OpenComponent<DsSegment>(79);
        // On means Started, the inverse of _finished, and the callback inverts it back before
        // SetFinished.
        builder.AddComponentParameter(80, "On", !_finished);
        builder.AddComponentParameter(81, "OnChanged", EventCallback.Factory.Create<bool>(this, v => SetFinished(!v)));
        builder.AddComponentParameter(82, "OnLabel", "Started");
        builder.AddComponentParameter(83, "OffLabel", "Finished");
        builder.AddComponentParameter(84, "AriaLabel", "What happened");
        builder.AddComponentParameter(85, "Fill", true);
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(86, "label");
        builder.AddAttribute(87, "class", "dfield half");
        // The label follows the toggle and carries ReadWord while the date came from a read; any
        // hand edit below clears that tag.
        LabelRow(builder, 88, _finished ? "Finished on" : "Started on", _dateRead ? ReadWord : null);
        builder.OpenComponent<DsDateField<string>>(89);
        builder.AddComponentParameter(90, "Value", Iso(_date));
        // Today is the upper bound, so the picker offers no future date.
        builder.AddComponentParameter(91, "Max", Iso(Today));
        builder.AddComponentParameter(92, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            _date = Parse(e.Value);
            // The date is now the user's own, so the read tag goes away on the next render.
            _dateRead = false;
        }));
        builder.CloseComponent();
        builder.CloseElement();

        if (One is { } one)
        {
            // HoldingFor gives Holds and a Line; the Line is shown only when it is not empty.
            var held = HoldingFor(one);
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "dfield");
            builder.AddMarkupContent(95, "<span class=\"dlab\">Person</span>");
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "tr-fixed");
            builder.AddContent(98, PersonName(one));
            builder.CloseElement();
            if (held.Line.Length > 0)
            {
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "dhint");
                builder.AddContent(101, held.Line);
                builder.CloseElement();
            }
            builder.CloseElement();
            // A client is asked for only when the course is kept per client and this person does
            // not already hold it.
            if (Course is { WithClient: true } && !held.Holds)
            {
                builder.OpenElement(102, "div");
                builder.AddAttribute(103, "class", "dfield");
                // data-ask is "1" until a client is chosen; a null value leaves the attribute out
                // entirely.
                builder.AddAttribute(104, "data-ask", _clients.ContainsKey(one) ? null : "1");
                builder.OpenElement(105, "span");
                builder.AddAttribute(106, "class", "dlabrow");
                builder.AddMarkupContent(107, "<span class=\"dlab\">Client</span>");
                if (!_clients.ContainsKey(one))
                    builder.AddMarkupContent(108, "<span class=\"nc-req\">Required</span>");
                builder.CloseElement();
                ClientPick(builder, 109, one, "Client");
                builder.AddMarkupContent(110, "<span class=\"dhint\">The person it was done with</span>");
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "dgroup");
            builder.AddMarkupContent(113, "<span>People</span>");
            builder.OpenElement(114, "span");
            builder.AddContent(115, TickLine);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(116, "input");
            builder.AddAttribute(117, "class", "tr-search");
            builder.AddAttribute(118, "placeholder", "Search staff");
            builder.AddAttribute(119, "aria-label", "Search staff");
            builder.AddAttribute(120, "value", _search);
            // Updates on every keystroke, turning null into empty; the text also decides which
            // empty-list message shows below.
            builder.AddAttribute(121, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _search = e.Value?.ToString() ?? string.Empty));
            builder.CloseElement();
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "tp-list");
            builder.AddAttribute(124, "role", "group");
            builder.AddAttribute(125, "aria-label", "People");
            foreach (var person in ListedPeople)
            {
                var id = person.UserId;
                var on = _ticked.Contains(id);
                var held = HoldingFor(id);
                // A row looks ticked only if it is in _ticked and its person does not already hold
                // the training, so a holder never shows as ticked.
                var swatch = on && !held.Holds;
                builder.OpenElement(126, "div");
                // Keying by person lets Blazor match rows across searches, so a row's pickers and
                // file inputs stay with their person as the list filters.
                builder.SetKey(id);
                builder.AddAttribute(127, "class", "tp-row");
                builder.AddAttribute(128, "role", "checkbox");
                // Holders leave the tab order and are marked aria-disabled; Toggle and RowKey
                // receive the held flag as it was at render time.
                builder.AddAttribute(129, "tabindex", held.Holds ? "-1" : "0");
                builder.AddAttribute(130, "aria-checked", swatch ? "true" : "false");
                builder.AddAttribute(131, "aria-disabled", held.Holds ? "true" : null);
                builder.AddAttribute(132, "data-on", swatch ? "1" : "0");
                builder.AddAttribute(133, "data-held", held.Holds ? "1" : "0");
                builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(id, held.Holds)));
                builder.AddAttribute(135, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => RowKey(e, id, held.Holds)));
                builder.AddMarkupContent(136, "<span class=\"tp-box\" aria-hidden=\"true\">✓</span>");
                builder.OpenElement(137, "span");
                builder.AddAttribute(138, "class", "tp-av");
                builder.AddAttribute(139, "aria-hidden", "true");
                builder.AddContent(140, person.Initials);
                builder.CloseElement();
                builder.OpenElement(141, "span");
                builder.AddAttribute(142, "class", "tp-t");
                builder.OpenElement(143, "span");
                builder.AddAttribute(144, "class", "tp-n");
                builder.AddContent(145, person.Name);
                builder.CloseElement();
                builder.OpenElement(146, "span");
                builder.AddAttribute(147, "class", "tp-s");
                builder.AddContent(148, person.TeamName ?? "No team");
                builder.CloseElement();
                if (held.Line.Length > 0)
                {
                    builder.OpenElement(149, "span");
                    builder.AddAttribute(150, "class", "tp-flag");
                    // "move" marks a ticked person for whom Existing finds a record under the
                    // current _courseId; otherwise the attribute is left out.
                    builder.AddAttribute(151, "data-t", swatch && Existing(id, _courseId) is not null ? "move" : null);
                    builder.AddContent(152, held.Line);
                    builder.CloseElement();
                }
                if (swatch && Course is { WithClient: true })
                {
                    builder.OpenElement(153, "span");
                    builder.AddAttribute(154, "class", "tp-cl");
                    builder.AddAttribute(155, "data-ask", _clients.ContainsKey(id) ? null : "1");
                    // Stops clicks and keys inside the client picker from reaching the row's
                    // handlers and toggling the person.
                    builder.AddEventStopPropagationAttribute(156, "onclick", true);
                    builder.AddEventStopPropagationAttribute(157, "onkeydown", true);
                    ClientPick(builder, 158, id, $"Client for {person.Name}");
                    builder.CloseElement();
                }
                // A certificate can be attached only for a ticked non-holder when the training is
                // marked finished.
                if (swatch && _finished)
                {
                    // A file already picked for this person shows its name and a Remove link that
                    // drops it from _files; otherwise an attach picker appears.
                    if (_files.TryGetValue(id, out var pending))
                    {
                        builder.OpenElement(159, "span");
                        builder.AddAttribute(160, "class", "tp-filerow");
                        builder.AddEventStopPropagationAttribute(161, "onclick", true);
                        builder.OpenElement(162, "span");
                        builder.AddAttribute(163, "class", "tp-file");
                        builder.AddAttribute(164, "title", pending.Name);
                        builder.AddContent(165, pending.Name);
                        builder.CloseElement();
                        builder.OpenElement(166, "button");
                        builder.AddAttribute(167, "type", "button");
                        builder.AddAttribute(168, "class", "dlink");
                        builder.AddAttribute(169, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _files.Remove(id)));
                        builder.AddContent(170, "Remove");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(171, "label");
                        builder.AddAttribute(172, "class", "tp-file");
                        builder.AddAttribute(173, "title", "Attach this person's certificate");
                        // Clicking the attach label must not toggle the row underneath it.
                        builder.AddEventStopPropagationAttribute(174, "onclick", true);
                        builder.AddContent(175, "Attach certificate");
                        builder.OpenComponent<InputFile>(176);
                        // Each picker captures its own id, so the chosen file goes to this person
                        // through PickPersonFileAsync.
                        builder.AddComponentParameter(177, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, e => PickPersonFileAsync(e, id)));
                        builder.AddComponentParameter(178, "accept", ".pdf,image/*");
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                }
                // Closes the tp-t span, so the flag, client picker and file row sit inside it with
                // the name and team; the next line closes the row.
                builder.CloseElement();
                builder.CloseElement();
            }
            // When nobody is listed, the message depends on whether a search has been typed.
            if (!ListedPeople.Any())
            {
                builder.OpenElement(179, "span");
                builder.AddAttribute(180, "class", "tp-none");
                builder.AddContent(181, _search.Length > 0 ? "No one by that name in this scope" : "No staff in this scope");
                builder.CloseElement();
            }
            builder.CloseElement();
            // Other training found in the same drop is listed under the people, with its tally,
            // only when there is some.
            if (mix.Count > 0)
            {
                builder.OpenElement(182, "div");
                builder.AddAttribute(183, "class", "dgroup");
                builder.AddMarkupContent(184, "<span>Other training in this drop</span>");
                builder.OpenElement(185, "span");
                builder.AddContent(186, AttachTally(mix));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddContent(187, FileRows(mix));
            }
        }
        // Closes the outer tr-f div opened at the top.
        builder.CloseElement();
    }

    /// <summary>A field's label, with the tag that says where its value came from when there is one.</summary>
    private static void LabelRow(RenderTreeBuilder builder, int seq, string label, string? tag)
    {
        // A region gives the inner elements their own sequence numbers, so 0 to 7 here never clash
        // with the caller's; seq is the caller's own slot.
        builder.OpenRegion(seq);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "dlabrow");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "dlab");
        builder.AddContent(4, label);
        builder.CloseElement();
        // With no tag, for example a null TypeTag, only the label is shown.
        if (tag is not null)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "dtag");
            builder.AddContent(7, tag);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>The client picker for one person on a course kept per client.</summary>
    private void ClientPick(RenderTreeBuilder builder, int seq, int userId, string label)
    {
        // A region again, since this is called from two sites, 109 and 158, each with its own seq
        // and reusing the same inner numbers.
        builder.OpenRegion(seq);
        builder.OpenComponent<TrainingPick>(0);
        builder.AddComponentParameter(1, "Items", ClientItems);
        builder.AddComponentParameter(2, "Value", ClientOf(userId));
        builder.AddComponentParameter(3, "Label", label);
        builder.AddComponentParameter(4, "Placeholder", "Choose the client");
        builder.AddComponentParameter(5, "NoMatch", (Func<string, string?>)ClientNoMatch);
        // The lambda captures userId, so each picker writes its choice to its own person through
        // SetClient; ClientOf reads it back as Value.
        builder.AddComponentParameter(6, "OnPick", EventCallback.Factory.Create<string?>(this, (string? v) => SetClient(userId, v)));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
