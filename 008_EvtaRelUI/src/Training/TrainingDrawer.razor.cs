/*
 * Renders a training slide-over panel by hand in BuildRenderTree. Every render emits a wrapper
 * with a scrim, a dialog panel and a delete confirmation; the panel's head, body and foot are
 * filled only as the private fields allow. The body switches on _mode: person mode lists one staff
 * member's records grouped by type, record mode shows one record inside a file drop, and attach or
 * any other case shows certificate reading inside a drop. Buttons route clicks to handlers such as
 * StartRecord, OpenRecord, Back, SaveAsync and DeleteAsync, which change those fields and so the
 * next render. OnInitialized registers with the Editors tracker, OnAfterRenderAsync keeps focus in
 * step with Open after every render, and Dispose releases both.
 */
using Raldalio.Application.DTOs.Training;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Training;

/// <summary>
/// Slide-over for training: a staff member's records by group, one record,
/// or certificates to attach.
/// </summary>
public partial class TrainingDrawer : ComponentBase, IDisposable
{
    const int ReadAtOnce = 3;

    /// <summary>
    /// 20 × 1024 × 1024 = 20,971,520 bytes; the L suffix makes the product a long from the first
    /// factor.
    /// </summary>
    const long MaxBytes = 20L * 1024 * 1024;

    // Which of these three this is, the mode says: 0 is Person,
    // 2 is Attach, and a record opens as 1 (Record).

    bool _wasOpen;
    /// <summary>
    /// All branching in the render, in head, body and foot alike, reads this field and not the Mode
    /// parameter.
    /// </summary>
    TrainingDrawerMode _mode;
    int? _recordId;

    /// <summary>
    /// _person is the staff member whose groups person mode lists; _back, when set outside person
    /// mode, puts a back button in the head labelled with PersonName of that id, and it is hidden
    /// in person mode even when set.
    /// </summary>
    int? _person, _back, _onePerson;
    int? _courseId;
    DateTime? _date, _finDate;

    PendingFile _recFile;
    TrainingCertificateReadDto _recRead;

    bool _recDateRead;

    TrainingCertificateReadDto _oneRead;
    PendingFile _oneReadOf;

    bool _oneNew;

    int? _oneMeanId;

    string _oneMeanAnswer;

    string _oneTag;

    TrainingType? _type;
    bool _hand;
    int _formRead;
    bool _dateRead;
    DateTime? _dropDate;
    /// <summary>
    /// While non-null, the foot shows this message under the title "Nothing was saved".
    /// </summary>
    string _failure;
    /// <summary>
    /// _saving disables the save button and changes its label to "Saving…"; _confirmDelete opens
    /// the DsConfirm built at the end of the render.
    /// </summary>
    bool _saving, _confirmDelete;

    /// <summary>
    /// While set, the certificate drop in record mode is disabled.
    /// </summary>
    bool _correcting;
    int? _fixCourseId;
    DateTime? _fixStart, _fixFinish;

    /// <summary>
    /// Handle returned by Editors.Track in OnInitialized and disposed in Dispose.
    /// </summary>
    System.IDisposable _tracked;
    /// <summary>
    /// Compared with what Typing() returns now; while this is null, HoldsTyping is false.
    /// </summary>
    string _openedAs;

    /// <summary>
    /// Filled by the element reference capture on the panel and handed to the focus helper after
    /// each render.
    /// </summary>
    ElementReference _panel;
    /// <summary>
    /// Created on the first OnAfterRenderAsync, not in OnInitialized.
    /// </summary>
    DrawerFocus _focus;

    IReadOnlyList<TrainingPersonDto> _personItemsOf;
    IReadOnlyList<TrainingCourseDto> _courseItemsOf;
    IReadOnlyList<TrainingClientDto> _clientItemsOf;

    // ----- Parameters -----

    [Parameter] public bool Open { get; set; }
    /// <summary>
    /// Defaults to person mode when the parent passes none.
    /// </summary>
    [Parameter] public TrainingDrawerMode Mode { get; set; } = TrainingDrawerMode.Person;

