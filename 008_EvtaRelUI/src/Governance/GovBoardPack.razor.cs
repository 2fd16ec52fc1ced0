/*
 * Shows one meeting's board pack as a modal dialog and lets the user print it or save it as a PDF.
 * `Open` loads the meeting from `Index`, resets the save state and fixes the export time.
 * `BuildRenderTree` then draws a toolbar and a single article sheet from that meeting and from
 * `Index` lookups. The sheet element and the footer text go to a JavaScript module that is loaded
 * on first use. `PrintAsync` calls the module's print directly. `SaveAsync` calls prepare, then
 * `Export.SavePdfAsync`, then always finish, and tracks its progress in `_act` so the toolbar can
 * show it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client.Governance;
using Raldalio.Core.Governance;
using System.Linq;

namespace EvtaRel.UI.Governance;

/// <summary>
/// The board pack for one meeting as ONE page: the meeting's title, its date, the attendance strip,
/// the minutes it confirms and the conflicts declared, then for each item the topic, the discussion,
/// what was decided and the actions it holds, each linked record's title and heading fact, and the
/// board papers by name - ending with the matters arising. The pack is marked board only. It can be
/// printed, or saved as a PDF where the device allows it.
/// </summary>
public class GovBoardPack : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Source of every lookup the sheet renders: the meeting itself, people's names, interests,
    /// actions, linked records and matters arising.
    /// </summary>
    [Parameter, EditorRequired] public GovIndex Index { get; set; } = null!;
    [Inject] private IDocumentExport Export { get; set; } = null!;
    /// <summary>
    /// Only its tenant name is read, for the organisation line at the top of the sheet.
    /// </summary>
    [Inject] private AuthFlow Auth { get; set; } = null!;

    /// <summary>Used to load the module that prints and saves the pack.</summary>
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// The open meeting. Null means the component renders nothing and `IsOpen` is false.
    /// </summary>
    private GovMeetingDto? _m;
    /// <summary>
    /// Progress of the PDF save, read by the toolbar switch to pick the status text and by the Save
    /// button to disable itself while working.
    /// </summary>
    private Act _act;
    /// <summary>
    /// Full path returned by `SavePdfAsync`. The toolbar shows only its file name, and `OpenSaved`
    /// passes it to `Export.Open`.
    /// </summary>
    private string? _saved;
    /// <summary>
    /// The dialog element captured during render, focused once after `Open` so that Escape key
    /// presses reach `OnKeyDown`.
    /// </summary>
    private ElementReference _root;
    /// <summary>
    /// The article holding the sheet, handed to the module's print and prepare calls as the content
    /// to output.
    /// </summary>
    private ElementReference _sheet;
    /// <summary>
    /// Cached module reference, set by `ModuleAsync` and released in `DisposeAsync`.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// One-shot request, set by `Open` and cleared by `OnAfterRenderAsync`, so focus moves only
    /// after an open and not on every render.
    /// </summary>
    private bool _focus;

    /// <summary>
    /// Export time fixed when the pack is opened, so later re-renders and saves all carry the same
    /// stamp.
    /// </summary>
    private string _stamp = string.Empty;

    /// <summary>
    /// Idle shows no status, Working shows "Making the PDF…" and disables Save, Done shows the
    /// saved name with an Open button, and Failed shows an alert with Try again.
    /// </summary>
    private enum Act
    {
        Idle,
        Working,
        Done,
        Failed,
    }

    /// <summary>Whether a meeting is open.</summary>
    public bool IsOpen => _m is not null;

    /// <summary>
    /// If the lookup gives null, the dialog stays closed. Clearing `_act` and `_saved` keeps an
    /// earlier meeting's save result from appearing on this one. `StateHasChanged` is needed
    /// because callers outside this component's event handlers invoke this method.
    /// </summary>
    public void Open(int meetingId)
    {
        _m = Index.Meeting(meetingId);
        _act = Act.Idle; _saved = null;
        // Day without a leading zero, abbreviated month, four-digit year, then a 12-hour time with
        // its designator, all formatted in the `GovIndex.Nz` culture.
        _stamp = DateTime.Now.ToString("d MMM yyyy, h:mm tt", GovIndex.Nz);
        _focus = true;
        StateHasChanged();
    }

    /// <summary>
    /// Only `_m` is cleared; the stale `_act` and `_saved` values are harmless because `Open`
    /// resets them.
    /// </summary>
    public void Close()
    {
        _m = null; StateHasChanged();
    }

    /// <summary>
    /// Runs after every render but does nothing unless a focus was requested and a meeting is open.
    /// The flag is cleared before the await, so a render that happens during the focus call does
    /// not try again.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focus || _m is null) return;
        _focus = false;
        // If the element cannot be focused, the exceptions are swallowed and the pack simply stays
        // open without focus.
        try { await _root.FocusAsync(); }
        catch (JSException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Only Escape is handled, and it closes the pack; every other key is ignored.
    /// </summary>
    private void OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") Close();
    }

    /// <summary>
    /// Sequence numbers are fixed constants that the renderer uses to diff frames, so each element
    /// keeps its number across renders even inside loops and branches.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        var m = _m;
        if (m is not null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "rexp");
                __builder.AddAttribute(2, "role", "dialog");
                __builder.AddAttribute(3, "aria-modal", "true");
                __builder.AddAttribute(4, "aria-label", "Board pack: " + (global::Raldalio.Client.Governance.GovIndex.Title(m)));
                // A tabindex of -1 lets the dialog take focus from `FocusAsync` without adding it
                // to the tab order.
                __builder.AddAttribute(5, "tabindex", "-1");
                __builder.AddAttribute(6, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, OnKeyDown));
                // Stops the keydown from bubbling, so an Escape pressed inside the pack closes
                // only the pack and no outer handler sees it.
                __builder.AddEventStopPropagationAttribute(7, "onkeydown", true);
                __builder.AddElementReferenceCapture(8, (__value) => {
                    _root = __value;
                }
                );
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "pexp-desk");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "pexp-bar");
                __builder.OpenElement(13, "b");
                __builder.AddMarkupContent(14, "Board pack · ");
                __builder.AddContent(15, global::Raldalio.Client.Governance.GovIndex.Title(m));
                __builder.CloseElement();
                __builder.AddMarkupContent(16, "\n                ");
                __builder.OpenElement(17, "i");
                __builder.AddContent(18, global::Raldalio.Client.Governance.GovIndex.Day(m.Date));
                __builder.CloseElement();
                __builder.AddMarkupContent(19, "\n                <span class=\"pexp-sp\"></span>");
                // Idle has no case, so the toolbar shows no status until a save has been started.
                switch (_act)
                {
                    case global::EvtaRel.UI.Governance.GovBoardPack.Act.Working:
                        __builder.AddMarkupContent(20, "<span class=\"pexp-act\" data-s=\"working\" role=\"status\">Making the PDF…</span>");
                        break;
                    case global::EvtaRel.UI.Governance.GovBoardPack.Act.Done:
                        __builder.OpenElement(21, "span");
                        __builder.AddAttribute(22, "class", "pexp-act");
                        __builder.AddAttribute(23, "data-s", "done");
                        __builder.AddAttribute(24, "role", "status");
                        __builder.AddContent(25, "Saved as ");
                        // Only the file name is shown, not the folder part of the saved path.
                        __builder.AddContent(26, Path.GetFileName(_saved));
                        __builder.OpenElement(27, "button");
                        __builder.AddAttribute(28, "type", "button");
                        __builder.AddAttribute(29, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Action(OpenSaved)));
                        __builder.AddContent(30, "Open it");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                    case global::EvtaRel.UI.Governance.GovBoardPack.Act.Failed:
                        __builder.OpenElement(31, "span");
                        __builder.AddAttribute(32, "class", "pexp-act");
                        __builder.AddAttribute(33, "data-s", "failed");
                        __builder.AddAttribute(34, "role", "alert");
                        __builder.AddContent(35, "The PDF could not be made.");
                        __builder.OpenElement(36, "button");
                        __builder.AddAttribute(37, "type", "button");
                        // Try again simply reruns `SaveAsync`, whose guard lets it proceed because
                        // the state is Failed rather than Working.
                        __builder.AddAttribute(38, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SaveAsync));
                        __builder.AddContent(39, "Try again");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        break;
                }
                __builder.OpenElement(40, "button");
                __builder.AddAttribute(41, "type", "button");
                __builder.AddAttribute(42, "class", "pexp-bt");
                __builder.AddAttribute(43, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Action(Close)));
                __builder.AddContent(44, "Close");
                __builder.CloseElement();
                __builder.AddMarkupContent(45, "\n                ");
                __builder.OpenElement(46, "button");
                __builder.AddAttribute(47, "type", "button");
                __builder.AddAttribute(48, "class", "pexp-bt");
                __builder.AddAttribute(49, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, PrintAsync));
                __builder.AddContent(50, "Print");
                __builder.CloseElement();
                // The Save button appears only where the export service reports PDF saving; Print
                // is always offered.
                if (Export.CanSavePdf)
                    {
                        __builder.OpenElement(51, "button");
                        __builder.AddAttribute(52, "type", "button");
                        __builder.AddAttribute(53, "class", "pexp-bt");
                        __builder.AddAttribute(54, "data-p", "1");
                        // Disabling the button while Working works together with the guard in
                        // `SaveAsync` to keep a second save from starting.
                        __builder.AddAttribute(55, "disabled", _act == global::EvtaRel.UI.Governance.GovBoardPack.Act.Working);
                        __builder.AddAttribute(56, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SaveAsync));
                        __builder.AddContent(57, "Save as PDF");
                        __builder.CloseElement();
                    }
                __builder.CloseElement();
                __builder.AddMarkupContent(58, "\n\n            ");
                // This article, captured as `_sheet`, is exactly the content that print and
                // prepare receive.
                __builder.OpenElement(59, "article");
                __builder.AddAttribute(60, "class", "pexp-sheet rexp-sheet");
                __builder.AddAttribute(61, "aria-label", "Board pack for the " + (global::Raldalio.Client.Governance.GovIndex.Title(m)));
                __builder.AddElementReferenceCapture(62, (__value) => {
                    _sheet = __value;
                }
                );
                __builder.OpenElement(63, "div");
                __builder.AddAttribute(64, "class", "hd");
                __builder.OpenElement(65, "div");
                __builder.AddAttribute(66, "class", "hdt");
                __builder.OpenElement(67, "span");
                __builder.AddAttribute(68, "class", "org");
                // Uses the tenant name when it is non-empty, otherwise the fixed fallback text.
                __builder.AddContent(69, Auth.TenantName is { Length: > 0 } org ? org : "Raldalio");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(70, "\n                    ");
                __builder.OpenElement(71, "h1");
                __builder.AddContent(72, global::Raldalio.Client.Governance.GovIndex.Title(m));
                __builder.CloseElement();
                __builder.AddMarkupContent(73, "\n                    ");
                __builder.OpenElement(74, "p");
                __builder.AddAttribute(75, "class", "forw");
                __builder.AddContent(76, global::Raldalio.Client.Governance.GovIndex.Day(m.Date));
                __builder.AddMarkupContent(77, " · ");
                // Held meetings read "Minutes confirmed"; every other status reads "Draft
                // minutes".
                __builder.AddContent(78, m.Status == GovMeetingStatus.Held ? "Minutes confirmed" : "Draft minutes");
                __builder.AddMarkupContent(79, " · Board only");
                __builder.CloseElement();
                __builder.AddMarkupContent(80, "\n                    ");
                __builder.OpenElement(81, "div");
                __builder.AddAttribute(82, "class", "strip");
                __builder.OpenElement(83, "span");
                __builder.AddMarkupContent(84, "<b>Chair</b> ");
                __builder.AddContent(85, Index.Name(m.ChairId));
                __builder.CloseElement();
                __builder.AddMarkupContent(86, "\n                        ");
                __builder.OpenElement(87, "span");
                __builder.AddMarkupContent(88, "<b>Present</b> ");
                // Each empty attendance list reads "None" rather than leaving a blank after its
                // label.
                __builder.AddContent(89, Names(m.Present));
                __builder.CloseElement();
                __builder.AddMarkupContent(90, "\n                        ");
                __builder.OpenElement(91, "span");
                __builder.AddMarkupContent(92, "<b>Also attending</b> ");
                __builder.AddContent(93, Names(m.Attending));
                __builder.CloseElement();
                __builder.AddMarkupContent(94, "\n                        ");
                __builder.OpenElement(95, "span");
                __builder.AddMarkupContent(96, "<b>Apologies</b> ");
                __builder.AddContent(97, Names(m.Apologies));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                // The confirmation line appears only when this meeting confirms an earlier
                // meeting's minutes.
                if (m.ConfirmsId is { } confirmed)
                        {
                            __builder.OpenElement(98, "p");
                            __builder.AddAttribute(99, "class", "rexp-meta");
                            __builder.AddContent(100, "Confirms the minutes of the ");
                            __builder.AddContent(101, Index.MeetingName(confirmed));
                            __builder.AddContent(102, " as a true and correct record.");
                            __builder.CloseElement();
                        }
                // The heading and its lines appear only when at least one conflict was declared.
                if (m.Conflicts.Count > 0)
                        {
                            __builder.AddMarkupContent(103, "<h2 class=\"rexp-sh\">Conflicts declared</h2>");
                            foreach (var c in m.Conflicts)
                                {
                                    // The interest may not be found. The null-conditional reads
                                    // then pass null, so that line shows an empty person name and
                                    // an empty description.
                                    var i = Index.Interest(c.InterestId);
                                    __builder.OpenElement(104, "p");
                                    __builder.AddAttribute(105, "class", "rexp-body");
                                    __builder.AddContent(106, Index.Name(i?.PersonId));
                                    __builder.AddContent(107, ", item ");
                                    __builder.AddContent(108, c.ItemNumber);
                                    __builder.AddContent(109, ": ");
                                    __builder.AddContent(110, i?.What);
                                    __builder.AddContent(111, ". ");
                                    __builder.AddContent(112, c.Managed);
                                    __builder.CloseElement();
                                }
                        }
                // The Items heading is always written, even when the meeting has no items.
                __builder.AddMarkupContent(113, "<h2 class=\"rexp-sh\">Items</h2>");
                foreach (var item in m.Items)
                {
                    // Actions are fetched per item by its number, so an item with no actions adds
                    // no action lines.
                    var acts = Index.ActionsOf(m, item.Number);
                    __builder.OpenElement(114, "div");
                    __builder.AddAttribute(115, "class", "card");
                    __builder.OpenElement(116, "div");
                    __builder.AddAttribute(117, "class", "ch");
                    __builder.OpenElement(118, "b");
                    __builder.AddContent(119, item.Number);
                    __builder.AddContent(120, ". ");
                    __builder.AddContent(121, item.Topic);
                    __builder.CloseElement();
                    {
                        // A decision reference puts a tag in the item header, and the same
                        // condition below adds the decision paragraph.
                        if (item.DecisionRef is { } d)
                                {
                                    __builder.OpenElement(122, "span");
                                    __builder.AddAttribute(123, "class", "rexp-tag");
                                    __builder.AddAttribute(124, "data-o", "1");
                                    __builder.AddContent(125, d);
                                    __builder.CloseElement();
                                }
                    }
                    __builder.CloseElement();
                    {
                        // Discussion is shown only when it is non-empty.
                        if (item.Discussion is { Length: > 0 } d)
                                {
                                    __builder.OpenElement(126, "p");
                                    __builder.AddAttribute(127, "class", "rexp-body");
                                    __builder.AddContent(128, d);
                                    __builder.CloseElement();
                                }
                    }
                    {
                        // The decision text appears only when a reference exists; text without a
                        // reference is not shown.
                        if (item.DecisionRef is not null)
                                {
                                    __builder.OpenElement(129, "p");
                                    __builder.AddAttribute(130, "class", "rexp-body");
                                    __builder.AddMarkupContent(131, "<b>Decision.</b> ");
                                    __builder.AddContent(132, item.DecisionText);
                                    __builder.CloseElement();
                                }
                    }
                    // Each action line reads: reference · what · owners, due day · status.
                    foreach (var a in acts)
                            {
                                __builder.OpenElement(133, "p");
                                __builder.AddAttribute(134, "class", "rexp-meta");
                                __builder.AddContent(135, GovernanceRules.ActionRef(a.Number));
                                __builder.AddMarkupContent(136, " · ");
                                __builder.AddContent(137, a.What);
                                __builder.AddMarkupContent(138, " · ");
                                __builder.AddContent(139, Index.Names(a.OwnerIds));
                                __builder.AddContent(140, ", due ");
                                __builder.AddContent(141, global::Raldalio.Client.Governance.GovIndex.Day(a.Due));
                                __builder.AddMarkupContent(142, " · ");
                                __builder.AddContent(143, a.Status);
                                __builder.CloseElement();
                            }
                    foreach (var l in item.Links)
                            {
                                // `LinkLabel` supplies the register label and the record title,
                                // and `LinkFacts` appends the heading fact, or nothing when the
                                // record is gone.
                                var (reg, title) = Index.LinkLabel(l);
                                __builder.OpenElement(144, "p");
                                __builder.AddAttribute(145, "class", "rexp-meta");
                                __builder.AddContent(146, "Record: ");
                                __builder.AddContent(147, reg);
                                __builder.AddMarkupContent(148, " · ");
                                __builder.AddContent(149, title);
                                __builder.AddContent(150, LinkFacts(l));
                                __builder.CloseElement();
                            }
                    // Papers are listed by file name only, and their contents are not part of the
                    // pack.
                    foreach (var f in item.Files)
                            {
                                __builder.OpenElement(151, "p");
                                __builder.AddAttribute(152, "class", "rexp-meta");
                                __builder.AddContent(153, "Board paper (not included): ");
                                __builder.AddContent(154, f.FileName);
                                __builder.CloseElement();
                            }
                    __builder.CloseElement();
                }
                {
                    // The General business section appears only when that text is non-empty.
                    if (m.GeneralBusiness is { Length: > 0 } gb)
                            {
                                __builder.AddMarkupContent(155, "<h2 class=\"rexp-sh\">General business</h2>\n                    ");
                                __builder.OpenElement(156, "p");
                                __builder.AddAttribute(157, "class", "rexp-body");
                                __builder.AddContent(158, gb);
                                __builder.CloseElement();
                            }
                }
                __builder.AddMarkupContent(159, "<h2 class=\"rexp-sh\">Matters arising</h2>");
                // With no matters arising, the sheet shows "None open"; otherwise it shows a table
                // with one row per action.
                var arising = Index.MattersArising(m);
                if (arising.Count == 0)
                        {
                            __builder.AddMarkupContent(160, "<p class=\"rexp-body\">None open.</p>");
                        }
                else
                        {
                            __builder.OpenElement(161, "table");
                            __builder.AddAttribute(162, "class", "rexp-tb");
                            __builder.AddMarkupContent(163, "<thead><tr><th>Ref</th><th>Action</th><th>Owner</th><th>Due</th><th>Status</th></tr></thead>\n                        ");
                            __builder.OpenElement(164, "tbody");
                            foreach (var a in arising)
                                    {
                                        __builder.OpenElement(165, "tr");
                                        __builder.OpenElement(166, "td");
                                        __builder.AddAttribute(167, "class", "d");
                                        __builder.AddContent(168, GovernanceRules.ActionRef(a.Number));
                                        __builder.CloseElement();
                                        __builder.AddMarkupContent(169, "\n                                    ");
                                        __builder.OpenElement(170, "td");
                                        __builder.AddContent(171, a.What);
                                        __builder.OpenElement(172, "span");
                                        __builder.AddAttribute(173, "class", "s");
                                        // The label of the meeting each action came from sits
                                        // under its description, since matters arising can come
                                        // from other meetings.
                                        __builder.AddContent(174, Index.MeetingLabel(a.MeetingId));
                                        __builder.CloseElement();
                                        __builder.CloseElement();
                                        __builder.AddMarkupContent(175, "\n                                    ");
                                        __builder.OpenElement(176, "td");
                                        __builder.AddContent(177, Index.Names(a.OwnerIds));
                                        __builder.CloseElement();
                                        __builder.AddMarkupContent(178, "\n                                    ");
                                        __builder.OpenElement(179, "td");
                                        __builder.AddAttribute(180, "class", "d");
                                        __builder.AddContent(181, global::Raldalio.Client.Governance.GovIndex.Day(a.Due));
                                        __builder.CloseElement();
                                        __builder.AddMarkupContent(182, "\n                                    ");
                                        __builder.OpenElement(183, "td");
                                        // Completed actions read "Complete". Others read "Overdue"
                                        // when `Index.Overdue` says so, and otherwise "Open".
                                        __builder.AddContent(184, a.Status == GovActionStatus.Completed ? "Complete" : Index.Overdue(a) ? "Overdue" : "Open");
                                        __builder.CloseElement();
                                        __builder.CloseElement();
                                    }
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                __builder.OpenElement(185, "div");
                __builder.AddAttribute(186, "class", "ft");
                __builder.OpenElement(187, "span");
                // The footer pairs the same `FooterLeft` text that the module receives with the
                // export stamp fixed in `Open`.
                __builder.AddContent(188, FooterLeft);
                __builder.CloseElement();
                __builder.OpenElement(189, "span");
                __builder.AddContent(190, "Exported ");
                __builder.AddContent(191, _stamp);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
    }

    /// <summary>
    /// An empty collection gives "None"; otherwise each id's name from `Index.Name` is joined with
    /// ", " in the collection's order.
    /// </summary>
    private string Names(IReadOnlyCollection<int> ids) =>
        ids.Count == 0 ? "None" : string.Join(", ", ids.Select(i => Index.Name(i)));

    /// <summary>What ONE link answers to on its heading and subheading - the fact an item was tested
    /// by, never the record's text. Empty when the record is gone.</summary>
    private string LinkFacts(GovLinkDto l)
    {
        // Each case matches only when its lookup finds the record; a missing record, or any other
        // register, falls to the empty default. Every result starts with " · " because it is
        // appended directly after the record title, for example " · <rating word>, next review
        // <day>" for a risk.
        switch (l.Register)
        {
            case GovRegister.Risk when Index.Risk(l.RecordId) is { } r:
                return " · " + GovernanceRules.Word(GovIndex.Rating(r)) + ", next review " + GovIndex.Day(r.NextReview);
            case GovRegister.Standard when Index.Compliance(l.RecordId) is { } c:
                return " · " + GovernanceRules.Word(Index.State(c)) + ", next due " + GovIndex.Day(c.NextDue);
            case GovRegister.Policy when Index.Document(l.RecordId) is { } d:
                return " · " + Index.VersionWord(d) + ", approved by " + d.ApprovedBy;
            case GovRegister.LongTerm when Index.PlanAction(l.RecordId) is { } lt:
                // The plan lookup returns a pair, and the progress is read from its second
                // element.
                return " · " + GovernanceRules.Word(lt.Item2.Progress);
            case GovRegister.Financial when Index.Finance(l.RecordId) is { } f:
                return " · " + f.Setting;
            default:
                return string.Empty;
        }
    }

    /// <summary>What the page and the PDF carry at the foot - empty when no meeting is open.</summary>
    private string FooterLeft
    {
        // Reads `_m` once, so the title and date both come from the same meeting.
        get
        {
            var m = _m;
            return m is null ? string.Empty
                : $"Board pack · {GovIndex.Title(m)} · {GovIndex.Day(m.Date)} · Board only";
        }
    }

    // ── printing and saving the pack ─

    /// <summary>The pack's module, brought in the FIRST time it is printed or saved and kept
    /// after that.</summary>
    private async Task<IJSObjectReference> ModuleAsync() =>
        _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/plan-export.js");

    /// <summary>
    /// Print makes no change to `_act`, and nothing here catches a failure from the module load or
    /// the print call. The last argument is passed as null, as in prepare.
    /// </summary>
    private async Task PrintAsync()
    {
        var module = await ModuleAsync();
        await module.InvokeVoidAsync("print", _sheet, FooterLeft, null);
    }

    /// <summary>Renders the open page as the PDF and hands it to the device's save, then puts the
    /// page back whether or not that worked.</summary>
    private async Task SaveAsync()
    {
        // Clicks that arrive while a save is already working, or when no meeting is open, are
        // ignored. The captured `m` supplies the title and date for the file name.
        if (_act == Act.Working || _m is not { } m) return;
        _act = Act.Working;
        // Re-renders before the first await so the Working message and the disabled button show
        // while the JavaScript runs.
        StateHasChanged();

        var module = await ModuleAsync();
        try
        {
            // Prepare must lay out the sheet before the service saves the PDF, which is why the
            // two calls run in this order inside the same try.
            await module.InvokeVoidAsync("prepare", _sheet, FooterLeft, null);
            // The file name is built from the fixed prefix, the meeting title and the meeting
            // date. The result becomes `_saved` only when the save returns.
            _saved = await Export.SavePdfAsync(RecordExportRules.FileName("Board pack", GovIndex.Title(m), m.Date), false);
            _act = Act.Done;
        }
        catch (Exception)
        {
            // Any exception from prepare or the save ends in Failed, which shows the alert and the
            // Try again button.
            _act = Act.Failed;
        }
        finally
        {
            // Finish puts the page back after both outcomes. A JSException raised here is ignored
            // so that it cannot replace the Done or Failed result.
            try { await module.InvokeVoidAsync("finish"); } catch (JSException) { }
        }
    }

    /// <summary>Opens the saved PDF on request.</summary>
    private void OpenSaved()
    {
        // Does nothing when no path has been saved.
        if (_saved is { } name) Export.Open(name);
    }

    public async ValueTask DisposeAsync()
    {
        // Nothing to release if the pack was never printed or saved, because the module is loaded
        // only on first use.
        if (_module is null) return;
        try
        {
            // Finish is called first so that the page is put back before the module reference is
            // released.
            await _module.InvokeVoidAsync("finish");
            await _module.DisposeAsync();
        }
        catch (JSDisconnectedException) { }              // the circuit has gone away already
        catch (JSException) { }
    }
}
