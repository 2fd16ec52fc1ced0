/*
 * Renders the form designer's settings tab as a Blazor component that reads everything from the
 * draft editor held in Ctx and writes nothing of its own except one local flag. Each row appears
 * only when the form's kind allows it: system forms, surveys, held forms, induction starts and
 * quizzes each hide or show different rows. Every control edit builds a new settings or quiz
 * record with a `with` copy and passes it to Set or SetQuiz. Both of those go through Change,
 * which applies the edit to the editor and then calls Ctx.Changed. Restoring the shipped design
 * goes through the Ctx.Write callback, which wraps the API call.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Forms.Designs;
using Raldalio.Core.Forms;
using EvtaRel.UI.Forms.Designs.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Tabs;

/// <summary>Where the form stands, and what decides who gets it.</summary>
public class FeSettingsTab : ComponentBase {
    /// <summary>
    /// The same value is emitted as the PDF control's current value and compared against when it
    /// changes, so both sides cannot drift apart.
    /// </summary>
    private const string PdfTimeline = "timeline";
    private const string On = "on";

    /// <summary>
    /// Parent-supplied context; Ed holds the draft, Positions feeds the filer chips, Write is
    /// optional and Changed is the notification every edit ends with.
    /// </summary>
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;
    /// <summary>
    /// Used only by RestoreAsync.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Each Value string is what FdSeg hands back on change, so it must match the comparisons and
    /// parses in the callbacks below.
    /// </summary>
    private static readonly IReadOnlyList<(string Value, string Label)> PdfOptions =
        [("answers", "The answers"), ("timeline", "The answers and the timeline")];

    private static readonly IReadOnlyList<(string Value, string Label)> OnOff = [("on", "On"), ("off", "Off")];

    /// <summary>
    /// Built from every SurveyPrivacy member with its enum name as Value, so Enum.Parse in the
    /// privacy callback gets back the same member.
    /// </summary>
    private static readonly IReadOnlyList<(string Value, string Label)> PrivacyOptions =
        [.. Enum.GetValues<SurveyPrivacy>().Select(p => (p.ToString(), SurveyRules.PrivacyWord(p)))];

    /// <summary>
    /// These two values are not stored; "chosen" versus "everyone" is derived from _chosen and
    /// whether any position ids are set.
    /// </summary>
    private static readonly IReadOnlyList<(string Value, string Label)> FilerOptions =
        [("everyone", "Everyone"), ("chosen", "Chosen positions")];

    /// <summary>
    /// Lists the FormClientRule members in reverse of their declared order, each under its enum
    /// name so the client callback can parse it back.
    /// </summary>
    private static readonly IReadOnlyList<(string Value, string Label)> ClientOptions =
        [.. Enum.GetValues<FormClientRule>().Reverse()
            .Select(c => (c.ToString(), FormDesignWords.Client(c)))];

    /// <summary>
    /// Ed, S and IsSurvey are re-read on every access, so after Set replaces the settings the next
    /// render sees the new record.
    /// </summary>
    private FormDraftEditor Ed => Ctx.Ed;
    private FormSettingsDef S => Ed.Body.Settings;
    private bool IsSurvey => SurveyRules.IsSurvey(Ed.Body);

    /// <summary>
    /// Offers Staff, Client and NoLogin, plus Cadence only when the form already starts that way,
    /// so the control can still show the current value. For example, with S.Start as Cadence there
    /// are four options; with Staff there are three. Any other current start is not offered here.
    /// </summary>
    private IReadOnlyList<(string Value, string Label)> StartOptions => [.. new[]
    {
        FormStart.Staff, FormStart.Client, FormStart.NoLogin,
    }.Concat(S.Start == FormStart.Cadence ? new[] { S.Start } : [])
        .Select(s => (s.ToString(), FormDesignWords.Start(s)))];

    /// <summary>
    /// Ids are turned into strings for FdChips and parsed back with int.Parse in ToggleFiler.
    /// </summary>
    private IReadOnlyList<(string Value, string Label)> Positions =>
        [.. Ctx.Positions.Select(p => (p.Id.ToString(), p.Name))];

    /// <summary>
    /// The default arm covers Staff and any start value not listed above.
    /// </summary>
    private string StartNote => S.Start switch
    {
        FormStart.NoLogin => "Someone sends it from the app, and it is filled in on a public page with a code. "
            + "Set it up under Sending.",
        FormStart.Client => "Someone sends it to a staff member, and it arrives in their To do list to fill in.",
        FormStart.Survey => "Sent to many clients or staff at once. Each person answers in Raldalio, and the "
            + "answers are read together under Surveys. Set who it goes to under Sending.",
        FormStart.Agreement => "Done or confirmed from the client's service agreement, on Services. It is never "
            + "started under New form and never listed with filed forms.",
        FormStart.Cadence => "Opened for the staff member's manager when the review is due, from the start date: "
            + "30 and 60 days in, 14 days before the probation ends, then each anniversary. It is never "
            + "started under New form.",
        FormStart.Induction => "Started for a new staff member from their HR tab, with their buddy. Each "
            + "week opens on its own day and goes through the steps on its own. It is never started under "
            + "New form.",
        _ => "Staff start it themselves under New form.",
    };

    /// <summary>
    /// Sequence numbers are constants fixed to each place in the tree, including inside the
    /// conditional blocks, which lets the renderer match elements across renders when rows appear
    /// or vanish.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder) {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fd-setg");
        // System forms cannot be renamed, so the name row is left out for them.
        if (!Ed.IsSystemForm) {
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "fd-setr");
            __builder.AddMarkupContent(4, "<label class=\"fd-setl\" for=\"fd-set-name\">Name</label>\r\n            ");
            __builder.OpenElement(5, "input");
            __builder.AddAttribute(6, "id", "fd-set-name");
            __builder.AddAttribute(7, "class", "fd-in fd-in-mid");
            __builder.AddAttribute(8, "maxlength", "120");
            __builder.AddAttribute(9, "value", Ed.Name);
            // onchange fires when the input commits rather than on each keystroke; a null value
            // becomes an empty string before Rename.
            __builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (e) => {
                Change(() => Ed.Rename(e.Value?.ToString() ?? string.Empty));
            }
            ));
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n            ");
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "fd-k");
            __builder.AddContent(14, IsSurvey
            ? "What the survey is called in the list, under Surveys and on the pop-up each person answers."
            : "What the form is called under New form, in the list and on every filed form.");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "fd-setr");
        __builder.OpenElement(17, "span");
        __builder.AddAttribute(18, "class", "fd-badges");
        __builder.AddMarkupContent(19, "<span class=\"fd-setl\">How it is started</span>");
        // The System badge takes precedence; a survey badge shows only on a form that is not a
        // system form.
        if (Ed.IsSystemForm) __builder.AddMarkupContent(20, "<span class=\"fd-bdg\" data-t=\"fixed\">System</span>");
        else if (IsSurvey) __builder.AddMarkupContent(21, "<span class=\"fd-bdg\" data-t=\"fixed\">Survey</span>");
        __builder.CloseElement();
        // System forms and surveys show their start as plain text; only other forms get the
        // selector.
        if (Ed.IsSystemForm || IsSurvey) {
            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "fd-cv");
            __builder.AddContent(24, FormDesignWords.Start(S.Start));
            __builder.CloseElement();
        } else {
            __builder.OpenComponent<FdSeg>(25);
            __builder.AddComponentParameter(26, "Label", (object)"How it is started");
            __builder.AddComponentParameter(27, "Options", StartOptions);
            __builder.AddComponentParameter(28, "Value", S.Start.ToString());
            // v is an enum name taken from StartOptions, so Enum.Parse maps it straight back to a
            // FormStart.
            __builder.AddComponentParameter(29, "ValueChanged", EventCallback.Factory.Create(this, (string v) => {
                Set(S with {
                    Start = Enum.Parse<FormStart>(v)
                }
                );
            }
            ));
            __builder.CloseComponent();
        }

        __builder.OpenElement(30, "span");
        __builder.AddAttribute(31, "class", "fd-k");
        __builder.AddContent(32, StartNote);
        __builder.CloseElement();
        __builder.CloseElement();
        // The privacy row exists only for surveys, and its note follows the current privacy value.
        if (IsSurvey) {
            __builder.OpenElement(33, "div");
            __builder.AddAttribute(34, "class", "fd-setr");
            __builder.AddMarkupContent(35, "<span class=\"fd-setl\">Who knows who answered</span>\r\n            ");
            __builder.OpenComponent<FdSeg>(36);
            __builder.AddComponentParameter(37, "Label", (object)"Who knows who answered");
            __builder.AddComponentParameter(38, "Options", PrivacyOptions);
            __builder.AddComponentParameter(39, "Value", S.Privacy.ToString());
            __builder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create(this, (string v) => {
                Set(S with {
                    Privacy = Enum.Parse<SurveyPrivacy>(v)
                }
                );
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(41, "\r\n            ");
            __builder.OpenElement(42, "span");
            __builder.AddAttribute(43, "class", "fd-k");
            __builder.AddContent(44, SurveyRules.PrivacyNote(S.Privacy));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Static row for held forms; it has no control and changes nothing.
        if (Ed.IsHeld) {
            __builder.AddMarkupContent(45, "<div class=\"fd-setr\"><span class=\"fd-badges\"><span class=\"fd-setl\">Publishing an agreement needs</span><span class=\"fd-bdg\" data-t=\"fixed\">System</span></span>\r\n            " +
                "<span class=\"fd-cv\">One done or confirmed in the last 30 days</span>\r\n            " +
                "<span class=\"fd-k\">Without one, the agreement's Publish says so and offers to do it, or "
                + "confirm it, in place.</span></div>");
        }

        // Surveys have no PDF row. PdfIncludesTimeline true is shown as "timeline" and anything
        // else as "answers"; choosing back sets the flag from a plain string comparison.
        if (!IsSurvey) {
            __builder.OpenElement(46, "div");
            __builder.AddAttribute(47, "class", "fd-setr");
            __builder.AddMarkupContent(48, "<span class=\"fd-setl\">PDF copy</span>\r\n        ");
            __builder.OpenComponent<FdSeg>(49);
            __builder.AddComponentParameter(50, "Label", (object)"PDF copy");
            __builder.AddComponentParameter(51, "Options", PdfOptions);
            __builder.AddComponentParameter(52, "Value", S.PdfIncludesTimeline ? PdfTimeline : "answers");
            __builder.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create(this, (string v) => {
                Set(S with {
                    PdfIncludesTimeline = v == PdfTimeline
                }
                );
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(54, "\r\n        ");
            __builder.AddMarkupContent(55, "<span class=\"fd-k\">Export to PDF is on every filed form. It prints the "
            + "version it was filed on, leaves out any section the reader cannot see, and names who exported "
            + "it and when.</span>");
            __builder.CloseElement();
        }

        // The pattern both checks that Ctx.Write is set and captures it as write, which the click
        // handler then passes to RestoreAsync.
        if (Ed.CanRestoreShipped
            && Ctx.Write is { } write) {
            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "class", "fd-setr");
            __builder.AddMarkupContent(58, "<span class=\"fd-setl\">Shipped design</span>\r\n            ");
            __builder.OpenElement(59, "span");
            __builder.OpenElement(60, "button");
            __builder.AddAttribute(61, "type", "button");
            __builder.AddAttribute(62, "class", "fd-btn");
            // The button is disabled while the draft has unsaved changes, and the note beside it
            // says so.
            __builder.AddAttribute(63, "disabled", Ed.IsDirty);
            __builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RestoreAsync(write)));
            __builder.AddContent(65, "Restore the shipped design");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(66, "\r\n            ");
            __builder.OpenElement(67, "span");
            __builder.AddAttribute(68, "class", "fd-k");
            __builder.AddContent(69, Ed.IsDirty
            ? "Save or undo your changes first."
            : "Puts the design Raldalio ships back as your draft. What is published stays until you publish "
            + "it. Questions already answered are kept, taken off new forms.");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // The cancellation, filer, client and quiz rows all sit inside this block, so none of them
        // show for held forms, surveys or induction starts.
        if (!Ed.IsHeld && !IsSurvey && S.Start != FormStart.Induction) {
            __builder.OpenElement(70, "div");
            __builder.AddAttribute(71, "class", "fd-setr");
            __builder.AddMarkupContent(72, "<span class=\"fd-setl\">Cancellation</span>\r\n        ");
            __builder.OpenComponent<FdSeg>(73);
            __builder.AddComponentParameter(74, "Label", (object)"Cancellation");
            __builder.AddComponentParameter(75, "Options", OnOff);
            // Maps the Cancellation flag to the OnOff values; the callback sets it true only when
            // "on" comes back.
            __builder.AddComponentParameter(76, "Value", S.Cancellation ? On : "off");
            __builder.AddComponentParameter(77, "ValueChanged", EventCallback.Factory.Create(this, (string v) => {
                Set(S with {
                    Cancellation = v == On
                }
                );
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(78, "\r\n        ");
            __builder.OpenElement(79, "span");
            __builder.AddAttribute(80, "class", "fd-k");
            __builder.AddContent(81, S.Cancellation
            ? "The author can withdraw it before any decision, and ask to cancel it once it is closed."
            : "Nobody can withdraw or cancel this form once it is filed.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(82, "\r\n    ");
            __builder.OpenElement(83, "div");
            __builder.AddAttribute(84, "class", "fd-setr");
            __builder.AddMarkupContent(85, "<span class=\"fd-setl\">Who may file it</span>\r\n        ");
            __builder.OpenComponent<FdSeg>(86);
            __builder.AddComponentParameter(87, "Label", (object)"Who may file it");
            __builder.AddComponentParameter(88, "Options", FilerOptions);
            // Checking _chosen lets the picker stay on "chosen" before any position is picked; an
            // empty id list alone would flip it back to "everyone".
            __builder.AddComponentParameter(89, "Value", _chosen || S.FiledByPositionIds.Count > 0 ? "chosen" : "everyone");
            __builder.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create(this, (string v) => {
                SetFiler(v);
            }
            ));
            __builder.CloseComponent();
            // Same condition as the selector value, so the chips show exactly when "chosen" is
            // selected.
            if (_chosen || S.FiledByPositionIds.Count > 0) {
                __builder.OpenComponent<FdChips>(91);
                __builder.AddComponentParameter(92, "Label", (object)"Positions that may file it");
                __builder.AddComponentParameter(93, "Options", Positions);
                __builder.AddComponentParameter(94, "Selected", S.FiledByPositionIds.Select(i => i.ToString()).ToList());
                __builder.AddComponentParameter(95, "Toggle", EventCallback.Factory.Create(this, (string id) => {
                    ToggleFiler(id);
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(96, "\r\n            ");
                __builder.OpenElement(97, "span");
                __builder.AddAttribute(98, "class", "fd-k");
                __builder.AddContent(99, "Only the positions you choose see it under New form.");
                // Appended when "chosen" is on but no position is picked yet, since an empty list
                // leaves the form open to everyone.
                __builder.AddContent(100, S.FiledByPositionIds.Count == 0 ? " Choose at least one, or everyone can." : "");
                __builder.CloseElement();
            } else {
                __builder.AddMarkupContent(101, "<span class=\"fd-k\">Every staff member sees it under New form.</span>");
            }

            __builder.CloseElement();
            __builder.AddMarkupContent(102, "\r\n    ");
            __builder.OpenElement(103, "div");
            __builder.AddAttribute(104, "class", "fd-setr");
            __builder.AddMarkupContent(105, "<span class=\"fd-setl\">About a client</span>\r\n        ");
            __builder.OpenComponent<FdSeg>(106);
            __builder.AddComponentParameter(107, "Label", (object)"About a client");
            __builder.AddComponentParameter(108, "Options", ClientOptions);
            __builder.AddComponentParameter(109, "Value", S.Client.ToString());
            __builder.AddComponentParameter(110, "ValueChanged", EventCallback.Factory.Create(this, (string v) => {
                Set(S with {
                    Client = Enum.Parse<FormClientRule>(v)
                }
                );
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(111, "\r\n        ");
            __builder.OpenElement(112, "span");
            __builder.AddAttribute(113, "class", "fd-k");
            __builder.AddContent(114, S.Client == FormClientRule.Never
            ? "No client field, and nothing shows on a client's profile."
            : "The form asks which client it is about.");
            __builder.CloseElement();
            __builder.CloseElement();
            // The profile row is shown only when the form can have a client.
            if (S.Client != FormClientRule.Never) {
                __builder.OpenElement(115, "div");
                __builder.AddAttribute(116, "class", "fd-setr");
                __builder.AddMarkupContent(117, "<span class=\"fd-setl\">On the client's profile</span>\r\n            ");
                __builder.OpenComponent<FdSeg>(118);
                __builder.AddComponentParameter(119, "Label", (object)"On the client's profile");
                __builder.AddComponentParameter(120, "Options", OnOff);
                __builder.AddComponentParameter(121, "Value", S.OnClientProfile ? On : "off");
                __builder.AddComponentParameter(122, "ValueChanged", EventCallback.Factory.Create(this, (string v) => {
                    Set(S with {
                        OnClientProfile = v == On
                    }
                    );
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(123, "\r\n            ");
                __builder.OpenElement(124, "span");
                __builder.AddAttribute(125, "class", "fd-k");
                __builder.AddContent(126, S.OnClientProfile
                ? "Filed forms show on the client's Forms tab, to readers who may open them."
                : "Filed forms stay in the Forms centre only.");
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // The pass mark, attempts and due rows appear only when FormQuiz.IsQuiz says the body
            // is a quiz.
            if (FormQuiz.IsQuiz(Ed.Body)) {
                __builder.OpenElement(127, "div");
                __builder.AddAttribute(128, "class", "fd-setr");
                __builder.AddMarkupContent(129, "<label class=\"fd-setl\" for=\"fd-set-pass\">Pass mark</label>\r\n            ");
                __builder.OpenElement(130, "span");
                __builder.AddAttribute(131, "class", "fd-affix");
                __builder.OpenElement(132, "input");
                __builder.AddAttribute(133, "id", "fd-set-pass");
                __builder.AddAttribute(134, "class", "fd-in fd-in-short");
                __builder.AddAttribute(135, "inputmode", "numeric");
                __builder.AddAttribute(136, "value", Q.PassMark);
                __builder.AddAttribute(137, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (e) => {
                    // Int gives 0 for text that is not a whole number, then the clamp keeps 0 to
                    // 100: "150" becomes 100, "-5" becomes 0, "abc" becomes 0.
                    SetQuiz(Q with {
                        PassMark = Math.Clamp(Int(e), 0, 100)
                    }
                    );
                }
                ));
                __builder.CloseElement();
                __builder.AddMarkupContent(138, "<span class=\"fd-k\">%</span>");
                __builder.CloseElement();
                __builder.AddMarkupContent(139, "\r\n            ");
                __builder.AddMarkupContent(140, "<span class=\"fd-k\">Questions right first time, over all of them. Below it, "
            + "they take it again while an attempt is left.</span>");
                __builder.CloseElement();
                __builder.AddMarkupContent(141, "\r\n        ");
                __builder.OpenElement(142, "div");
                __builder.AddAttribute(143, "class", "fd-setr");
                __builder.AddMarkupContent(144, "<label class=\"fd-setl\" for=\"fd-set-att\">Attempts allowed</label>\r\n            ");
                __builder.OpenElement(145, "input");
                __builder.AddAttribute(146, "id", "fd-set-att");
                __builder.AddAttribute(147, "class", "fd-in fd-in-short");
                __builder.AddAttribute(148, "inputmode", "numeric");
                __builder.AddAttribute(149, "placeholder", "No limit");
                // Zero is shown as an empty box so the "No limit" placeholder appears; the object
                // cast lets the conditional carry null.
                __builder.AddAttribute(150, "value", Q.Attempts > 0 ? (object)Q.Attempts : null);
                __builder.AddAttribute(151, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (e) => {
                    // Negative entries become 0, which the note below treats as no limit: "3"
                    // gives three attempts, "-2" or "x" gives unlimited.
                    SetQuiz(Q with {
                        Attempts = Math.Max(0, Int(e))
                    }
                    );
                }
                ));
                __builder.CloseElement();
                __builder.AddMarkupContent(152, "\r\n            ");
                __builder.OpenElement(153, "span");
                __builder.AddAttribute(154, "class", "fd-k");
                // With Attempts at 3 this reads "After 3 it is sent as it stands…"; at 0 it shows
                // the retry-until-pass note.
                __builder.AddContent(155, Q.Attempts > 0
                ? $"After {Q.Attempts} it is sent as it stands, and the manager may send it back."
                : "They can take it again until they pass.");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(156, "\r\n        ");
                __builder.OpenElement(157, "div");
                __builder.AddAttribute(158, "class", "fd-setr");
                __builder.AddMarkupContent(159, "<label class=\"fd-setl\" for=\"fd-set-due\">Due</label>\r\n            ");
                __builder.OpenElement(160, "span");
                __builder.AddAttribute(161, "class", "fd-affix");
                __builder.OpenElement(162, "input");
                __builder.AddAttribute(163, "id", "fd-set-due");
                __builder.AddAttribute(164, "class", "fd-in fd-in-short");
                __builder.AddAttribute(165, "inputmode", "numeric");
                __builder.AddAttribute(166, "placeholder", "None");
                // As with attempts, 0 renders empty so the "None" placeholder shows.
                __builder.AddAttribute(167, "value", Q.DueDays > 0 ? (object)Q.DueDays : null);
                __builder.AddAttribute(168, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (e) => {
                    // Negative or unparsable entries become 0.
                    SetQuiz(Q with {
                        DueDays = Math.Max(0, Int(e))
                    }
                    );
                }
                ));
                __builder.CloseElement();
                __builder.AddMarkupContent(169, "<span class=\"fd-k\">days after the start date</span>");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        __builder.CloseElement();
    }

    /// <summary>
    /// When the body has no quiz yet, a fresh FormQuizDef(80, 0, 0) is used so the inputs have
    /// values; nothing is written until an input changes and SetQuiz stores the edited copy.
    /// </summary>
    private FormQuizDef Q => Ed.Body.Quiz ?? new FormQuizDef(80, 0, 0);

    private void SetQuiz(FormQuizDef q) => Change(() => Ed.SetQuiz(q));

    /// <summary>
    /// Null, empty or non-integer text gives 0: "12" gives 12, "3.5" gives 0, "" gives 0.
    /// </summary>
    private static int Int(ChangeEventArgs e) => int.TryParse(e.Value?.ToString(), out var v) ? v : 0;

    /// <summary>
    /// Lives only in this component, is never saved and starts false; after a reload the "chosen"
    /// state comes back only if position ids are stored.
    /// </summary>
    private bool _chosen;

    /// <summary>
    /// Picking "everyone" clears both the ids and the label. Picking "chosen" only sets the flag,
    /// and the re-render after the event shows the chips.
    /// </summary>
    private void SetFiler(string v) {
        _chosen = v == "chosen";
        if (!_chosen) Set(S with { FiledByPositionIds = [], FiledByLabel = null });
    }

    /// <summary>
    /// Removes the id if present, otherwise appends it, then rebuilds the label from names in list
    /// order, skipping ids with no matching position. For example, ids [3] with id "5" toggled give
    /// [3, 5] and the label "A, B" for their names; toggling "3" on [3] gives [] and a null label.
    /// </summary>
    private void ToggleFiler(string id) {
        int n = int.Parse(id);
        var next = S.FiledByPositionIds.Contains(n)
            ? S.FiledByPositionIds.Where(x => x != n).ToList()
            : [.. S.FiledByPositionIds, n];
        // OfType<string> drops the nulls left by ids whose position is not in Ctx.Positions.
        var names = next.Select(i => Ctx.Positions.FirstOrDefault(p => p.Id == i)?.Name).OfType<string>();
        Set(S with { FiledByPositionIds = next, FiledByLabel = next.Count == 0 ? null : string.Join(", ", names) });
    }

    /// <summary>
    /// Every settings edit goes through here, so the editor and the parent's notification always
    /// see the whole new record.
    /// </summary>
    private void Set(FormSettingsDef s) => Change(() => Ed.SetSettings(s));

    /// <summary>
    /// write is handed a function rather than a finished task, so it decides when the restore call
    /// runs; Ctx.Changed fires only when write returns true.
    /// </summary>
    private async Task RestoreAsync(Func<Func<Task<FormSaveResultDto>>, Task<bool>> write) {
        if (await write(() => Api.RestoreShippedFormAsync(Ed.Key))) Ctx.Changed();
    }

    /// <summary>
    /// The edit runs first and the notification second, so whatever Ctx.Changed triggers already
    /// sees the changed draft.
    /// </summary>
    private void Change(Action edit) { edit(); Ctx.Changed(); }
}
