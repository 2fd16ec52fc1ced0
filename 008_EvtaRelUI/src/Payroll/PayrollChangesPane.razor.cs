/*
 * Shows the payroll worklist of terminations waiting to be confirmed, one card per person sorted
 * soonest first, and lets the user confirm a termination behind a dialog or withdraw the request
 * through an inline form with a reason and a note. LoadAsync fetches the rows through a KeptLoad
 * and reports the count through CountChanged. ActAsync runs either server call: it marks one row
 * busy, reports progress through SaveStatus, and then either reloads the list on success or leaves
 * a message under that row on failure. While _busyUserId is set, the action-starting handlers
 * return early, so only one action runs at a time. Focus moves into the withdraw form when it
 * opens and back to the row's withdraw button when it closes, each time after the render that
 * creates the element.
 */
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.SaveStatus;
using EvtaRel.UI.Services.Editors;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Implements IDisposable so that the freshness registration and the editor tracking, both created
/// during initialisation, are released when the component goes away.
/// </summary>
public class PayrollChangesPane : ComponentBase, IDisposable
{
    private KeptLoad? _kept;
    /// <summary>
    /// Created on first use from the injected provider, so it is not built before injection has set
    /// Provider; every later read returns the same instance.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// These names are stored in _busyAction to pick which button shows its in-progress label. They
    /// also start the save-status message, which reads as the action, a middle dot, then the
    /// person's full name.
    /// </summary>
    private const string ConfirmAction = "confirm";
    private const string CancelAction = "cancel";

