/*
 * Builds the mail-merge pane's markup by hand with RenderTreeBuilder, walking the user through
 * picking a letter, choosing who gets it, checking each person's copy, and then sending or booking
 * it. BuildRenderTree shows a load error or a loading card first; otherwise it draws a step bar,
 * one body chosen from the finish card or the current step, and a footer. Fields such as _step,
 * _done, _picking, _source, _naming, _confirm and _outlookTest are the shared state. The click and
 * input handlers wired here change those fields, and every callback is created with this component
 * as its receiver, so each handled event re-renders the pane. Check and Channel are read once per
 * render and handed down to every helper, so all parts of one pass work from the same snapshot.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Raldalio.Application.DTOs.Comms;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Comms;

/// <summary>
/// Mail merge: send one letter to many people, the mail-merge way.
/// </summary>
public partial class CommsMergePane : ComponentBase, IDisposable
{
    /// <summary>
    /// The branches run in a fixed order: a load failure comes first, then the loading card if
    /// there is nothing to show yet, and only then the pane itself. Every sequence number below is
    /// a fixed literal, which Blazor's diff needs in order to match frames between renders. The
    /// numbers rise in the order the frames are emitted, even across the helper methods.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // _failure holds the text of the last failed load. While it is set nothing else renders,
        // and the retry button calls LoadAsync directly.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "Mail merge did not load");
            builder.AddComponentParameter(2, "Message", failure);
            // ChildContent is a RenderFragment, so the retry button is built by the nested builder
            // passed into the lambda (retry), not by the outer builder. Its sequence numbers still
            // continue the outer numbering.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenComponent<DsButtonControl>(4);
                retry.AddComponentParameter(5, "Label", "Try again");
                retry.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, LoadAsync));
                retry.CloseComponent();
            }));
            builder.CloseComponent();
            return;
        }

        // The loading card needs an empty _people list as well as _loading. A reload over people
        // already shown keeps the pane on screen instead of swapping it for the loading card. Only
        // a load that has nothing to show yet shows the card.
        if (_loading && _people.Count == 0)
        {
            builder.OpenComponent<DsStateLoading>(7);
            builder.AddComponentParameter(8, "Label", "Reading the people and letters");
            builder.CloseComponent();
            return;
        }

        // Check and Channel are read once here and passed down, so the step bar, the body and the
        // footer all render from the same values within one pass.
        var check = Check;
        var channel = Channel;

        // The two wrappers hold the whole pane. Both close at the end of this method, after the
        // footer.
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "ccm-o");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "ccm");

        RenderSteps(builder, check, channel);

        // A finished send (_done) replaces whichever step body would otherwise show, and the
        // footer is dropped with it, so the finish card's own buttons are the only way onward.
        // Otherwise _step picks the body. Check is the fall-through for any value other than
        // Letter or Who.
        if (_done is { } done) RenderDone(builder, done);
        else if (_step == CommsComposeStep.Letter) RenderLetterStep(builder);
        else if (_step == CommsComposeStep.Who) RenderWhoStep(builder, check, channel);
        else RenderCheckStep(builder, check, channel);

        if (_done is null) RenderFoot(builder, check, channel);

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the numbered step bar. CommsComposeRules.Steps gets the current step, the letter name,
    /// the channel, the source name and the chosen, ok and left-out counts. It returns one face per
    /// step, each with a title, a summary value, a state string and whether the step can be opened.
    /// </summary>
    private void RenderSteps(RenderTreeBuilder builder, CheckState check, CommsChannel channel)
    {
        builder.OpenElement(13, "nav");
        builder.AddAttribute(14, "class", "ccm-sp");
        builder.AddAttribute(15, "aria-label", "Mail merge steps");
        builder.OpenElement(16, "ol");
        builder.AddAttribute(17, "class", "ccm-steps");
        foreach (var face in CommsComposeRules.Steps(_step, Letter?.Name, channel, SourceName, check.Chosen.Count, check.Ok.Count, check.LeftOut))
        {
            // The step is copied into a local so each button's click handler jumps to its own
            // step.
            var to = face.Step;
            builder.OpenElement(18, "li");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, TypeColumn, "button");
            builder.AddAttribute(21, "class", "ccm-st");
            builder.AddAttribute(22, "data-s", face.State);
            // Blazor omits an attribute whose value is null, and a bool attribute whose value is
            // false. So aria-current appears only on the face whose state is "cur", and disabled
            // appears only when the step is closed or a send has finished.
            builder.AddAttribute(23, "aria-current", face.State == "cur" ? "step" : null);
            builder.AddAttribute(24, "disabled", !face.Open || _done is not null);
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(to)));
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "ccm-st-t");
            // The step's enum value is printed as its number, so the enum's numeric values are
            // what users see in front of each title.
            builder.AddContent(28, (int)face.Step);
            builder.AddMarkupContent(29, " · ");
            builder.AddContent(30, face.Title);
            builder.CloseElement();
            builder.AddMarkupContent(31, "\n");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "ccm-st-v");
            // The summary is also put into title, so the full text is available as a tooltip.
            builder.AddAttribute(34, "title", face.Value);
            builder.AddContent(35, face.Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the finish card from the send result. The title gets two flags: whether anything is
    /// still queued, and whether this is a booking (ScheduledFor set, nothing sent yet, something
    /// queued). Example: Queued 40, Sent 0 with ScheduledFor set passes true and true. The same
    /// counts with ScheduledFor empty pass true and false, and also draw the progress bar below.
    /// </summary>
    private void RenderDone(RenderTreeBuilder builder, CommsSendResultDto done)
    {
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "ccm-card ccm-done");
        builder.AddAttribute(38, "role", "status");
        builder.OpenElement(39, "b");
        builder.AddAttribute(40, "class", "cmg-done-t");
        builder.AddContent(41, CommsLetterRules.DoneTitle(_doneLetter, done.Queued > 0,
            done.ScheduledFor.HasValue && done.Sent == 0 && done.Queued > 0));
        builder.CloseElement();
        builder.AddMarkupContent(42, "\n");
        builder.OpenElement(43, "span");
        builder.AddAttribute(44, "class", "cmg-done-l");
        builder.AddContent(45, CommsLetterRules.DoneLine(done, _doneChannel));
        builder.CloseElement();

        // The bar is drawn only while copies are queued and ScheduledFor is empty, so a booked
        // send shows no bar.
        if (done.Queued > 0 && !done.ScheduledFor.HasValue)
        {
            // The total given to JobProgress counts every copy in any state: sent, queued, failed
            // or stopped. Example: 12 sent, 30 queued, 2 failed and 0 stopped gives 44. The bar's
            // max is 1, so the browser reads the value as a fraction. It is formatted with the
            // invariant culture so the decimal separator is always a dot, which the HTML value
            // attribute expects whatever the user's culture.
            var progress = CommsLetterRules.JobProgress(done, done.Sent + done.Queued + done.Failed + done.Stopped);
            builder.OpenElement(46, "progress");
            builder.AddAttribute(47, "class", "ccm-bar");
            builder.AddAttribute(48, "max", "1");
            builder.AddAttribute(49, "value", progress.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(50, "aria-label", "Sent so far");
            builder.CloseElement();
        }

        // The span is drawn only when SendingLine returns a value.
        if (CommsLetterRules.SendingLine(done) is { } sendingLine)
        {
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "cmg-done-w");
            builder.AddContent(53, sendingLine);
            builder.CloseElement();
        }

        // An Outlook outcome line, when set, takes the place of the note about delivery and
        // bounces. That note shows only when nothing is queued and at least one copy has been
        // sent.
        if (_outlookLine is { } outlookLine)
        {
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "cmg-done-w");
            builder.AddAttribute(56, "role", "status");
            builder.AddContent(57, outlookLine);
            builder.CloseElement();
        }
        else if (done.Queued == 0 && done.Sent > 0)
        {
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, "class", "cmg-done-w");
            builder.AddContent(60, "Delivery and bounces show in Sent as they come back.");
            builder.CloseElement();
        }

        // _stopLine holds the outcome of a stop request. It shows alongside whatever else the card
        // says.
        if (_stopLine is { } stopLine)
        {
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "cmg-done-w");
            builder.AddContent(63, stopLine);
            builder.CloseElement();
        }

        builder.OpenElement(64, "span");
        builder.AddAttribute(65, "class", "cmg-done-acts");
        // Stop is offered only while copies are still queued and the result carries a SendId. The
        // id is pattern-matched into stopId, so the handler captures a plain int. The button is
        // disabled while _stopping, so a second press cannot start another stop request while the
        // first is running.
        if (done.Queued > 0 && done.SendId is int stopId)
        {
            builder.OpenElement(66, "button");
            builder.AddAttribute(67, TypeColumn, "button");
            builder.AddAttribute(68, "class", "cml-btn");
            builder.AddAttribute(69, "data-t", "danger");
            builder.AddAttribute(70, "disabled", _stopping);
            builder.AddAttribute(71, "title", "Nothing that has not gone yet will go");
            builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StopSendAsync(stopId)));
            builder.AddContent(73, _stopping ? "Stopping…" : "Stop sending");
            builder.CloseElement();
        }
        // Opening Sent is handed to the parent through OnOpenSent. It depends only on the viewer's
        // right to see Sent, not on the state of the send.
        if (Viewer.CanSeeSent)
        {
            builder.OpenElement(74, "button");
            builder.AddAttribute(75, TypeColumn, "button");
            builder.AddAttribute(76, "class", "cml-btn");
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenSent.InvokeAsync()));
            builder.AddContent(78, "Open in Sent");
            builder.CloseElement();
        }
        // Start another appears only once nothing is queued, so a new merge cannot be started from
        // this card while the current one is still going out.
        if (done.Queued == 0)
        {
            builder.OpenElement(79, "button");
            builder.AddAttribute(80, TypeColumn, "button");
            builder.AddAttribute(81, "class", "cml-btn");
            builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartAnother));
            builder.AddContent(83, "Start another");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the first step as two cards: a searchable list of letters, and a preview of the chosen
    /// letter. The preview can show the letter as it would read for a chosen sample person.
    /// </summary>
    private void RenderLetterStep(RenderTreeBuilder builder)
    {
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "ccm-b");

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "ccm-card");
        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "ccm-card-h ccm-lh");
        builder.OpenElement(90, "span");
        builder.AddAttribute(91, "class", "ccm-row");
        builder.OpenElement(92, "b");
        builder.AddAttribute(93, "class", "ccm-h");
        builder.AddContent(94, "Which letter?");
        builder.CloseElement();
        // Writing a new letter asks the parent to open the editor with a null id, while the
        // preview's change button passes the letter's id. The null id is what separates a new
        // letter from changing an existing one.
        if (Viewer.CanWriteLetters)
        {
            builder.OpenElement(95, "button");
            builder.AddAttribute(96, TypeColumn, "button");
            builder.AddAttribute(97, "class", "cml-btn");
            builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditLetter.InvokeAsync(null)));
            builder.AddContent(99, "Write a new one");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(100, "\n");
        builder.OpenElement(101, "input");
        builder.AddAttribute(102, "class", "ccm-q");
        builder.AddAttribute(103, "value", _letterQuery);
        builder.AddAttribute(104, "placeholder", "Search letters by name or wording");
        builder.AddAttribute(105, "aria-label", "Search letters");
        // The input is bound one way. Its value comes from _letterQuery, and every keystroke
        // writes it back, so the list below is filtered again on each input event. A null event
        // value becomes an empty query.
        builder.AddAttribute(106, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => _letterQuery = e.Value?.ToString() ?? string.Empty));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(107, "\n");

        builder.OpenElement(108, "div");
        builder.AddAttribute(109, "class", "ccm-list");
        // The same LetterMatches test runs here and again below for the empty message, so the list
        // and the "No letter matches" note always agree. Each row selects by id through
        // PickLetterAsync. data-on and aria-pressed mark the row whose id equals _letterId.
        foreach (var item in _letters.Where(l => CommsComposeRules.LetterMatches(l, _letterQuery)))
        {
            var on = item.Id == _letterId;
            builder.OpenElement(110, "button");
            builder.AddAttribute(111, TypeColumn, "button");
            builder.AddAttribute(112, "class", "ccm-it");
            builder.AddAttribute(113, "data-on", on ? "1" : null);
            builder.AddAttribute(114, "aria-pressed", on ? "true" : "false");
            builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickLetterAsync(item.Id)));
            builder.OpenElement(116, "span");
            builder.AddAttribute(117, "class", "ccm-it-top");
            builder.OpenElement(118, "span");
            builder.AddAttribute(119, "class", "ccm-it-n");
            builder.AddContent(120, item.Name);
            builder.CloseElement();
            builder.AddMarkupContent(121, "\n");
            builder.OpenElement(122, "span");
            builder.AddAttribute(123, "class", "cmg-chan");
            builder.AddContent(124, CommsLetterRules.ChannelWord(item.Channel));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(125, "\n");
            builder.OpenElement(126, "span");
            builder.AddAttribute(127, "class", "ccm-it-p");
            // MergeFields.Outline builds the row's preview text from the letter body, and
            // LetterMeta builds the small line under it.
            builder.AddContent(128, MergeFields.Outline(item.Body));
            builder.CloseElement();
            builder.AddMarkupContent(129, "\n");
            builder.OpenElement(130, "span");
            builder.AddAttribute(131, "class", "ccm-it-m");
            builder.AddContent(132, CommsComposeRules.LetterMeta(item));
            builder.CloseElement();
            builder.CloseElement();
        }
        // There are two empty states: no letters at all (worded by whether the viewer can write
        // letters), or letters that exist but none matching the query. The first check wins, so a
        // store with no letters never says "No letter matches".
        if (_letters.Count == 0)
        {
            builder.OpenElement(133, "span");
            builder.AddAttribute(134, "class", "ccm-none");
            builder.AddContent(135, Viewer.CanWriteLetters
                ? "No letters yet. Write a new one to start."
                : "No letters yet. Somebody who writes letters has to save one first.");
            builder.CloseElement();
        }
        else if (!_letters.Any(l => CommsComposeRules.LetterMatches(l, _letterQuery)))
        {
            builder.OpenElement(136, "span");
            builder.AddAttribute(137, "class", "ccm-none");
            builder.AddContent(138, "No letter matches.");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(139, "\n");

        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "ccm-card");
        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "ccm-card-h ccm-ph");
        builder.OpenElement(144, "span");
        builder.AddAttribute(145, "class", "ccm-pt");
        builder.AddContent(146, Letter?.Name ?? "Preview");
        builder.CloseElement();
        // Letter is read into shown, so the change button's handler captures the letter as it was
        // in this render.
        var shown = Letter;
        if (shown is not null)
        {
            // The sample picker appears only when Sample has a value. The select's value is
            // sample.Key, and each option comes from SampleChoices. Picking one stores its key in
            // _sampleKey, or null if the event carried no value.
            if (Sample is { } sample)
            {
                builder.OpenElement(147, "label");
                builder.AddAttribute(148, "class", "cmg-sel");
                builder.AddAttribute(149, "data-s", "sm");
                builder.OpenElement(150, "span");
                builder.AddAttribute(151, "class", "cmg-sel-k");
                builder.AddContent(152, "As sent to");
                builder.CloseElement();
                builder.AddMarkupContent(153, "\n");
                builder.OpenElement(154, "select");
                builder.AddAttribute(155, "value", sample.Key);
                builder.AddAttribute(156, "aria-label", "Preview as");
                builder.AddAttribute(157, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => _sampleKey = e.Value?.ToString()));
                foreach (var choice in SampleChoices(sample))
                {
                    builder.OpenElement(158, "option");
                    builder.AddAttribute(159, "value", choice.Key);
                    builder.AddContent(160, CommsLetterRules.SampleLabel(choice));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            if (Viewer.CanWriteLetters)
            {
                builder.OpenElement(161, "button");
                builder.AddAttribute(162, TypeColumn, "button");
                builder.AddAttribute(163, "class", "cml-btn");
                builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEditLetter.InvokeAsync(shown.Id)));
                builder.AddContent(165, "Change the letter");
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(166, "\n");
        builder.OpenElement(167, "div");
        builder.AddAttribute(168, "class", "ccm-pv");
        // With no letter picked, the card shows a prompt. Otherwise Copy renders the letter for
        // the current Sample, which may be null when no sample picker is shown.
        var previewed = Letter;
        if (previewed is null)
        {
            builder.OpenElement(169, "span");
            builder.AddAttribute(170, "class", "ccm-pv-none");
            builder.AddContent(171, "Pick a letter to see it here.");
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(172, Copy(previewed, Sample));
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the second step. On the left are the ways to choose recipients: picking people by
    /// hand, or one of the groups in SourceSections. On the right is the chosen source's list, or a
    /// prompt when none is chosen yet. Hand-picking and a group exclude each other in the display:
    /// a group row shows as pressed only while _picking is false.
    /// </summary>
    private void RenderWhoStep(RenderTreeBuilder builder, CheckState check, CommsChannel channel)
    {
        builder.OpenElement(173, "div");
        builder.AddAttribute(174, "class", "ccm-b");
        builder.AddAttribute(175, "data-k", "src");

        builder.OpenElement(176, "div");
        builder.AddAttribute(177, "class", "ccm-card");
        builder.OpenElement(178, "div");
        builder.AddAttribute(179, "class", "ccm-card-h");
        builder.OpenElement(180, "b");
        builder.AddAttribute(181, "class", "ccm-h");
        builder.AddContent(182, "Who gets it?");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(183, "\n");
        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "ccm-list");
        builder.OpenElement(186, "span");
        builder.AddAttribute(187, "class", "ccm-sec");
        builder.AddContent(188, "Anyone");
        builder.CloseElement();
        builder.AddMarkupContent(189, "\n");
        builder.OpenElement(190, "button");
        builder.AddAttribute(191, TypeColumn, "button");
        builder.AddAttribute(192, "class", "ccm-it");
        builder.AddAttribute(193, "data-on", _picking ? "1" : null);
        builder.AddAttribute(194, "aria-pressed", _picking ? "true" : "false");
        builder.AddAttribute(195, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PickMyself));
        builder.OpenElement(196, "span");
        builder.AddAttribute(197, "class", "ccm-it-n");
        builder.AddContent(198, "Pick people myself");
        builder.CloseElement();
        builder.AddMarkupContent(199, "\n");
        builder.OpenElement(200, "span");
        builder.AddAttribute(201, "class", "ccm-it-m");
        // The hand-picking row's sub-line is built from how many people are pickable.
        builder.AddContent(202, CommsComposeRules.PickMyselfLine(Pickable.Count));
        builder.CloseElement();
        builder.CloseElement();

        // A failure to read the groups shows as an alert above the group sections. The
        // hand-picking row above it stays usable.
        if (_groupsFailure is { } groupsFailure)
        {
            builder.OpenElement(203, "span");
            builder.AddAttribute(204, "class", "cmg-gm-e");
            builder.AddAttribute(205, "role", "alert");
            builder.AddContent(206, groupsFailure);
            builder.CloseElement();
        }

        // SourceSections yields pairs of a heading and its groups. Each group button calls
        // UseGroupAsync with the group itself, and every group button is disabled while _groupBusy
        // is set.
        foreach (var (heading, groups) in SourceSections)
        {
            builder.OpenElement(207, "span");
            builder.AddAttribute(208, "class", "ccm-sec");
            builder.AddContent(209, heading);
            builder.CloseElement();
            foreach (var group in groups)
            {
                var on = !_picking && _source?.Id == group.Id;
                builder.OpenElement(210, "button");
                builder.AddAttribute(211, TypeColumn, "button");
                builder.AddAttribute(212, "class", "ccm-it");
                builder.AddAttribute(213, "data-on", on ? "1" : null);
                builder.AddAttribute(214, "aria-pressed", on ? "true" : "false");
                builder.AddAttribute(215, "disabled", _groupBusy);
                builder.AddAttribute(216, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UseGroupAsync(group)));
                builder.OpenElement(217, "span");
                builder.AddAttribute(218, "class", "ccm-it-n");
                builder.AddContent(219, group.Name);
                builder.CloseElement();
                builder.AddMarkupContent(220, "\n");
                builder.OpenElement(221, "span");
                builder.AddAttribute(222, "class", "ccm-it-m");
                builder.AddContent(223, GroupLine(group));
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // _groupProblem is a separate message from _groupsFailure and shows below all the
        // sections.
        if (_groupProblem is { } groupProblem)
        {
            builder.OpenElement(224, "span");
            builder.AddAttribute(225, "class", "cmg-gm-e");
            builder.AddAttribute(226, "role", "alert");
            builder.AddContent(227, groupProblem);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(228, "\n");
        builder.OpenElement(229, "div");
        builder.AddAttribute(230, "class", "ccm-card-f");
        builder.OpenElement(231, "button");
        builder.AddAttribute(232, TypeColumn, "button");
        builder.AddAttribute(233, "class", "cml-btn ccm-wide");
        builder.AddAttribute(234, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => OnOpenGroups.InvokeAsync(_picking ? null : _source?.Id)));
        builder.AddContent(235, CommsComposeRules.GroupsButton(_picking ? null : _source?.Name));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(236, "\n");

        builder.OpenElement(237, "div");
        builder.AddAttribute(238, "class", "ccm-col");
        // HasSource decides between the empty prompt and the chosen source's header, options and
        // grid.
        if (!HasSource)
        {
            builder.OpenElement(239, "div");
            builder.AddAttribute(240, "class", "ccm-card ccm-empty");
            builder.OpenElement(241, "b");
            builder.AddContent(242, "Choose a group, or pick people yourself");
            builder.CloseElement();
            builder.AddMarkupContent(243, "\n");
            builder.OpenElement(244, "span");
            builder.AddContent(245, "A group ticks everyone in it. Picking yourself starts with nobody ticked and the whole list to filter.");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            RenderSource(builder, check, channel);
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the chosen source: a header with its name and note, the optional save-as-group panel,
    /// the also-send-to toggles, a warning about departed group members, and the people grid. Ticks
    /// made in the grid come back through OnTicked. The counts and notes here are read from check.
    /// </summary>
    private void RenderSource(RenderTreeBuilder builder, CheckState check, CommsChannel channel)
    {
        builder.OpenElement(246, "div");
        builder.AddAttribute(247, "class", "ccm-src");
        builder.OpenElement(248, "div");
        builder.AddAttribute(249, "class", "ccm-src-h");
        builder.OpenElement(250, "b");
        builder.AddAttribute(251, "class", "ccm-h");
        builder.AddContent(252, SourceName);
        builder.CloseElement();
        builder.AddMarkupContent(253, "\n");
        builder.OpenElement(254, "span");
        builder.AddAttribute(255, "class", "ccm-src-n");
        // In hand-picking mode the note is fixed text. For a group, GroupNote is given the row
        // count, the number of people in check who cannot be reached, and the channel.
        builder.AddContent(256, _picking
            ? "Clients and staff on your list. Filter it, then tick the people this goes to. A client's contacts come with them through Also send to."
            : CommsComposeRules.GroupNote(_sourceRows.Count, check.Unreachable.Count, channel));
        builder.CloseElement();
        if (CanSaveGroup(check))
        {
            builder.OpenElement(257, "button");
            builder.AddAttribute(258, TypeColumn, "button");
            builder.AddAttribute(259, "class", "cml-btn");
            builder.AddAttribute(260, "title", "Keep this as a group you can pick next time, and change in Groups");
            builder.AddAttribute(261, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartSaveGroup));
            builder.AddContent(262, "Save as a group");
            builder.CloseElement();
        }
        builder.CloseElement();

        // _naming doubles as the panel's open flag. Null means closed; any string, even an empty
        // one, means the panel is open with that name typed.
        if (_naming is not null) RenderSaveGroup(builder, check);

        // Numbering jumps to 332 because RenderSaveGroup, emitted just above, uses 263 to 331.
        // This keeps sequence numbers rising in the order frames appear, which lets Blazor's diff
        // treat the optional panel as an insertion or removal.
        builder.OpenElement(332, "div");
        builder.AddAttribute(333, "class", "ccm-also");
        builder.AddAttribute(334, "role", "group");
        builder.AddAttribute(335, "aria-label", "With each client ticked, also send to");
        builder.OpenElement(336, "span");
        builder.AddAttribute(337, "class", "ccm-also-l");
        builder.AddContent(338, "With each client ticked, also send to");
        builder.CloseElement();
        // Each toggle is a button with role checkbox. It is ticked when its key is in _also, and a
        // click calls FlipAlso with that key. The count beside it is the size of the list
        // ContactsOf returns for the ticked people, every person in _people, the channel, the
        // choice's own test and PrimaryGetsClientsLetter.
        foreach (var choice in CommsComposeRules.AlsoChoicesFor(PrimaryGetsClientsLetter))
        {
            var ticked = _also.Contains(choice.Key);
            // Whether any client is ticked does not depend on the choice, so the value is the same
            // for every toggle. It only shapes the title text.
            var anyClient = check.TickedPeople.Any(p => p.Kind == CommsRecipientKind.Client);
            builder.OpenElement(339, "button");
            builder.AddAttribute(340, TypeColumn, "button");
            builder.AddAttribute(341, "class", "ccm-ch");
            builder.AddAttribute(342, "role", "checkbox");
            builder.AddAttribute(343, "aria-checked", ticked ? "true" : "false");
            builder.AddAttribute(344, "title", CommsComposeRules.AlsoTitle(choice.Label, anyClient, channel));
            builder.AddAttribute(345, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => FlipAlso(choice.Key)));
            // The tick mark is raw markup hidden from screen readers. The checked state is
            // announced through aria-checked instead.
            builder.AddMarkupContent(346, "<span class=\"ccm-bx\" aria-hidden=\"true\">✓</span>\n");
            builder.AddContent(347, choice.Label);
            builder.AddMarkupContent(348, "\n");
            builder.OpenElement(349, "span");
            builder.AddAttribute(350, "class", "ccm-chn");
            builder.AddContent(351, CommsComposeRules.ContactsOf(check.TickedPeople, _people, channel, choice.Test, PrimaryGetsClientsLetter).Count);
            builder.CloseElement();
            builder.CloseElement();
        }
        // AlsoNote gets how many people were added through these options and whether any client is
        // ticked. The note is drawn only when it returns one.
        var alsoNote = CommsComposeRules.AlsoNote(check.AddedWith.Count,
            check.TickedPeople.Any(p => p.Kind == CommsRecipientKind.Client));
        if (alsoNote is not null)
        {
            builder.OpenElement(352, "span");
            builder.AddAttribute(353, "class", "ccm-also-n");
            builder.AddContent(354, alsoNote);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The departed-members warning needs all four conditions: not picking by hand, a saved
        // group of kind Picked, its member figures loaded into _groupPeople, and GoneLine
        // returning a line for them. The removal button adds two more: someone has left, and the
        // group can be changed. It is also disabled while _groupBusy is set.
        if (!_picking
            && _source is { Kind: CommsGroupKind.Picked } saved
            && _groupPeople is { } members
            && CommsGroupRules.GoneLine(saved.Name, members.Left, members.NotOnYourList) is { } goneLine)
        {
            builder.OpenElement(355, "div");
            builder.AddAttribute(356, "class", "cmg-gone ccm-gone");
            builder.OpenElement(357, "span");
            builder.AddAttribute(358, "class", "cmg-gone-l");
            builder.AddContent(359, goneLine);
            builder.CloseElement();
            if (members.Left > 0 && saved.CanChange)
            {
                builder.OpenElement(360, "button");
                builder.AddAttribute(361, TypeColumn, "button");
                builder.AddAttribute(362, "class", "cmg-gb");
                builder.AddAttribute(363, "data-t", "quiet");
                builder.AddAttribute(364, "disabled", _groupBusy);
                builder.AddAttribute(365, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TidyGroupAsync));
                builder.AddContent(366, "Remove those who have left");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(367, "div");
        builder.AddAttribute(368, "class", "ccm-g");
        // The grid is keyed by _sourceSerial. When the serial changes, Blazor discards the old
        // grid instance and builds a new one, so no state the old instance held carries over to
        // the new source.
        builder.OpenComponent<DsDataGrid<CommsPersonDto>>(369);
        builder.AddComponentParameter(370, "SavedViews", false);
        // The state key is set only when picking by hand, so group views are not tied to the same
        // key as the hand-picked list.
        builder.AddComponentParameter(371, "StateKey", _picking ? "comms.merge" : null);
        builder.AddComponentParameter(372, "Columns", _columns);
        builder.AddComponentParameter(373, "Rows", _sourceRows);
        builder.AddComponentParameter(374, "FilterSections", CommsComposeRules.FilterSections);
        builder.AddComponentParameter(375, "OnFiltersChange", EventCallback.Factory.Create<GridFilterSet>(this, OnGridFilters));
        // Rows are matched to ticks by key. RowKey gives each row's Key, _selected holds the
        // ticked keys, and SelectedKeysChanged sends the new key list to OnTicked. Selectable asks
        // CanTick with the channel in use, so which rows can be ticked changes with that channel.
        builder.AddComponentParameter(376, "RowKey", new Func<CommsPersonDto, object>(r => r.Key));
        builder.AddComponentParameter(377, "Selectable", new Func<CommsPersonDto, bool>(r => CommsLetterRules.CanTick(r, channel)));
        builder.AddComponentParameter(378, "RowActions", new Func<CommsPersonDto, IReadOnlyList<GridMenuItem>>(OptOutMenu));
        builder.AddComponentParameter(379, "SelectedKeys", _selected);
        builder.AddComponentParameter(380, "SelectedKeysChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, OnTicked));
        builder.AddComponentParameter(381, "KeepColumns", true);
        builder.AddComponentParameter(382, "SearchPlaceholder", "Search: name, client, team, funding, office, email, mobile");
        builder.AddComponentParameter(383, "InitialSort", _initialSort);
        builder.AddComponentParameter(384, "CountNoun", _noun);
        builder.AddComponentParameter(385, "EmptyTitle", "Nobody matches");
        builder.AddComponentParameter(386, "EmptyNote", _picking
            ? "Nobody the list holds matches what is applied."
            : "Nobody in the group matches what is applied.");
        builder.SetKey(_sourceSerial);
        // After each render the grid instance is stored in _grid, so the component's other methods
        // can reach the live grid.
        builder.AddComponentReferenceCapture(387, grid => _grid = (DsDataGrid<CommsPersonDto>)grid);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the save-as-group panel. SaveProposal(check) says whether the group would be saved by
    /// filter rules or as the ticked people. It also carries the rules, filters, rule members,
    /// family and the people the rules would not keep. The radio buttons, the warning and the save
    /// button all read from it.
    /// </summary>
    private void RenderSaveGroup(RenderTreeBuilder builder, CheckState check)
    {
        var proposal = SaveProposal(check);
        builder.OpenElement(263, "div");
        builder.AddAttribute(264, "class", "ccm-sg");
        // Keys pressed anywhere in the panel, including in the name box, go to SaveGroupKey.
        builder.AddAttribute(265, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, SaveGroupKey));
        builder.OpenElement(266, "div");
        builder.AddAttribute(267, "class", "ccm-sg-m");
        builder.AddAttribute(268, "role", "radiogroup");
        builder.AddAttribute(269, "aria-label", "Who is in the group");

        builder.OpenElement(270, "button");
        builder.AddAttribute(271, TypeColumn, "button");
        builder.AddAttribute(272, "class", "ccm-md");
        builder.AddAttribute(273, "role", "radio");
        // The checked radio comes from proposal.ByRules, not straight from _saveMode. The buttons
        // only set _saveMode to "rules" or "people". The rules option is disabled when there are
        // no rules to save, and the people option when nobody is ticked.
        builder.AddAttribute(274, "aria-checked", proposal.ByRules ? "true" : "false");
        builder.AddAttribute(275, "disabled", proposal.Rules.Count == 0);
        builder.AddAttribute(276, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _saveMode = "rules"));
        builder.OpenElement(277, "span");
        builder.AddAttribute(278, "class", "ccm-md-t");
        builder.AddContent(279, "Anyone who matches these filters");
        builder.CloseElement();
        builder.AddMarkupContent(280, "\n");
        builder.OpenElement(281, "span");
        builder.AddAttribute(282, "class", "ccm-md-l");
        builder.AddContent(283, CommsComposeRules.ByRulesLine(proposal.Filters, proposal.RuleMembers, proposal.Family));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(284, "\n");

        builder.OpenElement(285, "button");
        builder.AddAttribute(286, TypeColumn, "button");
        builder.AddAttribute(287, "class", "ccm-md");
        builder.AddAttribute(288, "role", "radio");
        builder.AddAttribute(289, "aria-checked", proposal.ByRules ? "false" : "true");
        builder.AddAttribute(290, "disabled", check.TickedPeople.Count == 0);
        builder.AddAttribute(291, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _saveMode = "people"));
        builder.OpenElement(292, "span");
        builder.AddAttribute(293, "class", "ccm-md-t");
        builder.AddContent(294, "Just the people ticked now");
        builder.CloseElement();
        builder.AddMarkupContent(295, "\n");
        builder.OpenElement(296, "span");
        builder.AddAttribute(297, "class", "ccm-md-l");
        builder.AddContent(298, CommsComposeRules.ByPeopleLine(check.TickedPeople.Count, proposal.Family));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The list of people the rules would not keep is shown only when saving by rules and that
        // list is not empty.
        if (proposal.ByRules && proposal.NotKept.Count > 0)
        {
            builder.OpenElement(299, "span");
            builder.AddAttribute(300, "class", "ccm-sg-w");
            builder.AddAttribute(301, "role", "status");
            builder.AddContent(302, CommsComposeRules.NotKeptLine(proposal.NotKept));
            builder.CloseElement();
        }

        builder.OpenElement(303, "div");
        builder.AddAttribute(304, "class", "ccm-sg-f");
        builder.OpenElement(305, "input");
        builder.AddAttribute(306, "value", _naming);
        builder.AddAttribute(307, "placeholder", "Name the group");
        builder.AddAttribute(308, "aria-label", "Group name");
        // maxlength stops the browser from taking more than 100 characters. Typing also clears
        // _saveProblem, so an old save error does not stay beside a changed name.
        builder.AddAttribute(309, "maxlength", "100");
        builder.AddAttribute(310, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            _naming = e.Value?.ToString() ?? string.Empty;
            _saveProblem = null;
        }));
        // The name box's element reference is kept in _nameBox for use by the component's other
        // methods.
        builder.AddElementReferenceCapture(311, box => _nameBox = box);
        builder.CloseElement();
        builder.AddMarkupContent(312, "\n");
        builder.OpenElement(313, "span");
        builder.AddAttribute(314, "class", "ccm-sg-n");
        builder.AddContent(315, "Only you can see it until you share it.");
        builder.CloseElement();
        builder.AddMarkupContent(316, "\n");
        builder.OpenElement(317, "button");
        builder.AddAttribute(318, TypeColumn, "button");
        builder.AddAttribute(319, "class", "cml-btn");
        builder.AddAttribute(320, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSaveGroup));
        builder.AddContent(321, "Cancel");
        builder.CloseElement();
        builder.AddMarkupContent(322, "\n");
        builder.OpenComponent<DsButtonPrimary>(323);
        builder.AddComponentParameter(324, "Label", "Save group");
        builder.AddComponentParameter(325, "Busy", _groupBusy);
        // Save is disabled when the name is blank or whitespace, or when the chosen mode has
        // nothing to save: no rules in rules mode, or nobody ticked in people mode. Example: the
        // name "Board" in people mode with 0 ticked is disabled; ticking one person enables it.
        builder.AddComponentParameter(326, "Disabled", string.IsNullOrWhiteSpace(_naming)
            || (proposal.ByRules ? proposal.Rules.Count == 0 : check.TickedPeople.Count == 0));
        builder.AddComponentParameter(327, "OnClick", EventCallback.Factory.Create(this, SaveGroupAsync));
        builder.CloseComponent();
        builder.CloseElement();

        // _saveProblem shows as an alert under the form until typing in the name clears it.
        if (_saveProblem is { } saveProblem)
        {
            builder.OpenElement(328, "span");
            builder.AddAttribute(329, "class", "cmg-gm-e");
            builder.AddAttribute(330, "role", "alert");
            builder.AddContent(331, saveProblem);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the third step: headline figures, the people the letter goes to, the left-out people
    /// with their reasons, and a pager that previews each person's own copy. Current(check) picks
    /// the person being previewed. Clicking any row sets _currentKey, and because the callback's
    /// receiver is this component, the pane re-renders with the new key.
    /// </summary>
    private void RenderCheckStep(RenderTreeBuilder builder, CheckState check, CommsChannel channel)
    {
        var current = Current(check);
        // index is where the current person sits in check.Chosen. A key that is not found gives
        // -1, which Math.Max turns into 0, and having no current person also gives 0.
        var index = current is null ? 0 : Math.Max(0, check.Chosen.FindIndex(c => c.Person.Key == current.Key));

        builder.OpenElement(388, "div");
        builder.AddAttribute(389, "class", "ccm-b");

        builder.OpenElement(390, "div");
        builder.AddAttribute(391, "class", "ccm-card");
        builder.OpenElement(392, "div");
        builder.AddAttribute(393, "class", "ccm-card-h ccm-figs");
        foreach (var figure in CommsComposeRules.Figures(check.Ok.Count, check.Plan.Copies, check.LeftOut, channel))
        {
            builder.OpenElement(394, "span");
            builder.AddAttribute(395, "class", "cml-fig");
            builder.OpenElement(396, "span");
            builder.AddAttribute(397, "class", "cml-fig-n");
            // Only the "left out" figure is flagged, and only when somebody is actually left out.
            // The match is on the label text, so changing that wording in Figures would silently
            // drop the flag.
            builder.AddAttribute(398, "data-warn", figure.Label == "left out" && check.LeftOut > 0 ? "1" : null);
            builder.AddContent(399, figure.Value);
            builder.CloseElement();
            builder.OpenElement(400, "span");
            builder.AddAttribute(401, "class", "cml-fig-l");
            builder.AddContent(402, figure.Label);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(403, "\n");

        builder.OpenElement(404, "div");
        builder.AddAttribute(405, "class", "ccm-list ccm-goes");
        builder.OpenElement(406, "span");
        builder.AddAttribute(407, "class", "ccm-sec");
        builder.AddContent(408, CommsComposeRules.GoesHead(check.Ok.Count));
        builder.CloseElement();
        // check.Ok lists the people who will get a copy. Each row shows the name, the PersonSub
        // line, the address for the channel, and an optional note.
        foreach (var pick in check.Ok)
        {
            var person = pick.Person;
            var on = current?.Key == person.Key;
            builder.OpenElement(409, "button");
            builder.AddAttribute(410, TypeColumn, "button");
            builder.AddAttribute(411, "class", "ccm-it ccm-to");
            builder.AddAttribute(412, "data-on", on ? "1" : null);
            builder.AddAttribute(413, "aria-pressed", on ? "true" : "false");
            builder.AddAttribute(414, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _currentKey = person.Key));
            builder.OpenElement(415, "span");
            builder.AddAttribute(416, "class", "ccm-it-n");
            builder.AddContent(417, person.Name);
            builder.CloseElement();
            builder.AddMarkupContent(418, "\n");
            builder.OpenElement(419, "span");
            builder.AddAttribute(420, "class", "ccm-it-k");
            builder.AddContent(421, PersonSub(person));
            builder.CloseElement();
            builder.AddMarkupContent(422, "\n");
            builder.OpenElement(423, "span");
            builder.AddAttribute(424, "class", "ccm-addr");
            builder.AddContent(425, CommsLetterRules.Contact(person, channel));
            builder.CloseElement();
            // GoesNote gets the person's entry from check.Shared, or a new empty list when there
            // is none. It also gets whatever check.AddedWith holds for the person, which may be
            // the default value.
            var goesNote = CommsComposeRules.GoesNote(person, channel,
                check.Shared.GetValueOrDefault(person.Key) ?? new List<string>(),
                check.AddedWith.GetValueOrDefault(person.Key));
            if (goesNote is not null)
            {
                builder.OpenElement(426, "span");
                builder.AddAttribute(427, "class", "ccm-it-m ccm-wide");
                builder.AddContent(428, goesNote);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Both left-out lists sit under one heading, shown only when LeftOut is above zero. People
        // in check.Bad get a See it button, which previews their copy, plus the profile button.
        // People in check.Unreachable get only the profile button.
        if (check.LeftOut > 0)
        {
            builder.OpenElement(429, "span");
            builder.AddAttribute(430, "class", "ccm-sec");
            builder.AddAttribute(431, "data-t", "warn");
            builder.AddContent(432, CommsComposeRules.LeftOutHead(check.LeftOut));
            builder.CloseElement();
            foreach (var bad in check.Bad)
            {
                var blanked = bad.Person;
                builder.OpenElement(433, "div");
                builder.AddAttribute(434, "class", "ccm-out");
                builder.OpenElement(435, "span");
                builder.AddAttribute(436, "class", "ccm-out-w");
                builder.OpenElement(437, "span");
                builder.AddAttribute(438, "class", "ccm-it-n");
                builder.AddContent(439, blanked.Name);
                builder.CloseElement();
                builder.AddMarkupContent(440, "\n");
                builder.OpenElement(441, "span");
                builder.AddAttribute(442, "class", "ccm-out-p");
                // The reason line is built from bad.Blanks.
                builder.AddContent(443, CommsComposeRules.BlankReason(bad.Blanks));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(444, "\n");
                builder.OpenElement(445, "button");
                builder.AddAttribute(446, TypeColumn, "button");
                builder.AddAttribute(447, "class", "cml-btn");
                builder.AddAttribute(448, "data-s", "sm");
                // The title names the person, so the repeated See it buttons can be told apart by
                // tooltip and by screen readers.
                builder.AddAttribute(449, "title", "Show " + blanked.Name + "'s copy");
                builder.AddAttribute(450, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _currentKey = blanked.Key));
                builder.AddContent(451, "See it");
                builder.CloseElement();
                builder.AddMarkupContent(452, "\n");
                builder.OpenElement(453, "button");
                builder.AddAttribute(454, TypeColumn, "button");
                builder.AddAttribute(455, "class", "cml-btn");
                builder.AddAttribute(456, "data-s", "sm");
                builder.AddAttribute(457, "data-t", "accent");
                builder.AddAttribute(458, "title", FixTitle(blanked));
                builder.AddAttribute(459, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Fix(blanked)));
                builder.AddContent(460, "Fix on profile");
                builder.CloseElement();
                builder.CloseElement();
            }
            foreach (var missing in check.Unreachable)
            {
                builder.OpenElement(461, "div");
                builder.AddAttribute(462, "class", "ccm-out");
                builder.OpenElement(463, "span");
                builder.AddAttribute(464, "class", "ccm-out-w");
                builder.OpenElement(465, "span");
                builder.AddAttribute(466, "class", "ccm-it-n");
                builder.AddContent(467, missing.Name);
                builder.CloseElement();
                builder.AddMarkupContent(468, "\n");
                builder.OpenElement(469, "span");
                builder.AddAttribute(470, "class", "ccm-out-p");
                // For unreachable people the reason is built from the person and the channel
                // instead.
                builder.AddContent(471, CommsComposeRules.UnreachableReason(missing, channel));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(472, "\n");
                builder.OpenElement(473, "button");
                builder.AddAttribute(474, TypeColumn, "button");
                builder.AddAttribute(475, "class", "cml-btn");
                builder.AddAttribute(476, "data-s", "sm");
                builder.AddAttribute(477, "data-t", "accent");
                builder.AddAttribute(478, "title", FixTitle(missing));
                builder.AddAttribute(479, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Fix(missing)));
                builder.AddContent(480, "Fix on profile");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(481, "\n");

        builder.OpenElement(482, "div");
        builder.AddAttribute(483, "class", "ccm-card");
        var letter = Letter;
        // The pager and preview need both a current person and a letter. Otherwise the card says
        // nobody gets it yet.
        if (current is not null && letter is not null)
        {
            // The pager steps through check.Chosen, not check.Ok, and wraps at both ends. With 5
            // chosen and index 0, Previous goes to (0 − 1 + 5) % 5 = 4; Next from 4 goes to (4 +
            // 1) % 5 = 0. Adding count before the modulo keeps the result from going negative,
            // since C#'s % keeps the sign of the left operand. Both handlers capture index and
            // check from this render.
            var count = check.Chosen.Count;
            builder.OpenElement(484, "div");
            builder.AddAttribute(485, "class", "cmg-pager");
            builder.OpenElement(486, "button");
            builder.AddAttribute(487, TypeColumn, "button");
            builder.AddAttribute(488, "class", "cmg-step");
            builder.AddAttribute(489, "title", "Previous");
            builder.AddAttribute(490, "aria-label", "Previous person");
            builder.AddAttribute(491, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => _currentKey = check.Chosen[(index - 1 + count) % count].Person.Key));
            builder.AddMarkupContent(492, "‹");
            builder.CloseElement();
            builder.AddMarkupContent(493, "\n");
            builder.OpenElement(494, "button");
            builder.AddAttribute(495, TypeColumn, "button");
            builder.AddAttribute(496, "class", "cmg-step");
            builder.AddAttribute(497, "title", "Next");
            builder.AddAttribute(498, "aria-label", "Next person");
            builder.AddAttribute(499, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => _currentKey = check.Chosen[(index + 1) % count].Person.Key));
            builder.AddMarkupContent(500, "›");
            builder.CloseElement();
            builder.AddMarkupContent(501, "\n");
            builder.OpenElement(502, "span");
            builder.AddAttribute(503, "class", "cmg-who");
            builder.OpenElement(504, "span");
            builder.AddAttribute(505, "class", "cmg-who-n");
            builder.AddContent(506, current.Name);
            builder.CloseElement();
            builder.AddMarkupContent(507, "\n");
            builder.OpenElement(508, "span");
            builder.AddAttribute(509, "class", "cmg-who-s");
            builder.AddContent(510, CommsComposeRules.PreviewSub(current, channel));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(511, "\n");
            builder.OpenElement(512, "span");
            builder.AddAttribute(513, "class", "cmg-pos");
            // Position is given the zero-based index and the count.
            builder.AddContent(514, CommsLetterRules.Position(index, count));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(515, "\n");
            builder.OpenElement(516, "div");
            builder.AddAttribute(517, "class", "ccm-pv");
            // Copy renders the letter for the current person.
            builder.AddContent(518, Copy(letter, current));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(519, "div");
            builder.AddAttribute(520, "class", "ccm-empty");
            builder.OpenElement(521, "span");
            builder.AddContent(522, "Nobody gets this yet. Go back and tick someone.");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Chooses one of three footers in priority order: the Outlook test panel when a test person is
    /// set, then the confirm panel when a plan is waiting, otherwise the normal footer bar. The
    /// first two also need a letter; without one the footer falls back to the bar.
    /// </summary>
    private void RenderFoot(RenderTreeBuilder builder, CheckState check, CommsChannel channel)
    {
        builder.OpenElement(523, "div");
        builder.AddAttribute(524, "class", "ccm-card ccm-foot");
        var tested = _outlookTest;
        var plan = _confirm;
        var confirming = Letter;
        // The test check reads Letter again rather than the confirming local; both come from the
        // same property in this render.
        if (tested is not null && Letter is not null)
            RenderOutlookTest(builder, tested);
        else if (plan is not null && confirming is not null)
            RenderConfirm(builder, check, plan, confirming);
        else
            RenderFootBar(builder, check, channel);
        builder.CloseElement();
    }

    /// <summary>
    /// Confirm panel for a test sent to the tested person through the user's Outlook. Back goes
    /// through CancelConfirm. The send button runs TestThroughOutlookAsync for the same person and
    /// shows busy while _testing.
    /// </summary>
    private void RenderOutlookTest(RenderTreeBuilder builder, CommsPersonDto tested)
    {
        builder.OpenElement(525, "div");
        builder.AddAttribute(526, "class", "cmg-confirm");
        builder.AddAttribute(527, "role", "group");
        builder.AddAttribute(528, "aria-labelledby", "ccm-test-t");
        builder.OpenElement(529, "b");
        builder.AddAttribute(530, "class", "cmg-confirm-t");
        builder.AddAttribute(531, "id", "ccm-test-t");
        builder.AddContent(532, CommsLetterRules.OutlookTestTitle(tested.Name));
        builder.CloseElement();
        builder.AddMarkupContent(533, "\n");
        builder.OpenElement(534, "span");
        builder.AddAttribute(535, "class", "cmg-each");
        builder.AddContent(536, CommsLetterRules.OutlookTestLine(_outlookAccount));
        builder.CloseElement();
        builder.AddMarkupContent(537, "\n");
        // OutlookFrom is added as content here and in the confirm panel, so both places show the
        // same block.
        builder.AddContent(538, OutlookFrom);
        // _sendProblem is shared by this panel, the confirm panel and the footer bar. Only one of
        // them renders at a time, so the message is never shown twice.
        if (_sendProblem is { } testProblem)
        {
            builder.OpenElement(539, "span");
            builder.AddAttribute(540, "class", "cmg-off");
            builder.AddAttribute(541, "role", "alert");
            builder.AddContent(542, testProblem);
            builder.CloseElement();
        }
        builder.OpenElement(543, "span");
        builder.AddAttribute(544, "class", "cmg-confirm-acts");
        builder.OpenElement(545, "button");
        builder.AddAttribute(546, TypeColumn, "button");
        builder.AddAttribute(547, "class", "cml-btn");
        builder.AddAttribute(548, "data-s", "band");
        builder.AddAttribute(549, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelConfirm));
        builder.AddContent(550, "Back");
        builder.CloseElement();
        builder.AddMarkupContent(551, "\n<span class=\"cmg-fill\"></span>\n");
        builder.OpenComponent<DsButtonPrimary>(552);
        builder.AddComponentParameter(553, "Label", "Send the test through Outlook");
        // The true passed to TestTitle is the same argument the footer bar passes as _viaOutlook.
        builder.AddComponentParameter(554, "Title", CommsComposeRules.TestTitle(tested.Name, true));
        builder.AddComponentParameter(555, "Busy", _testing);
        builder.AddComponentParameter(556, "OnClick", EventCallback.Factory.Create(this, () => TestThroughOutlookAsync(tested)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Confirm panel shown before a real send. The title and lines come from the plan and the
    /// letter's channel, with _later also passed to the title. Left-out people are counted again.
    /// An Outlook send adds the account line, and a booking adds date and time fields.
    /// </summary>
    private void RenderConfirm(RenderTreeBuilder builder, CheckState check, CommsPlan plan, CommsLetterDto letter)
    {
        builder.OpenElement(557, "div");
        builder.AddAttribute(558, "class", "cmg-confirm");
        builder.AddAttribute(559, "role", "group");
        builder.AddAttribute(560, "aria-labelledby", "ccm-confirm-t");
        builder.OpenElement(561, "b");
        builder.AddAttribute(562, "class", "cmg-confirm-t");
        builder.AddAttribute(563, "id", "ccm-confirm-t");
        builder.AddContent(564, CommsLetterRules.ConfirmTitle(plan, letter.Channel, _later));
        builder.CloseElement();
        foreach (var line in CommsLetterRules.ConfirmLines(plan, letter.Channel))
        {
            builder.OpenElement(565, "span");
            builder.AddAttribute(566, "class", "cmg-each");
            builder.AddContent(567, line);
            builder.CloseElement();
        }
        if (check.LeftOut > 0)
        {
            builder.OpenElement(568, "span");
            builder.AddAttribute(569, "class", "cmg-each");
            // N0 formats the count with group separators and no decimals in the current culture;
            // for example, 1234 becomes "1,234" in an English culture.
            builder.AddContent(570, $"{check.LeftOut:N0} left out, as listed.");
            builder.CloseElement();
        }
        // _outlook chooses this panel's route and button, while the footer bar uses _viaOutlook;
        // the two are separate fields.
        if (_outlook)
        {
            builder.OpenElement(571, "span");
            builder.AddAttribute(572, "class", "cmg-each");
            builder.AddContent(573, CommsLetterRules.OutlookLine(_outlookAccount));
            builder.CloseElement();
            builder.AddContent(574, OutlookFrom);
        }
        if (_later)
        {
            builder.OpenElement(575, "span");
            builder.AddAttribute(576, "class", "cmg-when");
            builder.OpenElement(577, "label");
            builder.AddAttribute(578, "class", "cmg-when-f");
            builder.AddMarkupContent(579, "<span class=\"cmg-sel-k\">Date</span>\n");
            builder.OpenComponent<DsDateField<string>>(580);
            builder.AddComponentParameter(581, "Value", _laterDate);
            // The date range runs from today to 60 days ahead, both taken from NzClock and written
            // as yyyy-MM-dd. Each change writes the picked date, or an empty string, into
            // _laterDate.
            builder.AddComponentParameter(582, "Min", NzClock.Today.ToString("yyyy-MM-dd"));
            builder.AddComponentParameter(583, "Max", NzClock.Today.AddDays(60).ToString("yyyy-MM-dd"));
            builder.AddComponentParameter(584, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => _laterDate = e.Value?.ToString() ?? string.Empty));
            builder.AddComponentParameter(585, "aria-label", "Send on");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(586, "\n");
            builder.OpenElement(587, "label");
            builder.AddAttribute(588, "class", "cmg-when-f");
            builder.AddMarkupContent(589, "<span class=\"cmg-sel-k\">Time, NZ</span>\n");
            builder.OpenElement(590, "input");
            builder.AddAttribute(591, TypeColumn, "time");
            builder.AddAttribute(592, "value", _laterTime);
            // An HTML time input's step is in seconds, so 300 limits picking to five-minute steps.
            builder.AddAttribute(593, "step", "300");
            builder.AddAttribute(594, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => _laterTime = e.Value?.ToString() ?? string.Empty));
            builder.AddAttribute(595, "aria-label", "Send at");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // BookingProblem is read once into booking and shown only when it is not empty. The
            // same property, read again, disables the Book it button, so a booking with a problem
            // cannot be sent.
            var booking = BookingProblem;
            if (booking is { Length: > 0 })
            {
                builder.OpenElement(596, "span");
                builder.AddAttribute(597, "class", "cmg-off");
                builder.AddAttribute(598, "role", "status");
                builder.AddContent(599, booking);
                builder.CloseElement();
            }
        }
        if (_sendProblem is { } confirmProblem)
        {
            builder.OpenElement(600, "span");
            builder.AddAttribute(601, "class", "cmg-off");
            builder.AddAttribute(602, "role", "alert");
            builder.AddContent(603, confirmProblem);
            builder.CloseElement();
        }
        builder.OpenElement(604, "span");
        builder.AddAttribute(605, "class", "cmg-confirm-acts");
        builder.OpenElement(606, "button");
        builder.AddAttribute(607, TypeColumn, "button");
        builder.AddAttribute(608, "class", "cml-btn");
        builder.AddAttribute(609, "data-s", "band");
        builder.AddAttribute(610, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelConfirm));
        builder.AddContent(611, "Back");
        builder.CloseElement();
        builder.AddMarkupContent(612, "\n<span class=\"cmg-fill\"></span>");
        // Outlook sends go through SendThroughOutlookAsync and have no booking state. Organisation
        // sends go through SendAsync and are labelled Book it when _later is set. Both titles name
        // the letter.
        if (_outlook)
        {
            builder.OpenComponent<DsButtonPrimary>(613);
            builder.AddComponentParameter(614, "Label", "Send through Outlook");
            builder.AddComponentParameter(615, "Title", "Sends each person their own copy of " + letter.Name + " from your Outlook");
            builder.AddComponentParameter(616, "Busy", _sending);
            builder.AddComponentParameter(617, "OnClick", EventCallback.Factory.Create(this, SendThroughOutlookAsync));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsButtonPrimary>(618);
            builder.AddComponentParameter(619, "Label", _later ? "Book it" : "Send now");
            builder.AddComponentParameter(620, "Title", "Sends each person their own copy of " + letter.Name);
            builder.AddComponentParameter(621, "Busy", _sending);
            builder.AddComponentParameter(622, "Disabled", _later && BookingProblem.Length > 0);
            builder.AddComponentParameter(623, "OnClick", EventCallback.Factory.Create(this, SendAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The normal footer: a back button from step two on; the footer text with any channel notes,
    /// problems and test results; then the step's action buttons. The primary button moves from
    /// Letter to Who to Check, and on Check it starts the send.
    /// </summary>
    private void RenderFootBar(RenderTreeBuilder builder, CheckState check, CommsChannel channel)
    {
        builder.OpenElement(624, "div");
        builder.AddAttribute(625, "class", "ccm-foot-r");
        if (_step > CommsComposeStep.Letter)
        {
            builder.OpenElement(626, "button");
            builder.AddAttribute(627, TypeColumn, "button");
            builder.AddAttribute(628, "class", "cml-btn");
            builder.AddAttribute(629, "data-s", "band");
            // _step - 1 uses enum arithmetic, so the steps must keep consecutive values. The
            // button exists only above Letter, so it never goes below the first step.
            builder.AddAttribute(630, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(_step - 1)));
            builder.AddContent(631, "‹ Back");
            builder.CloseElement();
        }

        builder.OpenElement(632, "span");
        builder.AddAttribute(633, "class", "ccm-foot-l");
        builder.OpenElement(634, "span");
        builder.AddAttribute(635, "class", "ccm-foot-t");
        builder.AddContent(636, FootLine(check));
        builder.CloseElement();
        var noteLetter = Letter;
        if (_step == CommsComposeStep.Check && noteLetter is not null)
        {
            // When sending through Outlook, neither organisation-channel note shows. Otherwise a
            // line from OffLine wins as a status, and OnNote is tried only when OffLine returns
            // none.
            var offLine = _viaOutlook ? null : CommsLetterRules.OffLine(noteLetter.Channel, Sending);
            if (offLine is not null)
            {
                builder.OpenElement(637, "span");
                builder.AddAttribute(638, "class", "cmg-off");
                builder.AddAttribute(639, "role", "status");
                builder.AddContent(640, offLine);
                builder.CloseElement();
            }
            else if (!_viaOutlook && CommsLetterRules.OnNote(noteLetter.Channel, Sending) is { } onNote)
            {
                builder.OpenElement(641, "span");
                builder.AddAttribute(642, "class", "cmg-each");
                builder.AddContent(643, onNote);
                builder.CloseElement();
            }
            // PointsToLinking adds the hint about linking Outlook in Settings.
            if (PointsToLinking)
            {
                builder.OpenElement(644, "span");
                builder.AddAttribute(645, "class", "cmg-each");
                builder.AddContent(646, "To send these from your own Outlook, link it first in Settings › Linked accounts.");
                builder.CloseElement();
            }
        }
        if (_sendProblem is { } footProblem)
        {
            builder.OpenElement(647, "span");
            builder.AddAttribute(648, "class", "cmg-off");
            builder.AddAttribute(649, "role", "alert");
            builder.AddContent(650, footProblem);
            builder.CloseElement();
        }
        // _testLine reports the outcome of the last test and is announced as a status.
        if (_testLine is { } testLine)
        {
            builder.OpenElement(651, "span");
            builder.AddAttribute(652, "class", "cmg-each");
            builder.AddAttribute(653, "role", "status");
            builder.AddContent(654, testLine);
            builder.CloseElement();
        }
        builder.CloseElement();

        var actionLetter = Letter;
        if (_step == CommsComposeStep.Check && actionLetter is not null)
        {
            var shownTo = Current(check);
            // A test needs three things: someone is being previewed, the chosen route can send
            // (Outlook usable, or the letter's channel on for the organisation), and that person
            // is in check.Ok. So previewing a left-out person disables the test. The button is
            // also disabled while _testing.
            var canTest = shownTo is not null
                && (_viaOutlook ? CanUseOutlook : CommsLetterRules.ChannelOn(actionLetter.Channel, Sending))
                && check.Ok.Any(o => o.Person.Key == shownTo.Key);
            // The From selector appears only when Outlook can be used. Its value is "outlook" or
            // "org", taken from _viaOutlook, and changes go through SetFrom.
            if (CanUseOutlook)
            {
                builder.OpenElement(655, "label");
                builder.AddAttribute(656, "class", "cmg-sel");
                builder.AddAttribute(657, "title", CommsComposeRules.FromNote(_viaOutlook, Sending, _signature?.Email));
                builder.AddMarkupContent(658, "<span class=\"cmg-sel-k\">From</span>\n");
                builder.OpenElement(659, "select");
                builder.AddAttribute(660, "value", _viaOutlook ? "outlook" : "org");
                builder.AddAttribute(661, "aria-label", "Send from");
                builder.AddAttribute(662, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetFrom));
                builder.OpenElement(663, "option");
                builder.AddAttribute(664, "value", "org");
                builder.AddContent(665, "Your organisation");
                builder.CloseElement();
                builder.AddMarkupContent(666, "\n");
                builder.OpenElement(667, "option");
                builder.AddAttribute(668, "value", "outlook");
                builder.AddContent(669, "My Outlook");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // The handler captures shownTo from this render, so the test goes to the person
            // previewed when the footer was drawn.
            builder.OpenElement(670, "button");
            builder.AddAttribute(671, TypeColumn, "button");
            builder.AddAttribute(672, "class", "cml-btn");
            builder.AddAttribute(673, "data-s", "band");
            builder.AddAttribute(674, "disabled", _testing || !canTest);
            builder.AddAttribute(675, "title", shownTo is null ? null : CommsComposeRules.TestTitle(shownTo.Name, _viaOutlook));
            builder.AddAttribute(676, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TestAsync(shownTo)));
            builder.AddContent(677, _testing ? "Sending you a test…" : "Send me a test");
            builder.CloseElement();
            builder.AddMarkupContent(678, "\n");
            builder.OpenElement(679, "button");
            builder.AddAttribute(680, TypeColumn, "button");
            builder.AddAttribute(681, "class", "cml-btn");
            builder.AddAttribute(682, "data-s", "band");
            // Send later goes through Confirm(true). It is disabled whenever sending is not
            // allowed or the route is Outlook, and in the Outlook case its title says why.
            builder.AddAttribute(683, "disabled", !CanSend(check) || _viaOutlook);
            builder.AddAttribute(684, "title", _viaOutlook
                ? "Send later goes from your organisation's address. Outlook sends only while Raldalio is open, so choose Your organisation to book it."
                : null);
            builder.AddAttribute(685, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Confirm(true)));
            builder.AddContent(686, "Send later");
            builder.CloseElement();
        }

        // On the Letter step, moving on needs a letter. On the Who step, it needs at least one
        // chosen person, and the label is built from that count.
        if (_step == CommsComposeStep.Letter)
        {
            builder.OpenComponent<DsButtonPrimary>(687);
            builder.AddComponentParameter(688, "Label", "Next: who gets it ›");
            builder.AddComponentParameter(689, "Disabled", Letter is null);
            builder.AddComponentParameter(690, "OnClick", EventCallback.Factory.Create(this, () => Go(CommsComposeStep.Who)));
            builder.CloseComponent();
        }
        else if (_step == CommsComposeStep.Who)
        {
            builder.OpenComponent<DsButtonPrimary>(691);
            builder.AddComponentParameter(692, "Label", CommsComposeRules.NextToCheck(check.Chosen.Count));
            builder.AddComponentParameter(693, "Disabled", check.Chosen.Count == 0);
            builder.AddComponentParameter(694, "OnClick", EventCallback.Factory.Create(this, () => Go(CommsComposeStep.Check)));
            builder.CloseComponent();
        }
        else
        {
            // On the Check step, the label is built from the number of copies, the channel and the
            // route. The button is busy while sending or while _checkingOutlook is set, it is
            // disabled unless CanSend allows sending, and a press is handled by SendPressedAsync.
            var titled = Letter;
            builder.OpenComponent<DsButtonPrimary>(695);
            builder.AddComponentParameter(696, "Label", CommsComposeRules.SendLabel(check.Plan.Copies, channel, _viaOutlook));
            builder.AddComponentParameter(697, "Title", titled is null ? null : "Sends each person their own copy of " + titled.Name);
            builder.AddComponentParameter(698, "Busy", _sending || _checkingOutlook);
            builder.AddComponentParameter(699, "Disabled", !CanSend(check));
            builder.AddComponentParameter(700, "OnClick", EventCallback.Factory.Create(this, SendPressedAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
