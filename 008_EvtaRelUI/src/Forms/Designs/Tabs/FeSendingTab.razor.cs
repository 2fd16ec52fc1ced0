/*
 * Renders the Sending tab of a form design by building the render tree by hand, with one of two
 * layouts chosen by the draft's body. A survey gets its audience, due days, reminder days and,
 * unless privacy is Named, the minimum answer count. Any other form gets the link lifetime, code
 * channel, privacy notice, retention days, usual senders and a list of message templates, or
 * nothing if it has no sending settings. Every input handler copies the record read during this
 * render with one field changed, hands it to Ed.SetSurvey or Ed.SetSending, and then calls
 * Ctx.Changed through Change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Designs.Controls;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;

namespace EvtaRel.UI.Forms.Designs.Tabs;

/// <summary>
/// Sending: how a candidate links to the form, who sends what, the privacy
/// notice they meet before the first page. A survey shows its own settings
/// here instead.
/// </summary>
public class FeSendingTab : ComponentBase
{
    /// <summary>Shared state.</summary>
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

    /// <summary>
    /// Reads Ctx.Ed on each access, so Ctx must be set before the first render, which
    /// EditorRequired asks callers to do.
    /// </summary>
    FormDraftEditor Ed => Ctx.Ed;

    /// <summary>
    /// Each Id is what gets stored in FormSendingDef.Code. If the stored Code matches neither Id,
    /// the segmented control is given null and shows no selection.
    /// </summary>
    static readonly IReadOnlyList<(string Id, string Label)> CodeOptions = new[]
    {
        ("Text", "Text, with email if there is no mobile"),
        ("Email", "Email only"),
    };

    /// <summary>
    /// Lists every position name, then any stored sender that is not a position, with duplicates
    /// removed. A sender whose position no longer exists still shows as a chip and can be toggled
    /// off. For example, positions A and B with senders B and C give A, B, C. Each Id is the same
    /// as its label.
    /// </summary>
    IReadOnlyList<(string Id, string Label)> SenderOptions(FormSendingDef s) =>
        Ctx.Positions.Select(p => p.Name).Concat(s.Senders).Distinct().Select(n => (n, n)).ToList();

    /// <summary>
    /// Built once for the type. Each Id is the enum member's name, which the audience handler turns
    /// back into a value with Enum.Parse. Each label comes from SurveyRules.AudienceWord.
    /// </summary>
    static readonly IReadOnlyList<(string Id, string Label)> AudienceOptions =
        Enum.GetValues<SurveyAudience>().Select(a => (a.ToString(), SurveyRules.AudienceWord(a))).ToList();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The survey branch ends with a return, so a survey never shows the sending controls below
        // it.
        if (SurveyRules.IsSurvey(Ed.Body))
        {
            // The handlers build their new values from sv, the result of SurveyRules.Clean, and
            // not from the raw Ed.Body.Survey. The saved survey is therefore this cleaned record
            // with one field replaced.
            var sv = SurveyRules.Clean(Ed.Body.Survey);
            // The two branches use separate sequence ranges, 0 to 58 and 59 to 168. This keeps the
            // renderer's diff from matching elements across the survey and sending layouts.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fd-setg");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fd-setr");
            builder.AddMarkupContent(4, "<span class=\"fd-setl\">Sent to</span>\r\n            ");
            builder.OpenComponent<FdSeg>(5);
            builder.AddComponentParameter(6, "Label", "Sent to");
            builder.AddComponentParameter(7, "Options", AudienceOptions);
            builder.AddComponentParameter(8, "Value", sv.To.ToString());
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this,
                v => Change(() => Ed.SetSurvey(sv with { To = Enum.Parse<SurveyAudience>(v) }))));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "\r\n            ");
            builder.AddMarkupContent(11, "<span class=\"fd-k\">Whoever sends it picks everyone, some teams, or named people.</span>");
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n        ");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "fd-setr");
            builder.AddMarkupContent(15, "<label class=\"fd-setl\" for=\"fd-sv-due\">Due</label>\r\n            ");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "fd-nrow");
            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "id", "fd-sv-due");
            builder.AddAttribute(20, "class", "fd-in fd-in-num");
            builder.AddAttribute(21, "type", "number");
            // The min and max values are browser hints only. Number rejects non-integers and
            // values below 1, but does not check the upper limit of 60.
            builder.AddAttribute(22, "min", 1);
            builder.AddAttribute(23, "max", 60);
            builder.AddAttribute(24, "value", sv.DueDays);
            builder.AddAttribute(25, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Number(e, d => sv with { DueDays = d })));
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n                ");
            builder.AddMarkupContent(27, "<span class=\"fd-k\">days after it is sent. It waits in each person's To do list until they answer it or it closes.</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n        ");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "fd-setr");
            builder.AddMarkupContent(31, "<label class=\"fd-setl\" for=\"fd-sv-rem\">A reminder goes</label>\r\n            ");
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "fd-nrow");
            builder.OpenElement(34, "input");
            builder.AddAttribute(35, "id", "fd-sv-rem");
            builder.AddAttribute(36, "class", "fd-in fd-in-num");
            builder.AddAttribute(37, "type", "number");
            builder.AddAttribute(38, "min", "0");
            // The maximum follows the due days, so a survey due in 7 days offers reminders from 0
            // to 6 days before. If the survey is due in 1 day, the range is 0 to 0.
            builder.AddAttribute(39, "max", sv.DueDays - 1);
            builder.AddAttribute(40, "value", sv.ReminderDays);
            builder.AddAttribute(41, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Number(e, d => sv with { ReminderDays = d }, true)));
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n                ");
            builder.AddMarkupContent(43, "<span class=\"fd-k\">days before it is due, to anyone who has not answered</span>");
            builder.CloseElement();
            builder.CloseElement();

            // The minimum answer count is shown only when privacy is not Named. This reads
            // Ed.Body.Settings directly, not the cleaned survey.
            if (Ed.Body.Settings.Privacy != SurveyPrivacy.Named)
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "fd-setr");
                builder.AddMarkupContent(46, "<label class=\"fd-setl\" for=\"fd-sv-least\">Answers can be read once</label>\r\n                ");
                builder.OpenElement(47, "span");
                builder.AddAttribute(48, "class", "fd-nrow");
                builder.OpenElement(49, "input");
                builder.AddAttribute(50, "id", "fd-sv-least");
                builder.AddAttribute(51, "class", "fd-in fd-in-num");
                builder.AddAttribute(52, "type", "number");
                // The hints allow 2 to 50, but Number only requires at least 1.
                builder.AddAttribute(53, "min", 2);
                builder.AddAttribute(54, "max", 50);
                builder.AddAttribute(55, "value", sv.Least);
                builder.AddAttribute(56, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => Number(e, d => sv with { Least = d })));
                builder.CloseElement();
                builder.AddMarkupContent(57, "\r\n                    ");
                builder.AddMarkupContent(58, "<span class=\"fd-k\">people have answered</span>");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            return;
        }

        // A non-survey form with no sending settings renders nothing at all.
        var s = Ed.Body.Sending;
        if (s is null) return;

        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "fd-setg");
        // The switch is given no parameters here.
        builder.OpenComponent<FdSendingSwitch>(61);
        builder.CloseComponent();
        builder.AddMarkupContent(62, "\r\n        ");

        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "fd-setr");
        builder.AddMarkupContent(65, "<label class=\"fd-setl\" for=\"fd-snd-life\">The link works for</label>\r\n            ");
        builder.OpenElement(66, "span");
        builder.AddAttribute(67, "class", "fd-nrow");
        builder.OpenElement(68, "input");
        builder.AddAttribute(69, "id", "fd-snd-life");
        builder.AddAttribute(70, "class", "fd-in fd-in-num");
        builder.AddAttribute(71, "type", "number");
        builder.AddAttribute(72, "min", "1");
        builder.AddAttribute(73, "max", "60");
        builder.AddAttribute(74, "value", s.LinkDays);
        builder.AddAttribute(75, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Days(e, d => s with { LinkDays = d })));
        builder.CloseElement();
        builder.AddMarkupContent(76, "\r\n                ");
        builder.AddMarkupContent(77, "<span class=\"fd-k\">days, and stops working once the form is submitted, sent again or revoked</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(78, "\r\n        ");

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "fd-setr");
        builder.AddMarkupContent(81, "<span class=\"fd-setl\">The code is sent by</span>\r\n            ");
        builder.OpenComponent<FdSeg>(82);
        builder.AddComponentParameter(83, "Label", "The code is sent by");
        builder.AddComponentParameter(84, "Options", CodeOptions);
        // Falls back to null when the stored code is not one of the two options, so no segment is
        // highlighted.
        builder.AddComponentParameter(85, "Value", CodeOptions.Any(o => o.Id == s.Code) ? s.Code : null);
        builder.AddComponentParameter(86, "ValueChanged", EventCallback.Factory.Create<string>(this,
            v => Change(() => Ed.SetSending(s with { Code = v }))));
        builder.CloseComponent();
        builder.AddMarkupContent(87, "\r\n            ");
        builder.AddMarkupContent(88, "<span class=\"fd-k\">To someone with both. Someone with only a mobile or only an email gets it that way.</span>");
        builder.CloseElement();
        builder.AddMarkupContent(89, "\r\n        ");

        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "fd-setr");
        builder.AddMarkupContent(92, "<label class=\"fd-setl\" for=\"fd-snd-priv\">Privacy notice</label>\r\n            ");
        builder.OpenElement(93, "textarea");
        builder.AddAttribute(94, "id", "fd-snd-priv");
        builder.AddAttribute(95, "class", "fd-ta");
        builder.AddAttribute(96, "value", s.Privacy);
        builder.AddAttribute(97, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Change(() => Ed.SetSending(s with { Privacy = e.Value?.ToString() ?? string.Empty }))));
        builder.CloseElement();
        builder.AddMarkupContent(98, "\r\n            ");
        builder.OpenComponent<DsGrammar>(99);
        // The grammar check reads the saved notice, so it reflects the text as of the last change
        // event.
        builder.AddComponentParameter(100, "Value", s.Privacy);
        builder.AddComponentParameter(101, "Label", "Privacy notice");
        builder.CloseComponent();
        builder.AddMarkupContent(102, "\r\n            ");
        builder.AddMarkupContent(103, "<span class=\"fd-k\">Shown before the form, on the candidate's page.</span>");
        builder.CloseElement();
        builder.AddMarkupContent(104, "\r\n        ");

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "fd-setr");
        builder.AddMarkupContent(107, "<label class=\"fd-setl\" for=\"fd-snd-keep\">A form nobody was hired from is deleted after</label>\r\n            ");
        builder.OpenElement(108, "span");
        builder.AddAttribute(109, "class", "fd-nrow");
        builder.OpenElement(110, "input");
        builder.AddAttribute(111, "id", "fd-snd-keep");
        builder.AddAttribute(112, "class", "fd-in fd-in-num");
        builder.AddAttribute(113, "type", "number");
        builder.AddAttribute(114, "min", "1");
        // Retention is checked by Days the same way as the link lifetime: it must be above zero,
        // and 3650 is only a browser hint.
        builder.AddAttribute(115, "max", "3650");
        builder.AddAttribute(116, "value", s.KeepDays);
        builder.AddAttribute(117, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => Days(e, d => s with { KeepDays = d })));
        builder.CloseElement();
        builder.AddMarkupContent(118, "\r\n                ");
        builder.AddMarkupContent(119, "<span class=\"fd-k\">days, with its documents</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(120, "\r\n        ");

        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "fd-setr");
        builder.AddMarkupContent(123, "<span class=\"fd-setl\">Who usually sends it</span>\r\n            ");
        builder.OpenComponent<FdChips>(124);
        builder.AddComponentParameter(125, "Label", "Who usually sends it");
        builder.AddComponentParameter(126, "Options", SenderOptions(s));
        builder.AddComponentParameter(127, "Selected", (IReadOnlyCollection<string>)s.Senders);
        builder.AddComponentParameter(128, "Toggle", EventCallback.Factory.Create<string>(this,
            name => ToggleSender(s, name)));
        builder.CloseComponent();
        builder.AddMarkupContent(129, "\r\n            ");
        builder.AddMarkupContent(130, "<span class=\"fd-k\">A note for whoever reads this design, not a permission. Who can send it is the Send forms outside the organisation permission, given to positions in Admin › Positions.</span>");
        builder.CloseElement();
        builder.AddMarkupContent(131, "\r\n        ");

        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "fd-setr");
        builder.AddMarkupContent(134, "<span class=\"fd-setl\">Messages</span>\r\n            ");
        builder.OpenElement(135, "div");
        builder.AddAttribute(136, "class", "fd-rows fd-rows-flush");
        // Each template renders as one row. The sequence numbers 137 to 168 repeat on every pass,
        // which is how the renderer expects a loop to be written.
        for (var i = 0; i < Ed.Body.Templates.Count; i++)
        {
            // Copies the loop counter so that each click handler captures its own index. A C#
            // for-loop variable is shared across iterations, so capturing i directly would leave
            // every handler holding Templates.Count.
            var at = i;
            var t = Ed.Body.Templates[at];
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "fd-row");

            builder.OpenElement(139, "button");
            builder.AddAttribute(140, "type", "button");
            builder.AddAttribute(141, "class", "fd-rmain");
            builder.AddAttribute(142, "title", "Edit message");
            builder.AddAttribute(143, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Ctx.Open(new FeOpenTemplate(at))));
            builder.OpenElement(144, "span");
            builder.AddAttribute(145, "class", "fd-rl");
            builder.AddContent(146, t.Name);
            builder.CloseElement();
            builder.AddMarkupContent(147, "\r\n                            ");
            builder.OpenElement(148, "span");
            builder.AddAttribute(149, "class", "fd-badges");
            builder.OpenComponent<DsStatusDot>(150);
            // Approved templates get the good tone and unapproved ones get warn.
            builder.AddComponentParameter(151, "Tone", t.Approved ? "good" : "warn");
            builder.AddComponentParameter(152, "Label", t.Approved ? "Approved" : "Not approved");
            builder.CloseComponent();
            builder.AddMarkupContent(153, "\r\n                                ");
            builder.OpenElement(154, "span");
            builder.AddAttribute(155, "class", "fd-k");
            builder.AddContent(156, t.Channel);
            builder.AddMarkupContent(157, " · ");
            // The text states whether the message goes out directly or is seen before it is sent.
            builder.AddContent(158, t.SendWithoutReview ? "sent without review" : "seen before it goes");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(159, "\r\n                        ");

            builder.OpenElement(160, "button");
            builder.AddAttribute(161, "type", "button");
            builder.AddAttribute(162, "class", "fd-ico");
            builder.AddAttribute(163, "title", "Edit message");
            builder.AddAttribute(164, "aria-label", "Edit " + t.Name);
            builder.AddAttribute(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Ctx.Open(new FeOpenTemplate(at))));
            builder.OpenComponent<DsStrokeIcon>(166);
            builder.AddComponentParameter(167, "Kind", "pencil");
            builder.AddComponentParameter(168, "Size", "14px");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Removes every occurrence of the name if it is present, and otherwise appends it at the end.
    /// For example, [A, B] toggled with A becomes [B], and toggled with C becomes [A, B, C].
    /// </summary>
    void ToggleSender(FormSendingDef s, string name)
    {
        var senders = s.Senders.Contains(name)
            ? s.Senders.Where(x => x != name).ToList()
            : [.. s.Senders, name];
        Change(() => Ed.SetSending(s with { Senders = senders }));
    }

    /// <summary>
    /// Parses the input and saves only positive numbers, or zero when zero is true. Empty text,
    /// non-numbers and negative values are dropped without calling SetSurvey or Ctx.Changed. The
    /// with delegate turns the accepted number into the replacement survey record.
    /// </summary>
    void Number(ChangeEventArgs e, Func<int, FormSurveyDef> with, bool zero = false)
    {
        if (int.TryParse(e.Value?.ToString(), out var n) && (n > 0 || (zero && n == 0))) Change(() => Ed.SetSurvey(with(n)));
    }

    /// <summary>
    /// Works the same way as Number but for sending settings, and never accepts zero.
    /// </summary>
    void Days(ChangeEventArgs e, Func<int, FormSendingDef> with)
    {
        if (int.TryParse(e.Value?.ToString(), out var n) && n > 0) Change(() => Ed.SetSending(with(n)));
    }

    /// <summary>
    /// Runs the edit before Ctx.Changed, so whatever reacts to Changed already sees the updated
    /// draft. Calling them in the other order would report a change that had not yet been applied.
    /// </summary>
    void Change(Action edit)
    {
        edit();
        Ctx.Changed();
    }
}