    private List<PendingTerminationRow> _rows = new();
    /// <summary>
    /// Starts true so the first render, before OnInitializedAsync has finished, shows the loading
    /// state instead of the empty message.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set only by a failed load; while it is non-null the list and export button are hidden and
    /// the retry button is shown.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Row id and action of the call in flight. A non-null _busyUserId is the lock the
    /// action-starting handlers check; it is cleared in LoadAsync's finally block after a success,
    /// or in ActAsync's catch after a failure.
    /// </summary>
    private int? _busyUserId;
    private string? _busyAction;
    /// <summary>
    /// Per-row error: the message appears only under the card whose UserId matches, and
    /// WithdrawAsync reads this id to decide whether to leave the form open.
    /// </summary>
    private int? _rowFailureUserId;
    private string? _rowFailure;
    /// <summary>
    /// Row the confirmation dialog is asking about; non-null opens the dialog and null closes it.
    /// </summary>
    private PendingTerminationRow? _asking;
    /// <summary>
    /// UserId of the row whose withdraw form is open; a single value, so at most one form is open
    /// at a time.
    /// </summary>
    private int? _withdrawing;
    /// <summary>
    /// Form state shared by whichever row is being withdrawn; it is replaced with a blank form
    /// whenever the form opens, is kept, or is accepted by the server.
    /// </summary>
    private PayrollWithdrawForm _withdrawForm = new PayrollWithdrawForm(Reason: null, Note: null);
    private ElementReference _withdrawReasonRef;
    /// <summary>
    /// One-shot flags read by OnAfterRenderAsync: the first focuses the reason select once it
    /// appears, the second focuses that row's Withdraw request button once the form has closed.
    /// </summary>
    private bool _focusWithdrawReason;
    private int? _refocusWithdrawOf;
    /// <summary>
    /// Latest reference to each row's Withdraw request button, refreshed every time that button is
    /// rendered; entries are never removed.
    /// </summary>
    private readonly Dictionary<int, ElementReference> _withdrawButtons = new();
    private IDisposable? _tracked;

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private SaveStatusState SaveStatus { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Renders the optional export bar, then exactly one of: loading, load error, empty message or
    /// the card list. The confirmation dialog comes last, outside the body, so it stays in the tree
    /// and only its Open parameter changes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pay-pane");
        // Export is offered only when a good, non-empty list is on screen, since ExcelAsync
        // exports _rows as they stand.
        if (!_loading && _failure is null && _rows.Count > 0)
        {
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "style", "display:flex;justify-content:flex-end");
            __builder.OpenComponent<EvtaRel.UI.Components.DsExcelButton>(4);
            __builder.AddComponentParameter(5, "Label", (object)"Pending terminations");
            __builder.AddComponentParameter(6, "Note", (object)RuntimeHelpers.TypeCheck<string>($"{_rows.Count} people"));
            __builder.AddComponentParameter(7, "FileName", (object)RuntimeHelpers.TypeCheck<string>($"Pending terminations {DateTime.Today:yyyy-MM-dd}"));
            __builder.AddComponentParameter(8, "Build", (object)new Func<Task<byte[]>>(ExcelAsync));
            __builder.AddComponentParameter(9, "Title", (object)"Export the terminations waiting to be keyed to Excel");
            __builder.CloseComponent();
        __builder.CloseElement();
        }
        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "pay-body");
        if (_loading)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsStateLoading>(12);
            __builder.AddComponentParameter(13, "Lines", (object)RuntimeHelpers.TypeCheck<int>(4));
            __builder.AddComponentParameter(14, "Label", (object)"Reading the worklist");
            __builder.CloseComponent();
        }
        else
        {
            string? loadFailure = _failure;
            if (loadFailure is not null)
            {
                __builder.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(15);
                __builder.AddComponentParameter(16, "Title", (object)"The worklist did not load");
                __builder.AddComponentParameter(17, "Message", (object)RuntimeHelpers.TypeCheck<string>(loadFailure));
                __builder.CloseComponent();
                __builder.AddMarkupContent(18, "\r\n            ");
                __builder.OpenElement(19, "button");
                __builder.AddAttribute(20, "type", "button");
                __builder.AddAttribute(21, "class", "pctl pay-retry");
                // Retry calls LoadAsync directly, which clears the failure and shows the loading
                // state again.
                __builder.AddAttribute<MouseEventArgs>(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(LoadAsync)));
                __builder.AddContent(23, "Try again");
                __builder.CloseElement();
            }
            else if (_rows.Count == 0)
            {
                __builder.AddMarkupContent(24, "<div class=\"pay-empty\"><p class=\"pay-empty-title\">Nothing waiting</p>\r\n                <p class=\"pay-empty-note\">\r\n                    Terminations raised from a staff profile arrive here to be confirmed. Confirming\r\n                    is what ends the employment record; access itself ends the day after the effective date,\r\n                    even if nobody confirms it.\r\n                </p></div>");
            }
            else
            {
                __builder.OpenElement(25, "div");
                __builder.AddAttribute(26, "class", "pay-list");
                // Sequence numbers repeat for every card; with no key set, cards are matched to
                // earlier renders by position in the list.
                foreach (PendingTerminationRow row in _rows)
                {
                    // A row counts as busy while its own action runs or while the kept load is
                    // updating. Other rows stay enabled, but their handlers refuse to start
                    // anything while _busyUserId is set.
                    bool busy = _busyUserId == row.UserId || Kept.Updating;
                    __builder.OpenElement(27, "article");
                    __builder.AddAttribute(28, "class", "pay-card");
                    // A null attribute value leaves the attribute off, so only overdue cards carry
                    // data-overdue="1".
                    __builder.AddAttribute(29, "data-overdue", row.IsOverdue ? "1" : null);
                    __builder.OpenElement(30, "div");
                    __builder.AddAttribute(31, "class", "pay-card-head");
                    __builder.OpenElement(32, "span");
                    __builder.AddAttribute(33, "class", "pay-mono");
                    __builder.AddAttribute(34, "aria-hidden", "true");
                    __builder.AddContent(35, row.Initials);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(36, "\r\n\r\n                            ");
                        __builder.OpenElement(37, "div");
                        __builder.AddAttribute(38, "class", "pay-who");
                        __builder.OpenElement(39, "div");
                        __builder.AddAttribute(40, "class", "pay-name-row");
                        __builder.OpenElement(41, "button");
                        __builder.AddAttribute(42, "type", "button");
                        __builder.AddAttribute(43, "class", "pay-name");
                        __builder.AddAttribute<MouseEventArgs>(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                        {
                            // The name opens the profile instead of acting on the row here.
                            OpenProfile(row);
                        }));
                        __builder.AddContent(45, row.FullName);
                        __builder.CloseElement();
                        if (row.AccessEnded)
                        {
                            __builder.AddMarkupContent(46, "<span class=\"pay-overdue\">ACCESS ALREADY ENDED</span>");
                        }
                        __builder.CloseElement();
                        __builder.AddMarkupContent(47, "\r\n\r\n                                ");
                        __builder.OpenElement(48, "p");
                        __builder.AddAttribute(49, "class", "pay-when");
                        __builder.AddMarkupContent(50, "\r\n                                    Effective ");
                        __builder.OpenElement(51, "b");
                        __builder.AddContent(52, row.EffectiveLabel);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(53, " · ");
                        __builder.AddContent(54, row.Urgency);
                        __builder.CloseElement();
                        if (row.HasRole)
                        {
                            __builder.OpenElement(55, "p");
                            __builder.AddAttribute(56, "class", "pay-meta");
                            __builder.AddContent(57, row.RoleName);
                            __builder.CloseElement();
                        }
                        if (row.HasReason)
                        {
                            __builder.OpenElement(58, "p");
                            __builder.AddAttribute(59, "class", "pay-meta");
                            __builder.AddContent(60, row.Reason);
                            __builder.CloseElement();
                        }
                        if (row.HasRequestedLine)
                        {
                            __builder.OpenElement(61, "p");
                            __builder.AddAttribute(62, "class", "pay-meta pay-requested");
                            __builder.AddContent(63, row.RequestedLine);
                            __builder.CloseElement();
                        }
                        // The id lets the confirm button's aria-describedby point at this
                        // explanation when the row cannot be confirmed yet.
                        if (row.NotYetLine is { } notYet)
                        {
                            __builder.OpenElement(64, "p");
                            __builder.AddAttribute(65, "class", "pay-meta");
                            __builder.AddAttribute(66, "id", (string)($"pay-notyet-{row.UserId}"));
                            __builder.AddContent(67, notYet);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                        // The open withdraw form takes the place of the row's two action buttons;
                        // every other row keeps its buttons.
                        if (_withdrawing == row.UserId)
                        {
                            __builder.OpenElement(68, "div");
                            __builder.AddAttribute(69, "class", "pay-withdraw");
                            __builder.AddAttribute(70, "role", "group");
                            __builder.AddAttribute(71, "aria-label", "Withdraw the request for " + row.FullName);
                            // Escape anywhere inside the group closes the form the same way Keep
                            // the request does, including its refusal while an action is running.
                            __builder.AddAttribute<KeyboardEventArgs>(72, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, WithdrawKeyDown));
                            __builder.OpenElement(73, "div");
                            __builder.AddAttribute(74, "class", "ds-field");
                            __builder.OpenElement(75, "label");
                            __builder.AddAttribute(76, "class", "ds-field-label");
                            // Ids include the UserId so each label is tied to the control on its
                            // own card.
                            __builder.AddAttribute(77, "for", (string)($"pay-wr-{row.UserId}"));
                            __builder.AddContent(78, "Why it is being withdrawn");
                            __builder.AddMarkupContent(79, "<span class=\"ds-field-required\" aria-hidden=\"true\">*</span>");
                            __builder.CloseElement();
                            __builder.AddMarkupContent(80, "\r\n                                    ");
                            __builder.OpenElement(81, "select");
                            __builder.AddAttribute(82, "id", (string)($"pay-wr-{row.UserId}"));
                            __builder.AddAttribute(83, "class", "ds-input");
                            __builder.AddAttribute(84, "aria-required", "true");
                            __builder.AddAttribute(85, "disabled", busy);
                            __builder.AddAttribute(86, "value", WithdrawReason);
                            // Bound through WithdrawReason, which turns the option value, an index
                            // into TerminationWithdrawalReasons.All, into the reason and back; the
                            // blank first option maps to no reason.
                            __builder.AddAttribute<ChangeEventArgs>(87, "onchange", EventCallback.Factory.CreateBinder(this, __value => WithdrawReason = __value, WithdrawReason));
                            __builder.SetUpdatesAttributeName("value");
                            // Captured so OnAfterRenderAsync can focus the select after the render
                            // that creates it.
                            __builder.AddElementReferenceCapture(88, __value => _withdrawReasonRef = __value);
                            __builder.OpenElement(89, "option");
                            __builder.AddAttribute(90, "value");
                            __builder.CloseElement();
                            // Option values are list indexes rather than the reasons themselves:
                            // choosing the option with value 2 selects All[2].
                            for (var index = 0; index < TerminationWithdrawalReasons.All.Count; index++)
                            {
                                var reason = TerminationWithdrawalReasons.All[index];
                                __builder.OpenElement(91, "option");
                                __builder.AddAttribute(92, "value", (object)index);
                                __builder.AddContent(93, TerminationWithdrawalReasons.Label(reason));
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.AddMarkupContent(94, "\r\n                                ");
                            __builder.OpenElement(95, "div");
                            __builder.AddAttribute(96, "class", "ds-field");
                            __builder.OpenElement(97, "label");
                            __builder.AddAttribute(98, "class", "ds-field-label");
                            __builder.AddAttribute(99, "for", (string)($"pay-wn-{row.UserId}"));
                            __builder.AddContent(100, "Note");
                            __builder.CloseElement();
                            __builder.AddMarkupContent(101, "\r\n                                    ");
                            __builder.OpenElement(102, "textarea");
                            __builder.AddAttribute(103, "id", (string)($"pay-wn-{row.UserId}"));
                            __builder.AddAttribute(104, "class", "ds-input pay-withdraw-note");
                            __builder.AddAttribute(105, "rows", "3");
                            __builder.AddAttribute(106, "maxlength", (object)500);
                            __builder.AddAttribute(107, "disabled", busy);
                            __builder.AddAttribute(108, "aria-describedby", (string)($"pay-wh-{row.UserId}"));
                            // The note is marked required only when the reason is Other, and the
                            // helper text below changes to match.
                            __builder.AddAttribute(109, "aria-required", NoteNeeded ? "true" : "false");
                            __builder.AddAttribute(110, "value", WithdrawNote);
                            // Bound on input rather than on change, so the form, and with it the
                            // submit button's disabled state, follows each keystroke.
                            __builder.AddAttribute<ChangeEventArgs>(111, "oninput", EventCallback.Factory.CreateBinder(this, __value => WithdrawNote = __value, WithdrawNote));
                            __builder.SetUpdatesAttributeName("value");
                            __builder.CloseElement();
                            __builder.AddMarkupContent(112, "\r\n                                    ");
                            __builder.OpenComponent<EvtaRel.UI.Components.DsGrammar>(113);
                            __builder.AddComponentParameter(114, "Value", (object)RuntimeHelpers.TypeCheck<string>(WithdrawNote));
                            __builder.AddComponentParameter(115, "Label", (object)"Note");
                            __builder.AddComponentParameter(116, "Disabled", (object)RuntimeHelpers.TypeCheck<bool>(busy));
                            __builder.CloseComponent();
                            __builder.AddMarkupContent(117, "\r\n                                    ");
                            __builder.OpenElement(118, "span");
                            __builder.AddAttribute(119, "class", "ds-field-message");
                            __builder.AddAttribute(120, "id", (string)($"pay-wh-{row.UserId}"));
                            __builder.AddContent(121, NoteNeeded ? "Other needs a note saying why. Kept exactly as written." : "Optional. Kept exactly as written.");
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.AddMarkupContent(122, "\r\n                                ");
                            __builder.OpenElement(123, "p");
                            __builder.AddAttribute(124, "class", "pay-withdraw-says");
                            // Same prompt text as the dialog uses, but in its withdrawing form
                            // rather than its confirming one.
                            __builder.AddContent(125, TerminationPrompt.Body(row, confirming: false));
                            __builder.CloseElement();
                            __builder.AddMarkupContent(126, "\r\n                                ");
                            __builder.OpenElement(127, "div");
                            __builder.AddAttribute(128, "class", "pay-actions");
                            __builder.OpenElement(129, "button");
                            __builder.AddAttribute(130, "type", "button");
                            __builder.AddAttribute(131, "class", "pctl");
                            __builder.AddAttribute(132, "disabled", busy);
                            __builder.AddAttribute<MouseEventArgs>(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                            {
                                // Closes the form without a server call and asks for focus to
                                // return to this row's Withdraw request button.
                                KeepRequest(row.UserId);
                            }));
                            __builder.AddContent(134, "Keep the request");
                            __builder.CloseElement();
                            __builder.AddMarkupContent(135, "\r\n                                    ");
                            __builder.OpenElement(136, "button");
                            __builder.AddAttribute(137, "type", "button");
                            __builder.AddAttribute(138, "class", "pctl");
                            // Disabled until the form can be submitted; WithdrawAsync checks
                            // CanSubmit again on its own.
                            __builder.AddAttribute(139, "disabled", busy || !_withdrawForm.CanSubmit);
                            __builder.AddAttribute<MouseEventArgs>(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WithdrawAsync(row)));
                            // The in-progress label shows only on the busy row and only for the
                            // action actually running.
                            __builder.AddContent(141, busy && _busyAction == CancelAction ? "Withdrawing…" : "Withdraw the request");
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.OpenElement(142, "div");
                            __builder.AddAttribute(143, "class", "pay-actions");
                            __builder.OpenElement(144, "button");
                            __builder.AddAttribute(145, "type", "button");
                            __builder.AddAttribute(146, "class", "pctl");
                            __builder.AddAttribute(147, "disabled", busy);
                            __builder.AddAttribute<MouseEventArgs>(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                            {
                                // Opens the inline form; it is refused while any action is in
                                // flight.
                                AskWithdraw(row);
                            }));
                            // Stored by UserId so KeepRequest can send focus back here once this
                            // button is rendered again.
                            __builder.AddElementReferenceCapture(149, __value => _withdrawButtons[row.UserId] = __value);
                            __builder.AddMarkupContent(150, "\r\n                                    Withdraw request\r\n                                ");
                            __builder.CloseElement();
                            __builder.AddMarkupContent(151, "\r\n                                ");
                            __builder.OpenElement(152, "button");
                            __builder.AddAttribute(153, "type", "button");
                            __builder.AddAttribute(154, "class", "pctl pay-confirm");
                            // Disabled while busy or while the row cannot be confirmed yet; in the
                            // second case aria-describedby points at the row's not-yet
                            // explanation.
                            __builder.AddAttribute(155, "disabled", busy || !row.CanConfirm);
                            __builder.AddAttribute(156, "aria-describedby", row.CanConfirm ? null : (string)($"pay-notyet-{row.UserId}"));
                            __builder.AddAttribute<MouseEventArgs>(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                            {
                                // Only opens the dialog; the confirmation itself waits for the
                                // dialog's answer.
                                AskConfirm(row);
                            }));
                            __builder.AddContent(158, busy && _busyAction == ConfirmAction ? "Confirming…" : "Confirm termination");
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        // Shown only under the row whose action failed, as an alert, and cleared
                        // when any action or load starts.
                        if (_rowFailure is { } failure && _rowFailureUserId == row.UserId)
                        {
                            __builder.OpenElement(159, "p");
                            __builder.AddAttribute(160, "class", "pay-rowfail");
                            __builder.AddAttribute(161, "role", "alert");
                            __builder.AddContent(162, failure);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
            }
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(163, "\r\n\r\n");
        // Always rendered; Open follows _asking, and the text comes from the Ask properties, which
        // fall back to empty strings when nothing is being asked.
        __builder.OpenComponent<EvtaRel.UI.Components.DsConfirm>(164);
        __builder.AddComponentParameter(165, "Open", (object)RuntimeHelpers.TypeCheck<bool>(_asking is not null));
        __builder.AddComponentParameter(166, "Title", (object)RuntimeHelpers.TypeCheck<string>(AskTitle));
        __builder.AddComponentParameter(167, "Body", (object)RuntimeHelpers.TypeCheck<string>(AskBody));
        __builder.AddComponentParameter(168, "ConfirmLabel", (object)RuntimeHelpers.TypeCheck<string>(AskLabel));
        // The confirm path runs AskedAndAnsweredAsync; cancelling just clears _asking, which
        // closes the dialog and changes nothing else.
        __builder.AddComponentParameter(169, "OnConfirm", (object)RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, new Func<Task>(AskedAndAnsweredAsync))));
        __builder.AddComponentParameter(170, "OnCancel", (object)RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, () => _asking = null)));
        __builder.CloseComponent();
    }

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Registration with the cascading tracker, made once in OnInitializedAsync and disposed in
    /// Dispose.
    /// </summary>
    FreshnessSource? _freshnessSource;

    /// <summary>
    /// Called by the freshness tracker. InvokeAsync runs the re-render on the component's
    /// dispatcher, since the tracker may call in from elsewhere.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The worklist, for someone who works in a spreadsheet and has to key each change into
    /// Executive Connect rather than confirming it here. The name, the position, when it takes effect and why,
    /// so the row can be found there by name.
    /// Read from <c>_rows</c>, so what is exported is what is on the screen.</summary>
    private Task<byte[]> ExcelAsync()
    {
        // Columns in export order. The last day is written as day, short month name and four-digit
        // year in the NzCulture.Nz culture; Staff id comes last so each row can still be traced.
        IReadOnlyList<GridExportPart<PendingTerminationRow>> sheet =
        [
            XlsxSheet.Column<PendingTerminationRow>("Staff member", r => r.FullName),
            XlsxSheet.Column<PendingTerminationRow>("Position", r => r.RoleName),
            XlsxSheet.Column<PendingTerminationRow>("Last day", r => r.EffectiveDate.ToString("d MMM yyyy", NzCulture.Nz)),
            XlsxSheet.Column<PendingTerminationRow>("When", r => r.EffectiveLabel),
            XlsxSheet.Column<PendingTerminationRow>("Urgency", r => r.Urgency),
            XlsxSheet.Column<PendingTerminationRow>("Overdue", r => r.IsOverdue ? "Yes" : "No"),
            XlsxSheet.Column<PendingTerminationRow>("Reason", r => r.Reason),
            XlsxSheet.Column<PendingTerminationRow>("Requested", r => r.RequestedLine),
            XlsxSheet.Column<PendingTerminationRow>("Staff id", r => r.UserId),
        ];
        // Built synchronously and wrapped in a completed task to fit the Func<Task<byte[]>> that
        // the export button takes; CountSentence is passed in next to the sheet name.
        return Task.FromResult(XlsxSheet.Build("Pending terminations", CountSentence, "Pending terminations", sheet, _rows));
    }

    /// <summary>What the confirmation dialog asks, read from whichever row it is asking about.</summary>
    private string AskTitle => _asking is { } r ? TerminationPrompt.Title(r, confirming: true) : string.Empty;
    /// <summary>
    /// Both dialog texts use the confirming form of the prompt, because the dialog only ever asks
    /// about confirming.
    /// </summary>
    private string AskBody => _asking is { } r ? TerminationPrompt.Body(r, confirming: true) : string.Empty;
    private string AskLabel => TerminationPrompt.Label(confirming: true);

    /// <summary>Asks before ending a post. Confirming is the consequential act; withdrawing is not,
    /// because nothing has been ended yet.</summary>
    private void AskConfirm(PendingTerminationRow row)
    {
        // Refused while an action is in flight, so the dialog cannot queue a second call.
        if (_busyUserId is not null) return;
        _asking = row;
    }

    /// <summary>Only called from the dialog's confirm path, which is why it is not guarded the way
    /// <see cref="ActAsync"/> is: there is nothing else to go wrong between the question and the answer.</summary>
    private async Task AskedAndAnsweredAsync()
    {
        // _asking is copied and then cleared before the await, so the dialog closes at once
        // instead of staying open for the whole server call.
        var row = _asking;
        if (row is null) return;
        _asking = null;
        await ConfirmAsync(row);
    }

    private string WithdrawReason
    {
        // Turns the chosen reason back into its index as text; the third reason gives "2", and no
        // reason gives the empty string that selects the blank option.
        get => _withdrawForm.Reason is { } r ? TerminationWithdrawalReasons.All.ToList().IndexOf(r).ToString() : string.Empty;
        set => _withdrawForm = _withdrawForm with
        {
            Reason = int.TryParse(value, out var i) && i >= 0 && i < TerminationWithdrawalReasons.All.Count
                ? TerminationWithdrawalReasons.All[i]
                : null,
        };
    }

    private string WithdrawNote
    {
        get => _withdrawForm.Note;
        // Each edit replaces the record through a with-expression, so the reason and the note are
        // kept independently.
        set => _withdrawForm = _withdrawForm with { Note = value };
    }

    /// <summary>
    /// The only reason that makes the note required.
    /// </summary>
    private bool NoteNeeded => _withdrawForm.Reason == TerminationWithdrawalReason.Other;

    private void AskWithdraw(PendingTerminationRow row)
    {
        // Refused while an action is in flight. Opening one row's form closes any other, because
        // _withdrawing holds one id, and starts from a blank form.
        if (_busyUserId is not null) return;
        _withdrawing = row.UserId;
        _withdrawForm = new PayrollWithdrawForm(Reason: null, Note: null);
        _focusWithdrawReason = true;
    }

    private void KeepRequest(int userId)
    {
        // Refused while an action is in flight, so the form cannot be closed under a running
        // withdrawal.
        if (_busyUserId is not null) return;
        _withdrawing = null;
        _withdrawForm = new PayrollWithdrawForm(Reason: null, Note: null);
        _refocusWithdrawOf = userId;
    }

    private void WithdrawKeyDown(KeyboardEventArgs e)
    {
        // Any key other than Escape, or Escape with no form open, does nothing.
        if (e.Key == "Escape" && _withdrawing is { } userId)
            KeepRequest(userId);
    }

    /// <summary>
    /// Focus is moved here because the target element exists only after the render that follows the
    /// state change. Each flag is cleared before the await so a later render does not repeat it,
    /// and a failure to focus is ignored. If both flags are set, only the select is focused.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_focusWithdrawReason)
        {
            _focusWithdrawReason = false;
            try { await _withdrawReasonRef.FocusAsync(); } catch { }
        }
        else if (_refocusWithdrawOf is { } userId)
        {
            _refocusWithdrawOf = null;
            // If no button was ever captured for that id, nothing is focused.
            if (_withdrawButtons.TryGetValue(userId, out var button))
                try { await button.FocusAsync(); } catch { }
        }
    }

    /// <summary>Told when the count arrives or changes, so the nav badge is not waiting for the
    /// visitor to open this pane.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    /// <summary>
    /// With 3 rows this reads "3 terminations waiting to be confirmed". While loading, or after a
    /// failure, it gives the general sentence without a count.
    /// </summary>
    private string CountSentence => _loading || _failure is not null
        ? "Terminations waiting to be confirmed"
        : _rows.Count switch
        {
            0 => "No terminations waiting to be confirmed",
            1 => "1 termination waiting to be confirmed",
            _ => $"{_rows.Count} terminations waiting to be confirmed",
        };


    protected override async Task OnInitializedAsync()
    {
        // The null check keeps a second initialisation from registering twice with the tracker.
        if (_freshnessSource == null)
            _freshnessSource = Freshness?.Register(RefreshForPillAsync);

        // Without an account id it leaves for the root page and never loads, so _loading stays
        // true and only the loading state is shown.
        if (Auth.UserAccountId is null) { Nav.NavigateTo("/", replace: false); return; }
        await LoadAsync();
    }

    /// <summary>
    /// Also used as the retry and as the reload after a successful action. It clears row failures
    /// as well and renders the loading state at once, before the first await.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        _failure = null;
        _rowFailure = null;
        _rowFailureUserId = null;
        StateHasChanged();

        try
        {
            // The third argument applies the fetched rows and the fourth clears loading and
            // re-renders; the catch below handles a fetch that throws.
            await Kept.RunAsync(
                "payroll.terminations",
                () => Api.GetPendingTerminationsAsync(),
                rows =>
                {
                    // Tells the freshness tracker that fresh data has arrived.
                    _freshnessSource?.Loaded();
                    // Soonest first, so the one that is overdue is at the top of the list rather than
                    // somewhere in the middle of it.
                    _rows = rows
                        .OrderBy(r => r.EffectiveDate)
                        .Select(r => PendingTerminationRow.From(r))
                        .ToList();
                },
                () => { _loading = false; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // The list is emptied so a failed load leaves no stale rows behind the error.
            _failure = ex.ToUserMessage();
            _rows = new();
        }
        finally
        {
            // Clearing busy here is what ends a successful action, since ActAsync reloads through
            // this method instead of clearing busy itself.
            _loading = false;
            _busyUserId = null;
            _busyAction = null;
            // Good only once the worklist has been read.
            await CountChanged.InvokeAsync(_failure is null ? _rows.Count : null);
        }
    }

    /// <summary>
    /// Reached only from the dialog's confirm path; ActAsync supplies the lock, the status and the
    /// reload.
    /// </summary>
    private Task ConfirmAsync(PendingTerminationRow row) =>
        ActAsync(row, ConfirmAction, () => Api.ConfirmTerminationAsync(row.UserId));

    private async Task WithdrawAsync(PendingTerminationRow row)
    {
        // Ignores a call for a row whose form is not open, or whose form cannot be submitted,
        // without relying on the button being disabled.
        if (_withdrawing != row.UserId || !_withdrawForm.CanSubmit) return;
        // The request is built from the form as it stands before the call starts.
        var request = _withdrawForm.BuildRequest();
        await ActAsync(row, CancelAction, () => Api.CancelTerminationAsync(row.UserId, request));
        // Closed only once the server has accepted it: after a failure the reason has to stay in the box,
        // where someone can fix what the message says is wrong with it.
        if (_rowFailureUserId != row.UserId)
        {
            _withdrawing = null;
            _withdrawForm = new PayrollWithdrawForm(Reason: null, Note: null);
        }
    }

    /// <summary>
    /// Shared by confirm and withdraw. On success it reloads the whole list, which also clears
    /// busy; on failure it keeps the list and records the message against the row.
    /// </summary>
    private async Task ActAsync(PendingTerminationRow row, string action, Func<Task> act)
    {
        // The lock: a second action while one is in flight returns at once, without touching any
        // state.
        if (_busyUserId is not null) return;
        _busyUserId = row.UserId;
        _busyAction = action;
        // A new attempt clears the previous row's message before it starts.
        _rowFailure = null;
        _rowFailureUserId = null;

        // The status is disposed when the method ends, whichever way the call went.
        using var status = SaveStatus.Begin($"{action} · {row.FullName}");
        try
        {
            await act();
            await status.SucceededAsync();
            // The reload shows the server's view after the change; its finally block clears
            // _busyUserId and _busyAction.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            // Busy is cleared here because no reload follows a failure. _rowFailureUserId is what
            // WithdrawAsync checks to keep the form open with its contents.
            _rowFailure = ex.ToUserMessage();
            await status.FailedAsync(_rowFailure);
            _rowFailureUserId = row.UserId;
            _busyUserId = null;
            _busyAction = null;
        }
    }

    /// <summary>
    /// The thing being withdrawn, so the register banner can say so: a decision half-made should not be
    /// backgrounded as though it were an ordinary change of view. It is the <em>reason</em> that counts as
    /// entered, not the window being open; <see cref="AskWithdraw"/> opens it with a blank form.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors?.Track(() =>
        _withdrawing is not null
        && (_withdrawForm.Reason is not null || !string.IsNullOrWhiteSpace(_withdrawForm.Note))
            ? "Withdraw a termination request"
            : null, Lifetime?.Closed ?? default);

    public void Dispose()
    {
        // Releases the freshness registration and the editor tracking; either may be null if it
        // was never created.
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>Opens the person's profile, which is where the termination can be confirmed or withdrawn with every
    /// other consequence in view; this is only the worklist, not a place to make a decision about someone blind.</summary>
    private void OpenProfile(PendingTerminationRow row) =>
        Nav.NavigateTo($"/people/{row.UserId}", replace: false);
}