    /// <summary>Record mode: which record.</summary>
    [Parameter] public TrainingRecordDto Record { get; set; }

    /// <summary>Person mode: which person they are recording.</summary>
    [Parameter] public int? PersonId { get; set; }

    [Parameter] public int? CourseId { get; set; }

    [Parameter] public int? FixedUserId { get; set; }
    [Parameter] public string FixedName { get; set; }

    [Parameter] public PendingFile InitialFile { get; set; }

    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<string> OnSaved { get; set; }

    // ----- Derived -----

    /// <summary>
    /// Today in New Zealand time and not the server's. Read per use rather
    /// than once, so a drawer left open over midnight does not work from
    /// yesterday.
    /// </summary>
    static DateTime Today => NzClock.Today;

    /// <summary>
    /// True only while the drawer is open outside person mode and Typing() now differs from
    /// _openedAs; with _openedAs null it is false whatever has been typed. The tracker lambda in
    /// OnInitialized evaluates this on each call, so it follows the live state.
    /// </summary>
    bool HoldsTyping => Open && _mode != TrainingDrawerMode.Person
        && _openedAs != null && Typing() != _openedAs;

    /// <summary>
    /// Read once in OnInitialized; when no WindowLifetime cascades, the tracker gets the default
    /// value of Closed's type instead.
    /// </summary>
    [CascadingParameter] public WindowLifetime Lifetime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literal constants tied to each source position, because Blazor's
        // diff matches frames by them; reuse of a number inside a loop, as in the group and row
        // loops, is expected, while computed numbers would break the diff. Gaps in the numbering
        // are harmless.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap");
        // Rendered as "1" or "0"; the wrapper, scrim and head stay in the DOM while closed, so
        // closing keeps those elements in place.
        builder.AddAttribute(2, "data-open", Open ? "1" : "0");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "dscrim");
        // A click on the scrim outside the panel closes the drawer through the same Close handler
        // as the ✕ button.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "drw");
        builder.AddAttribute(9, "role", "dialog");
        builder.AddAttribute(10, "aria-modal", "true");
        builder.AddAttribute(11, "aria-label", Title);
        builder.AddAttribute(12, "tabindex", "-1");
        // Blazor writes a true bool as a bare attribute and omits a false one, so only the closed
        // panel carries inert and its controls cannot take focus or clicks.
        builder.AddAttribute(13, "inert", !Open);
        builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        // Keys handled by the panel stop here and do not reach key handlers on outer elements.
        builder.AddEventStopPropagationAttribute(15, "onkeydown", true);
        builder.AddElementReferenceCapture(16, value => _panel = value);

        // ----- Head -----
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "dhead");
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, "class", "dhead-t");
        if (_back is int back && _mode != TrainingDrawerMode.Person)
        {
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "dlink tr-back");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Back()));
            builder.AddMarkupContent(25, "‹ ");
            builder.AddContent(26, PersonName(back));
            builder.CloseElement();
        }
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "dhead-k");
        builder.AddContent(29, Eyebrow);
        builder.CloseElement();
        builder.OpenElement(31, "span");
        builder.AddAttribute(32, "class", "dhead-n");
        builder.AddContent(33, Title);
        builder.CloseElement();
        // Sub renders only when non-empty; null and "" both skip the span.
        if (Sub is { Length: > 0 } sub)
        {
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "dhead-s");
            builder.AddContent(36, sub);
            builder.CloseElement();
        }
        // The id badge follows the mode: the staff member's id in person mode, the record's id in
        // record mode, and none in attach mode or when the id is missing.
        if (Open && _mode == TrainingDrawerMode.Person && _person is int headId)
        {
            builder.OpenComponent<DsRecordId>(37);
            builder.AddComponentParameter(38, "Kind", "Staff member");
            builder.AddComponentParameter(39, "Id", headId);
            builder.CloseComponent();
        }
        else if (Open && _mode == TrainingDrawerMode.Record && _record is { } shownRecord)
        {
            builder.OpenComponent<DsRecordId>(40);
            builder.AddComponentParameter(41, "Kind", "Training record");
            builder.AddComponentParameter(42, "Id", shownRecord.Id);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Only viewers who may change data get the "Record training" button, which hands the shown
        // person's id to StartRecord.
        if (Open && _mode == TrainingDrawerMode.Person && _person is int actId && Viewer.CanChange)
        {
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "class", "dsave tr-headact");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartRecord(actId)));
            builder.AddContent(47, "Record training");
            builder.CloseElement();
        }

        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "class", "dhead-x");
        builder.AddAttribute(50, "type", "button");
        builder.AddAttribute(51, "title", "Close");
        builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddMarkupContent(53, "✕");
        builder.CloseElement();
        builder.CloseElement();

        // The body and foot are built only while open; a closed drawer keeps just the wrapper,
        // scrim and head.
        if (Open)
        {
            // ----- Body -----
            switch (_mode)
            {
                // The guard sends person mode with no _person to the default branch instead.
                case TrainingDrawerMode.Person when _person is int personId:
                {
                    // Filtered once into a list so NewestAid, NextLevel and every InGroup call
                    // work from the same records of this person.
                    var mine = Records.Where(r => r.UserId == personId).ToList();
                    var newestAid = TrainingWords.NewestAid(mine);
                    var nextLevel = TrainingWords.NextLevel(mine, Courses);

                    builder.OpenElement(54, "div");
                    builder.AddAttribute(55, "class", "dbody tr-body");
                    foreach (var type in TrainingWords.Types)
                    {
                        var group = TrainingWords.InGroup(mine, type);
                        // Only the qualification group carries a next-level prompt; every other
                        // group gets null here.
                        var next = type == TrainingType.Qualification ? nextLevel : null;

                        builder.OpenElement(56, "div");
                        builder.AddAttribute(57, "class", "tr-group");
                        builder.OpenElement(58, "div");
                        builder.AddAttribute(59, "class", "dgroup");
                        builder.OpenElement(60, "span");
                        builder.AddContent(61, TrainingWords.GroupTitle(type, false));
                        builder.CloseElement();
                        builder.OpenElement(63, "span");
                        // Formatted with N0, so 1234 shows as "1,234" in an English culture, and
                        // an empty group shows no number rather than "0".
                        builder.AddContent(64, group.Count > 0 ? group.Count.ToString("N0") : string.Empty);
                        builder.CloseElement();
                        builder.CloseElement();

                        // A group shows "None recorded" only when it has no rows and no next level
                        // to offer.
                        if (group.Count == 0 && next is null)
                        {
                            builder.AddMarkupContent(65, "<span class=\"dhint\">None recorded</span>");
                        }
                        else
                        {
                            builder.OpenElement(66, "div");
                            builder.AddAttribute(67, "class", "tp-list");
                            // The next-level row comes before the recorded rows and only for
                            // viewers who may change data; clicking it passes the person and the
                            // level's first tuple item to RecordLevel.
                            if (next is { } level && Viewer.CanChange)
                            {
                                builder.OpenElement(68, "button");
                                builder.AddAttribute(69, "type", "button");
                                builder.AddAttribute(70, "class", "tp-row");
                                builder.AddAttribute(71, "data-p", "1");
                                builder.AddAttribute(72, "data-next", "1");
                                builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RecordLevel(personId, level.Item1)));
                                builder.OpenElement(74, "span");
                                builder.AddAttribute(75, "class", "tp-t");
                                builder.OpenElement(76, "span");
                                builder.AddAttribute(77, "class", "tp-n");
                                builder.AddContent(78, "Level ");
                                builder.AddContent(79, level.Item1.Level);
                                builder.CloseElement();
                                builder.AddMarkupContent(81, "<span class=\"tp-s\">Not started</span>");
                                builder.OpenElement(82, "span");
                                builder.AddAttribute(83, "class", "dlink tr-cta");
                                builder.AddContent(84, "Record Level ");
                                builder.AddContent(85, level.Item1.Level);
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            foreach (var row in group)
                            {
                                // Each row's status is computed against newestAid taken from all
                                // of this person's records, not just this group.
                                var status = TrainingWords.Status(row, newestAid, null);
                                builder.OpenElement(86, "button");
                                builder.AddAttribute(87, "type", "button");
                                builder.AddAttribute(88, "class", "tp-row");
                                builder.AddAttribute(89, "data-p", "1");
                                // Each foreach iteration has its own row variable, so every
                                // button's lambda opens its own record.
                                builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRecord(row)));
                                builder.OpenElement(91, "span");
                                builder.AddAttribute(92, "class", "tp-t");
                                builder.OpenElement(93, "span");
                                builder.AddAttribute(94, "class", "tp-n");
                                builder.AddContent(95, TrainingWords.RowName(row));
                                builder.CloseElement();
                                builder.OpenComponent<DsStatusDot>(97);
                                builder.AddComponentParameter(98, "Tone", status.Tone);
                                builder.AddComponentParameter(99, "Label", status.Word);
                                builder.CloseComponent();
                                builder.OpenElement(101, "span");
                                builder.AddAttribute(102, "class", "tp-s");
                                builder.AddContent(103, WithClient(row, status.Line));
                                builder.CloseElement();
                                builder.CloseElement();
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    break;
                }

                // Record mode without a loaded _record falls through to the default branch.
                case TrainingDrawerMode.Record when _record is { } current:
                {
                    builder.OpenComponent<RecordOpen>(104);
                    builder.AddComponentParameter(105, "Kind", "Staff member");
                    builder.AddComponentParameter(106, "Id", current.UserId);
                    builder.CloseComponent();
                    builder.OpenComponent<DsFileDrop>(108);
                    builder.AddComponentParameter(109, "Class", "dbody tr-body");
                    // Dropping is off for viewers without change rights and while _correcting is
                    // set.
                    builder.AddComponentParameter(110, "Enabled", Viewer.CanChange && !_correcting);
                    builder.AddComponentParameter(111, "data-drop-line", "Drop to attach the certificate");
                    // The inner content is passed as a RenderFragment under ChildContent, so
                    // StepsView renders inside the drop area with the current record.
                    builder.AddAttribute(112, "ChildContent", (RenderFragment)(inner => StepsView(inner, current)));
                    builder.CloseComponent();
                    break;
                }

                case TrainingDrawerMode.Attach:
                {
                    // Plans() is called once per render and that same list is captured for the
                    // child content.
                    var plans = Plans();
                    // Unlike the other drops, no Enabled is passed here, so this one uses
                    // DsFileDrop's own default.
                    builder.OpenComponent<DsFileDrop>(271);
                    builder.AddComponentParameter(272, "Class", "dbody tr-body");
                    builder.AddComponentParameter(273, "data-drop-line", "Drop to read the certificates");
                    builder.AddAttribute(274, "ChildContent", (RenderFragment)(inner => AttachCertificatesView(inner, plans)));
                    builder.CloseComponent();
                    break;
                }

                // Reached by any mode not matched above, including person mode without a person
                // and record mode without a record. With One set, the plan list is empty and the
                // hint speaks of one certificate; otherwise Plans() supplies the list and the hint
                // is plural.
                default:
                {
                    var mix = One.HasValue ? new List<AttachPlan>() : Plans();
                    builder.OpenComponent<DsFileDrop>(316);
                    builder.AddComponentParameter(317, "Class", "dbody tr-body");
                    builder.AddComponentParameter(318, "Enabled", Viewer.CanChange);
                    builder.AddComponentParameter(319, "data-drop-line", One.HasValue ? "Drop to read the certificate" : "Drop to read the certificates");
                    builder.AddAttribute(320, "ChildContent", (RenderFragment)(inner => OneBody(inner, mix)));
                    builder.CloseComponent();
                    break;
                }
            }

            // ----- Foot -----
            builder.OpenElement(551, "div");
            builder.AddAttribute(552, "class", "dfoot");
            if (_failure != null)
            {
                // Shown whenever _failure holds a message, above the status hint and the buttons.
                builder.OpenComponent<DsStateInlineError>(553);
                builder.AddComponentParameter(554, "Title", "Nothing was saved");
                builder.AddComponentParameter(555, "Message", _failure);
                builder.CloseComponent();
            }
            if (Status is { Length: > 0 } statusLine)
            {
                builder.OpenElement(556, "span");
                builder.AddAttribute(557, "class", "dhint");
                builder.AddContent(558, statusLine);
                builder.CloseElement();
            }
            builder.OpenElement(559, "div");
            builder.AddAttribute(560, "class", "dfoot-row");
            // The delete button only sets _confirmDelete; deletion waits for the DsConfirm below
            // to call DeleteAsync.
            if (_mode == TrainingDrawerMode.Record && Viewer.CanDelete)
            {
                builder.OpenElement(561, "button");
                builder.AddAttribute(562, "type", "button");
                builder.AddAttribute(563, "class", "dlink danger tr-del");
                builder.AddAttribute(564, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmDelete = true));
                builder.AddContent(565, "Delete record");
                builder.CloseElement();
            }
            // An empty flexible span pushes cancel and save to the right end of the row.
            builder.AddMarkupContent(566, "<span style=\"flex:1\"></span>");
            builder.OpenElement(567, "button");
            builder.AddAttribute(568, "type", "button");
            builder.AddAttribute(569, "class", "dcancel");
            builder.AddAttribute(570, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            // Reads "Close" where nothing can be saved, in person mode or in record mode for a
            // viewer without change rights, and "Cancel" otherwise.
            builder.AddContent(571, _mode == TrainingDrawerMode.Person || (_mode == TrainingDrawerMode.Record && !Viewer.CanChange) ? "Close" : "Cancel");
            builder.CloseElement();
            // Save appears in attach and the other non-person modes, and in record mode only with
            // change rights; record mode with CanChange false shows just "Close".
            if (_mode != TrainingDrawerMode.Person && (_mode != TrainingDrawerMode.Record || Viewer.CanChange))
            {
                builder.OpenElement(572, "button");
                builder.AddAttribute(573, "type", "button");
                builder.AddAttribute(574, "class", "dsave");
                builder.AddAttribute(575, "data-key", "save");
                // Disabled while CanSave is false or _saving is set, so a second click cannot
                // start another save while one is running.
                builder.AddAttribute(576, "disabled", !CanSave || _saving);
                builder.AddAttribute(577, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
                builder.AddContent(578, _saving ? "Saving…" : SaveLabel);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Rendered outside the wrapper on every render, so whether it shows depends only on
        // _confirmDelete and not on Open.
        builder.OpenComponent<DsConfirm>(580);
        builder.AddComponentParameter(581, "Open", _confirmDelete);
        builder.AddComponentParameter(582, "Title", "Delete this training record?");
        // The null-conditional reads leave the names empty rather than throwing when no record is
        // loaded.
        builder.AddComponentParameter(583, "Body", $"{_record?.CourseName} for {_record?.PersonName} is removed from their record, with its place on History. The certificate stays in their documents.");
        builder.AddComponentParameter(584, "ConfirmLabel", "Delete record");
        builder.AddComponentParameter(585, "OnConfirm", EventCallback.Factory.Create(this, DeleteAsync));
        // Cancelling only clears the flag; nothing else changes.
        builder.AddComponentParameter(586, "OnCancel", EventCallback.Factory.Create(this, () => _confirmDelete = false));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The tracker is given a function rather than a value, so each time it calls it, it gets
        // "Training" while HoldsTyping is true and null otherwise.
        _tracked = Editors.Track(
            () => HoldsTyping ? "Training" : null,
            Lifetime?.Closed ?? default);
    }

    public void Dispose()
    {
        // The null-conditional covers disposal before OnInitialized has set the handle.
        _tracked?.Dispose();
        // Dispose is synchronous, so the focus helper's asynchronous disposal is started and not
        // awaited; _focus is null if no render has completed.
        _ = _focus?.DisposeAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Created lazily after the first render, once the panel reference has been captured, and
        // reused after that.
        _focus ??= new DrawerFocus(Js);
        // Runs after every render, not just the first, so each open or close reaches the helper
        // together with the panel element.
        await _focus.SyncAsync(Open, _panel);
    }
}
