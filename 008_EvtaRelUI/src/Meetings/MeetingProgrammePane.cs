/*
 * Builds the editing form for one agenda entry as a Blazor render fragment. It draws a title field
 * shared by every kind, then fields that depend on the entry's kind (and, for slides, on the
 * layout), then planned minutes, an agenda-length warning and speaker notes. Slides also get a
 * side column of look options. Every input writes straight into the ItemForm f from its event
 * handler. Because each EventCallback is created with this component as receiver, the component
 * re-renders after each change and the fragment is rebuilt from f. The component fields _bad,
 * _picking, _pictureProblem, _guideQ and _boxField carry state between renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.Help;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Meetings;

public partial class MeetingProgrammePane : ComponentBase, IDisposable
{
    /// <summary>One agenda entry, as it is being written.</summary>
    private RenderFragment CreateBlock(ItemForm f, MeetingItemDto d) => builder =>
    {
        // wide is true only for the three kinds that draw a list-and-preview pair: Video, Guide
        // and TryScreen. It sets data-alone to "wide" and shrinks the notes box from 6 rows to 3.
        // For example, Kind Guide gives data-alone "wide" and 3 note rows, while Kind Topic gives
        // "1" and 6 rows.
        var wide = f.Kind is MeetingItemKind.Video or MeetingItemKind.Guide or MeetingItemKind.TryScreen;

        // The integer passed with each builder call is its sequence number. Blazor's diffing
        // matches frames between renders by these numbers, so each call site keeps its own fixed
        // value, even inside loops and branches.
        builder.OpenElement(510, "div");
        builder.AddAttribute(511, "class", "mt-create");
        // A null attribute value makes Blazor leave the attribute out, so slides carry no
        // data-alone at all. Slides are the one kind that adds the mt-create-side column at the
        // end of this fragment.
        builder.AddAttribute(512, "data-alone", f.Kind == MeetingItemKind.Slide ? null : wide ? "wide" : "1");

        builder.OpenElement(513, "div");
        builder.AddAttribute(514, "class", "mt-create-f");

        builder.OpenElement(515, "label");
        builder.AddAttribute(516, "class", "dfield");
        // _bad names the field that failed a check. This fragment tests it only for "title" and
        // "body": "1" marks the field and null leaves it plain.
        builder.AddAttribute(517, "data-bad", _bad == "title" ? "1" : null);
        builder.OpenElement(518, "span");
        builder.AddAttribute(519, "class", "dlab");
        builder.OpenElement(520, "span");
        // TitleLabel and TitleHint take their wording from the form, so the one title input serves
        // every kind. The hint span is written only when TitleHint gives a non-null value.
        builder.AddContent(521, TitleLabel(f));
        builder.CloseElement();
        if (TitleHint(f) is { } titleHint)
        {
            builder.OpenElement(522, "span");
            builder.AddContent(523, titleHint);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(525, "input");
        builder.AddAttribute(526, "maxlength", "120");
        builder.AddAttribute(527, "autocomplete", "off");
        builder.AddAttribute(528, "value", f.Title);
        // Title never becomes null from this handler: a null event value turns into an empty
        // string. The other text handlers below store null in that case.
        builder.AddAttribute(529, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Title = e.Value?.ToString() ?? string.Empty));
        builder.CloseElement();
        builder.CloseElement();

        // For slides the layout alone decides which content fields appear. Cover and Agenda get
        // only an explanatory hint, because their content is not typed here.
        if (f.Kind == MeetingItemKind.Slide)
        {
            switch (f.Layout)
            {
                case MeetingSlideLayout.Points:
                    builder.OpenElement(530, "div");
                    builder.AddAttribute(531, "class", "mt-pts");
                    builder.AddMarkupContent(532, "<span class=\"dlab\"><span>Points</span><span>One a line on the screen</span></span>");
                    // PointsBlock draws the editable list for the collection it is given, with the
                    // second argument as the label for its rows. The same helper serves the left
                    // and right columns of the two-column layout.
                    builder.AddContent(533, PointsBlock(f.Points, "Point"));
                    builder.CloseElement();

                    builder.OpenElement(534, "label");
                    builder.AddAttribute(535, "class", "dfield");
                    builder.AddMarkupContent(536, "<span class=\"dlab\"><span>A box beside the points</span><span>A few words that stand out; leave it empty for none</span></span>");
                    builder.OpenElement(537, "textarea");
                    // The callout textarea writes to Callout. A null event value leaves Callout
                    // null, so an untouched or cleared box means no callout.
                    builder.AddAttribute(538, "maxlength", 400);
                    builder.AddAttribute(539, "rows", "3");
                    builder.AddAttribute(540, "value", f.Callout);
                    builder.AddAttribute(541, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Callout = e.Value?.ToString()));
                    // After the textarea renders, the capture stores its ElementReference in
                    // _boxField. This reference is how the Bold button below reaches this exact
                    // textarea.
                    builder.AddElementReferenceCapture(542, reference => _boxField = reference);
                    builder.CloseElement();
                    // DsGrammar gets the current Callout on every render. Because typing
                    // re-renders the component, the checker follows the text as it changes.
                    builder.OpenComponent<DsGrammar>(544);
                    builder.AddComponentParameter(545, "Value", f.Callout);
                    builder.AddComponentParameter(546, "Label", "The box's words");
                    builder.CloseComponent();
                    builder.OpenElement(548, "span");
                    builder.AddAttribute(549, "class", "mt-row-acts");
                    builder.OpenElement(550, "button");
                    builder.AddAttribute(551, "type", "button");
                    builder.AddAttribute(552, "class", "ds-lnk");
                    // The lambda reads _boxField when the button is clicked, not when the fragment
                    // is built. By then the capture above has run, so BoldAsync gets the rendered
                    // textarea.
                    builder.AddAttribute(553, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BoldAsync(_boxField)));
                    builder.AddContent(554, "Bold");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(556, "div");
                    builder.AddAttribute(557, "class", "mt-picfield");
                    builder.AddMarkupContent(558, "<span class=\"dlab\"><span>Picture</span><span>Beside the points, or filling the slide when it has none</span></span>");
                    builder.OpenElement(559, "div");
                    builder.AddAttribute(560, "class", "mt-picrow");
                    builder.OpenElement(561, "label");
                    builder.AddAttribute(562, "class", "mt-choose");
                    // While _picking is true, the label reads "Adding it…" and carries data-busy.
                    // The InputFile is also rendered disabled, so no second file can be chosen
                    // during an upload.
                    builder.AddAttribute(563, "data-busy", _picking ? "1" : null);
                    builder.AddContent(564, _picking ? "Adding it…" : f.PictureId.HasValue ? "Change the picture" : "Add a picture");
                    builder.OpenComponent<InputFile>(566);
                    // The chosen file goes to PickPictureAsync together with this form. The accept
                    // list only filters the browser's file dialog.
                    builder.AddComponentParameter(567, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, e => PickPictureAsync(f, e)));
                    builder.AddComponentParameter(568, "accept", "image/png,image/jpeg,image/gif,image/webp");
                    builder.AddComponentParameter(569, "disabled", _picking);
                    builder.AddComponentParameter(570, "aria-label", "Choose a picture for this slide");
                    builder.CloseComponent();
                    builder.CloseElement();
                    if (f.PictureId.HasValue)
                    {
                        builder.OpenElement(571, "button");
                        builder.AddAttribute(572, "type", "button");
                        builder.AddAttribute(573, "class", "ds-lnk");
                        // Removing a picture only clears PictureId on the form. Nothing else is
                        // called from this button.
                        builder.AddAttribute(574, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => f.PictureId = null));
                        builder.AddContent(575, "Remove the picture");
                        builder.CloseElement();
                        builder.AddMarkupContent(577, "<span class=\"dhint\">Added. Preview shows it on the slide.</span>");
                    }
                    else
                    {
                        builder.OpenElement(578, "span");
                        builder.AddAttribute(579, "class", "dhint");
                        builder.AddContent(580, "PNG, JPG, GIF or WebP");
                        builder.AddContent(581, ", up to 5 MB. Not a photo of anyone we support.");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // _pictureProblem is a single component field. When it holds a message, the
                    // message appears under the picture row in a role="alert" span, so assistive
                    // technology reads it out as soon as it appears.
                    if (_pictureProblem is { } problem)
                    {
                        builder.OpenElement(582, "span");
                        builder.AddAttribute(583, "class", "dhint mt-warnline");
                        builder.AddAttribute(584, "role", "alert");
                        builder.AddContent(585, problem);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    break;

                // The two-column layout gives each side its own heading (at most 80 characters)
                // and its own points collection. LeftHead, LeftPoints, RightHead and RightPoints
                // are kept apart on the form.
                case MeetingSlideLayout.TwoColumns:
                    builder.OpenElement(586, "div");
                    builder.AddAttribute(587, "class", "mt-two");
                    builder.OpenElement(588, "div");
                    builder.AddAttribute(589, "class", "mt-pts");
                    builder.OpenElement(590, "label");
                    builder.AddAttribute(591, "class", "dfield");
                    builder.AddMarkupContent(592, "<span class=\"dlab\"><span>Left heading</span></span>");
                    builder.OpenElement(593, "input");
                    builder.AddAttribute(594, "maxlength", "80");
                    builder.AddAttribute(595, "autocomplete", "off");
                    builder.AddAttribute(596, "value", f.LeftHead);
                    builder.AddAttribute(597, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.LeftHead = e.Value?.ToString()));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddContent(599, PointsBlock(f.LeftPoints, "Left point"));
                    builder.CloseElement();
                    builder.OpenElement(601, "div");
                    builder.AddAttribute(602, "class", "mt-pts");
                    builder.OpenElement(603, "label");
                    builder.AddAttribute(604, "class", "dfield");
                    builder.AddMarkupContent(605, "<span class=\"dlab\"><span>Right heading</span></span>");
                    builder.OpenElement(606, "input");
                    builder.AddAttribute(607, "maxlength", "80");
                    builder.AddAttribute(608, "autocomplete", "off");
                    builder.AddAttribute(609, "value", f.RightHead);
                    builder.AddAttribute(610, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.RightHead = e.Value?.ToString()));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddContent(612, PointsBlock(f.RightPoints, "Right point"));
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                // Quote and Section both store their extra line in Body, but with different
                // meanings and limits. For a quote it is the attribution under the text (200
                // characters); for a section it is the line above the title (80).
                case MeetingSlideLayout.Quote:
                    builder.OpenElement(613, "label");
                    builder.AddAttribute(614, "class", "dfield");
                    builder.AddMarkupContent(615, "<span class=\"dlab\"><span>Under it</span><span>Who said it, or where it is from</span></span>");
                    builder.OpenElement(616, "input");
                    builder.AddAttribute(617, "maxlength", "200");
                    builder.AddAttribute(618, "autocomplete", "off");
                    builder.AddAttribute(619, "value", f.Body);
                    builder.AddAttribute(620, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Body = e.Value?.ToString()));
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                case MeetingSlideLayout.Section:
                    builder.OpenElement(621, "label");
                    builder.AddAttribute(622, "class", "dfield");
                    builder.AddMarkupContent(623, "<span class=\"dlab\"><span>Above it</span><span>For example, Part two</span></span>");
                    builder.OpenElement(624, "input");
                    builder.AddAttribute(625, "maxlength", "80");
                    builder.AddAttribute(626, "autocomplete", "off");
                    builder.AddAttribute(627, "value", f.Body);
                    builder.AddAttribute(628, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Body = e.Value?.ToString()));
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                case MeetingSlideLayout.Cover:
                    // Cover takes its content from the meeting's own details, so the only thing
                    // shown is a pointer to where those are changed.
                    builder.AddMarkupContent(629, "<span class=\"dhint\">Raldalio fills this slide in from the meeting: its name, the day and time, the host and the venue. Change them on the Overview.</span>");
                    break;

                case MeetingSlideLayout.Agenda:
                    builder.AddMarkupContent(630, "<span class=\"dhint\">Raldalio fills this slide in from the programme: every item in order, with the one after this slide marked. Put it again between parts to show the room where they are.</span>");
                    break;

                // Any layout not named above gets the plain title-and-text form. Its Body textarea
                // allows 2000 characters and is checked by DsGrammar.
                default:
                    builder.OpenElement(631, "label");
                    builder.AddAttribute(632, "class", "dfield");
                    builder.AddMarkupContent(633, "<span class=\"dlab\"><span>Under it</span><span>A line or two under the title</span></span>");
                    builder.OpenElement(634, "textarea");
                    builder.AddAttribute(635, "maxlength", "2000");
                    builder.AddAttribute(636, "rows", "3");
                    builder.AddAttribute(637, "value", f.Body);
                    builder.AddAttribute(638, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Body = e.Value?.ToString()));
                    builder.CloseElement();
                    builder.OpenComponent<DsGrammar>(640);
                    builder.AddComponentParameter(641, "Value", f.Body);
                    builder.AddComponentParameter(642, "Label", "The words under the title");
                    builder.CloseComponent();
                    builder.CloseElement();
                    break;
            }
        }
        else if (f.Kind == MeetingItemKind.Video)
        {
            builder.OpenElement(643, "label");
            builder.AddAttribute(644, "class", "dfield");
            builder.AddAttribute(645, "data-bad", _bad == "body" ? "1" : null);
            builder.AddMarkupContent(646, "<span class=\"dlab\"><span>YouTube link</span><span>The venue needs internet; Next stops the video and moves on</span></span>");
            builder.OpenElement(647, "input");
            builder.AddAttribute(648, "maxlength", "2000");
            builder.AddAttribute(649, "autocomplete", "off");
            builder.AddAttribute(650, "placeholder", "https://www.youtube.com/watch?v=…");
            builder.AddAttribute(651, "value", f.Body);
            builder.AddAttribute(652, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Body = e.Value?.ToString()));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(654, "div");
            builder.AddAttribute(655, "class", "mt-vidpick");
            builder.OpenElement(656, "div");
            builder.AddAttribute(657, "class", "mt-guidepick-read");
            // The link is read again on every render. When MeetingRules.YouTubeId yields an id,
            // the video's thumbnail from YouTubeThumb is shown so the user can check the video.
            // Otherwise the text depends on Body: blank or whitespace gives the paste prompt, and
            // any other text from which no id is found gives the "not a YouTube link" message.
            if (MeetingRules.YouTubeId(f.Body) is { } videoId)
            {
                builder.OpenElement(658, "img");
                builder.AddAttribute(659, "class", "mt-vidcheck");
                builder.AddAttribute(660, "src", MeetingRules.YouTubeThumb(videoId));
                // The alt text joins a fixed phrase with the entry's title. An empty title leaves
                // just the phrase.
                builder.AddAttribute(661, "alt", "The video's picture, to check it is the right one: " + f.Title);
                builder.CloseElement();
                builder.AddMarkupContent(663, "<span class=\"dhint\">The video's picture, to check it is the right one. It plays on the room's screen.</span>");
            }
            else
            {
                builder.OpenElement(664, "p");
                builder.AddAttribute(665, "class", "mt-guidepick-none");
                builder.AddContent(666, string.IsNullOrWhiteSpace(f.Body)
                    ? "Paste a YouTube link at the left and the video's picture shows here, to check it is the right one."
                    : "That is not a YouTube link Raldalio can play. Copy the address from the video's page, or its Share button.");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (f.Kind == MeetingItemKind.Guide)
        {
            builder.OpenElement(667, "div");
            builder.AddAttribute(668, "class", "mt-guidepick");
            builder.AddAttribute(669, "data-bad", _bad == "body" ? "1" : null);
            builder.OpenElement(670, "div");
            builder.AddAttribute(671, "class", "mt-guidepick-list");
            builder.OpenElement(672, "div");
            builder.AddAttribute(673, "class", "mt-guidepick-q");
            builder.OpenElement(674, "label");
            builder.AddAttribute(675, "class", "dsg-srch");
            builder.OpenElement(676, "span");
            builder.OpenComponent<DsStrokeIcon>(677);
            builder.AddComponentParameter(678, "Kind", "search");
            builder.AddComponentParameter(679, "Size", "13");
            builder.AddComponentParameter(680, "StrokeWidth", 1.6);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(682, "input");
            builder.AddAttribute(683, "type", "search");
            builder.AddAttribute(684, "placeholder", "Find a guide");
            builder.AddAttribute(685, "aria-label", "Find a guide");
            builder.AddAttribute(686, "autocomplete", "off");
            builder.AddAttribute(687, "value", _guideQ);
            // _guideQ is one component field, not part of the form. Every guide block rendered
            // reads and writes the same search text, and a null event value becomes an empty
            // string.
            builder.AddAttribute(688, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _guideQ = e.Value?.ToString() ?? string.Empty));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // GuideGroups is asked for the groups that match the current query on each render.
            // Count is the total across groups: for example, groups of 3 and 2 guides show 5.
            var groups = GuideGroups(_guideQ);
            builder.OpenComponent<DsPickList>(689);
            builder.AddComponentParameter(690, "Title", "Guides");
            builder.AddComponentParameter(691, "Count", (int?)groups.Sum(g => g.Items.Count));
            builder.AddComponentParameter(692, "Groups", groups);
            builder.AddComponentParameter(693, "Value", f.Body);
            // Choosing a guide goes through GuidePicked with this form and the chosen id. The list
            // is given Body as its current value, so the chosen entry shows as selected.
            builder.AddComponentParameter(694, "ValueChanged", EventCallback.Factory.Create<string>(this, id => GuidePicked(f, id)));
            builder.CloseComponent();
            // When the query matches nothing, a role="status" line says so under the empty list.
            if (groups.Count == 0)
            {
                builder.AddMarkupContent(695, "<p class=\"dhint\" role=\"status\">No guide matches the search.</p>");
            }
            builder.CloseElement();

            builder.OpenElement(697, "div");
            builder.AddAttribute(698, "class", "mt-guidepick-read");
            // The preview pane looks the guide up by the id in Body. With no match, for example
            // before anything is chosen, it shows the instruction paragraph instead.
            if (HelpGuides.Find(f.Body) is { } guide)
            {
                builder.OpenElement(699, "article");
                builder.AddAttribute(700, "class", "hlp-doc");
                builder.OpenElement(701, "h1");
                builder.AddAttribute(702, "class", "hlp-doc-title");
                builder.AddContent(703, guide.Title);
                builder.CloseElement();
                builder.OpenElement(705, "div");
                builder.AddAttribute(706, "class", "hlp-where");
                builder.AddContent(707, guide.Centre);
                builder.CloseElement();
                // The typed null selects the HelpGuides.Html overload that takes a HelpReader. A
                // null result becomes an empty string. Wrapping the text in MarkupString writes it
                // as HTML without encoding it.
                builder.AddContent(709, (MarkupString)(HelpGuides.Html(guide.Id, (HelpReader?)null) ?? string.Empty));
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(710, "<p class=\"mt-guidepick-none\">Pick a guide at the left to read it here. Its words go on the screen as Help has them, and the phones offer the same guide to read, so what the room is taught is what the app says.</p>");
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (f.Kind == MeetingItemKind.Topic)
        {
            builder.OpenElement(711, "label");
            builder.AddAttribute(712, "class", "dfield");
            builder.AddMarkupContent(713, "<span class=\"dlab\"><span>Points to talk about</span><span>A line each, beside the agenda on the screen</span></span>");
            builder.OpenElement(714, "textarea");
            builder.AddAttribute(715, "maxlength", "2000");
            builder.AddAttribute(716, "rows", "5");
            builder.AddAttribute(717, "value", f.Body);
            builder.AddAttribute(718, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Body = e.Value?.ToString()));
            builder.CloseElement();
            builder.OpenComponent<DsGrammar>(720);
            builder.AddComponentParameter(721, "Value", f.Body);
            builder.AddComponentParameter(722, "Label", "The topic's points");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (f.Kind == MeetingItemKind.Actions)
        {
            builder.AddMarkupContent(723, "<span class=\"dhint\">Raldalio fills this in: the actions from the meetings before in this repeat that are still open, beside the agenda. The minute taker marks each done or carries it to a new date on the Minutes tab.</span>");
        }
        else if (f.Kind == MeetingItemKind.TryScreen)
        {
            builder.OpenElement(724, "div");
            builder.AddAttribute(725, "class", "mt-guidepick");
            builder.AddAttribute(726, "data-bad", _bad == "body" ? "1" : null);
            builder.OpenElement(727, "div");
            builder.AddAttribute(728, "class", "mt-guidepick-list");
            builder.OpenComponent<DsPickList>(729);
            builder.AddComponentParameter(730, "Title", "On the phone");
            builder.AddComponentParameter(731, "Count", (int?)MeetingTryScreens.All.Count);
            builder.AddComponentParameter(732, "Value", f.Body);
            builder.AddComponentParameter(733, "ValueChanged", EventCallback.Factory.Create<string>(this, key => TryPicked(f, key)));
            // Each try screen becomes one DsPickList item: its Key is the value stored in Body,
            // its Label the shown text, and its Hint fills two of the item's slots. The list is
            // rebuilt on every render.
            var screens = MeetingTryScreens.All
                .Select(t => new DsPickList.Item(t.Key, t.Label, null, t.Hint, t.Hint, null))
                .ToList();
            // All screens go into one group, given through the IReadOnlyList parameter the pick
            // list takes.
            IReadOnlyList<DsPickList.Group> screenGroups = [new DsPickList.Group(null, screens, true, null)];
            builder.AddComponentParameter(734, "Groups", screenGroups);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(736, "div");
            builder.AddAttribute(737, "class", "mt-guidepick-read");
            // The preview shows the chosen screen's label and hint. When Find gets no match for
            // Body, the instruction paragraph appears instead.
            if (MeetingTryScreens.Find(f.Body) is { } screen)
            {
                builder.OpenElement(738, "article");
                builder.AddAttribute(739, "class", "hlp-doc");
                builder.OpenElement(740, "h1");
                builder.AddAttribute(741, "class", "hlp-doc-title");
                builder.AddContent(742, screen.Label);
                builder.CloseElement();
                builder.AddMarkupContent(744, "<div class=\"hlp-where\">What the screen says</div>");
                builder.OpenElement(745, "p");
                builder.AddContent(746, screen.Hint);
                builder.CloseElement();
                builder.AddMarkupContent(748, "<p>Every phone in the room gets a button that opens this screen, and the screen counts who has it open, so you can wait until everyone is there.</p>");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(749, "<p class=\"mt-guidepick-none\">Pick a screen at the left. Every phone in the room is offered it, and the screen counts who has it open.</p>");
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(750, "div");
            builder.AddAttribute(751, "class", "mt-drow");
            builder.OpenElement(752, "label");
            builder.AddAttribute(753, "class", "dfield");
            builder.AddMarkupContent(754, "<span class=\"dlab\"><span>Seconds a question</span></span>");
            builder.OpenElement(755, "input");
            builder.AddAttribute(756, "type", "number");
            builder.AddAttribute(757, "min", "5");
            builder.AddAttribute(758, "max", "300");
            builder.AddAttribute(759, "value", f.DefaultSeconds);
            // A blank or non-numeric entry sets DefaultSeconds to 20; "45" sets 45. The min and
            // max attributes only guide the browser's input; the handler keeps whatever integer
            // parses.
            builder.AddAttribute(760, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.DefaultSeconds = int.TryParse(e.Value?.ToString(), out var seconds) ? seconds : 20));
            builder.CloseElement();
            builder.CloseElement();
            if (f.Kind == MeetingItemKind.Quiz)
            {
                builder.OpenElement(761, "label");
                builder.AddAttribute(762, "class", "dfield");
                builder.AddMarkupContent(763, "<span class=\"dlab\"><span>Points a question</span></span>");
                builder.OpenElement(764, "input");
                builder.AddAttribute(765, "type", "number");
                builder.AddAttribute(766, "min", "0");
                builder.AddAttribute(767, "max", "100000");
                builder.AddAttribute(768, "step", "100");
                builder.AddAttribute(769, "value", f.DefaultPoints);
                // Points fall back to 1000 when the box does not hold an integer. The step of 100
                // only affects the browser's arrow buttons.
                builder.AddAttribute(770, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.DefaultPoints = int.TryParse(e.Value?.ToString(), out var points) ? points : 1000));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            if (f.Kind == MeetingItemKind.Quiz)
            {
                builder.OpenComponent<DsInputCheckbox>(771);
                builder.AddComponentParameter(772, "Label", "Show the scores after every question");
                builder.AddComponentParameter(773, "Checked", f.ScoresAfterEach);
                // ScoresAfterEach is written directly from the checkbox's CheckedChanged, like
                // every other field here.
                builder.AddComponentParameter(774, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => f.ScoresAfterEach = v));
                builder.CloseComponent();
                builder.AddMarkupContent(776, "<span class=\"dhint\">A right answer earns the full points when it is quick, half when the clock runs out. Off, the scores show at the end of the game.</span>");
            }
        }

        // The planned-minutes row is drawn for every kind. Topic adds its leader choice to the
        // same row.
        builder.OpenElement(777, "div");
        builder.AddAttribute(778, "class", "mt-drow");
        builder.OpenElement(779, "label");
        builder.AddAttribute(780, "class", "dfield");
        builder.AddMarkupContent(781, "<span class=\"dlab\"><span>Time on the agenda</span><span>Minutes</span></span>");
        builder.OpenElement(782, "input");
        builder.AddAttribute(783, "type", "number");
        builder.AddAttribute(784, "min", "1");
        builder.AddAttribute(785, "max", 240);
        builder.AddAttribute(786, "value", f.PlannedMinutes);
        // Unlike seconds and points, an empty or non-numeric entry sets PlannedMinutes to null
        // rather than to a default. Clearing the box therefore removes the entry's planned time.
        builder.AddAttribute(787, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.PlannedMinutes = int.TryParse(e.Value?.ToString(), out var v) ? v : null));
        builder.CloseElement();
        builder.CloseElement();
        if (f.Kind == MeetingItemKind.Topic)
        {
            builder.OpenElement(788, "label");
            builder.AddAttribute(789, "class", "dfield");
            builder.AddMarkupContent(790, "<span class=\"dlab\"><span>Led by</span></span>");
            builder.OpenElement(791, "select");
            // The select's value is the owner's id as text, or an empty string when unset. That
            // empty string matches the "The host" option, so that option shows as selected.
            builder.AddAttribute(792, "value", f.OwnerUserId?.ToString() ?? "");
            // Choosing "The host" sends an empty value. TryParse fails on it, so OwnerUserId
            // becomes null; choosing a leader stores that leader's UserId.
            builder.AddAttribute(793, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.OwnerUserId = int.TryParse(e.Value?.ToString(), out var owner) ? owner : null));
            builder.OpenElement(794, "option");
            builder.AddAttribute(795, "value");
            builder.AddContent(796, "The host");
            builder.CloseElement();
            // Each MeetingRunnerDto in Leaders becomes one option, with its UserId as value and
            // Name as text.
            foreach (MeetingRunnerDto leader in Leaders)
            {
                builder.OpenElement(797, "option");
                builder.AddAttribute(798, "value", leader.UserId);
                builder.AddContent(799, leader.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // The length check uses the planned minutes of every saved item except the one whose Id
        // equals f.Id, then appends this form's current value. The warning therefore follows
        // unsaved edits. For example, other items of 30 and 20 minutes with 15 typed here send 30,
        // 20, 15. The casts reach StartsAt and EndsAt on MeetingRowDto; any non-null message shows
        // as a role="status" line.
        if (MeetingProperRules.AgendaOverLength(Meeting.Items.Where(i => i.Id != f.Id).Select(i => i.PlannedMinutes).Append(f.PlannedMinutes), ((MeetingRowDto)Meeting).StartsAt, ((MeetingRowDto)Meeting).EndsAt) is { } dovr0)
        {
            builder.OpenElement(800, "span");
            builder.AddAttribute(801, "class", "dhint mt-warnline");
            builder.AddAttribute(802, "role", "status");
            builder.AddContent(803, dovr0);
            builder.CloseElement();
        }

        builder.OpenElement(804, "label");
        builder.AddAttribute(805, "class", "dfield");
        builder.AddMarkupContent(806, "<span class=\"dlab\"><span>Speaker notes</span><span>Only you see these</span></span>");
        // Speaker notes are offered for every kind, in a 2000-character textarea whose height
        // depends on wide.
        builder.OpenElement(807, "textarea");
        builder.AddAttribute(808, "maxlength", "2000");
        builder.AddAttribute(809, "rows", wide ? 3 : 6);
        builder.AddAttribute(810, "value", f.Notes);
        builder.AddAttribute(811, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => f.Notes = e.Value?.ToString()));
        builder.CloseElement();
        builder.OpenComponent<DsGrammar>(813);
        builder.AddComponentParameter(814, "Value", f.Notes);
        builder.AddComponentParameter(815, "Label", "Your notes");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(817, "<span class=\"dhint\">Your notes show on the presenter beside the big button while this item is on the screen, never on the screen or the phones.</span>");
        builder.CloseElement();

        // Only slides get the side column. It shows the layout's name, the text-size choice, font,
        // background and, depending on the layout, pattern and point-by-point reveal.
        if (f.Kind == MeetingItemKind.Slide)
        {
            builder.OpenElement(818, "div");
            builder.AddAttribute(819, "class", "mt-create-side");
            builder.AddMarkupContent(820, "<p class=\"mt-adds-k\">How it looks</p>");
            builder.OpenElement(821, "span");
            builder.AddAttribute(822, "class", "mt-cap");
            builder.AddContent(823, MeetingSlides.Name(f.Layout));
            builder.AddMarkupContent(824, " layout · change it under Template. Preview shows the slide.");
            builder.CloseElement();

            builder.OpenElement(826, "div");
            builder.AddAttribute(827, "class", "mt-opt");
            builder.AddMarkupContent(828, "<span class=\"dlab\"><span>Text size</span></span>");
            builder.OpenElement(829, "div");
            builder.AddAttribute(830, "class", "mt-bgs");
            builder.AddAttribute(831, "role", "group");
            builder.AddAttribute(832, "aria-label", "Text size");
            builder.OpenElement(833, "button");
            builder.AddAttribute(834, "type", "button");
            builder.AddAttribute(835, "class", "mt-bg");
            // The two text-size buttons mirror LargeText through aria-pressed, so exactly one of
            // them reads as pressed at any time.
            builder.AddAttribute(836, "aria-pressed", f.LargeText ? "false" : "true");
            builder.AddAttribute(837, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => f.LargeText = false));
            builder.OpenElement(838, "i");
            builder.AddAttribute(839, "class", "mt-bg-sw");
            // Both swatches use the meeting's SlideBackground, passed through Low, not the slide's
            // own Background. The sample shows the meeting-wide look.
            builder.AddAttribute(840, "data-bg", Low(Meeting.SlideBackground));
            builder.AddAttribute(841, "aria-hidden", "true");
            builder.AddContent(842, "Aa");
            builder.CloseElement();
            builder.AddMarkupContent(843, "<span>Normal</span>");
            builder.CloseElement();
            builder.OpenElement(845, "button");
            builder.AddAttribute(846, "type", "button");
            builder.AddAttribute(847, "class", "mt-bg");
            builder.AddAttribute(848, "aria-pressed", f.LargeText ? "true" : "false");
            builder.AddAttribute(849, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => f.LargeText = true));
            builder.OpenElement(850, "i");
            builder.AddAttribute(851, "class", "mt-bg-sw");
            builder.AddAttribute(852, "data-bg", Low(Meeting.SlideBackground));
            builder.AddAttribute(853, "data-size", "large");
            builder.AddAttribute(854, "aria-hidden", "true");
            builder.AddContent(855, "Aa");
            builder.CloseElement();
            builder.AddMarkupContent(856, "<span>Large, for a big room</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(858, "div");
            builder.AddAttribute(859, "class", "mt-optcol");
            builder.AddMarkupContent(860, "<span class=\"dlab\"><span>Font</span></span>");
            // LookPick gets four arguments: a key, the slide's own font as lowered text (or null
            // when none is set), a setter, and the meeting's font. The setter stores null when
            // given null, which clears the slide's own font. Otherwise it parses the text back
            // into MeetingSlideFont. It returns a completed task because it does its work
            // synchronously.
            builder.AddContent(861, LookPick("font", f.Font is { } fd ? Low(fd) : null, v => { f.Font = v is null ? null : Parse<MeetingSlideFont>(v); return Task.CompletedTask; }, Low(Meeting.SlideFont)));
            builder.CloseElement();

            builder.OpenElement(863, "div");
            builder.AddAttribute(864, "class", "mt-optcol");
            builder.AddMarkupContent(865, "<span class=\"dlab\"><span>Background</span></span>");
            // Background follows the same pattern as font: null clears the slide's own background,
            // and any other value is parsed into MeetingSlideBackground.
            builder.AddContent(866, LookPick("bg", f.Background is { } fb ? Low(fb) : null, v => { f.Background = v is null ? null : Parse<MeetingSlideBackground>(v); return Task.CompletedTask; }, Low(Meeting.SlideBackground)));
            builder.CloseElement();

            // MeetingSlides.TakesPattern and CanBuild decide from the layout whether the pattern
            // picker and the one-at-a-time checkbox appear.
            if (MeetingSlides.TakesPattern(f.Layout))
            {
                builder.OpenElement(867, "div");
                builder.AddAttribute(868, "class", "mt-optcol");
                builder.AddMarkupContent(869, "<span class=\"dlab\"><span>Pattern</span></span>");
                // Pattern works like font and background: null clears the slide's own pattern, and
                // the meeting's SlidePattern goes to LookPick as the fourth argument.
                builder.AddContent(870, LookPick("pattern", f.Pattern is { } fpa ? Low(fpa) : null, v => { f.Pattern = v is null ? null : Parse<MeetingSlidePattern>(v); return Task.CompletedTask; }, Low(Meeting.SlidePattern)));
                builder.CloseElement();
            }
            if (MeetingSlides.CanBuild(f.Layout))
            {
                builder.OpenComponent<DsInputCheckbox>(871);
                builder.AddComponentParameter(872, "Label", "Show the points one at a time");
                builder.AddComponentParameter(873, "Checked", f.Builds);
                builder.AddComponentParameter(874, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => f.Builds = v));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        // Closes the outer mt-create div opened at the start, which holds both the field column
        // and, for slides, the side column.
        builder.CloseElement();
    };
}
