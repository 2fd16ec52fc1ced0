#pragma warning disable 1591

namespace EvtaRel.UI.Manager
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Raldalio.Application.DTOs.AppointmentCentre;
    using Raldalio.Client;
    using EvtaRel.UI.Components;

    public class UrgentFollowUpSheet : ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::EvtaRel.UI.Components.DsConfirm>(0);
            __builder.AddComponentParameter(1, "Open", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(Row is not null));
            __builder.AddComponentParameter(2, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Row is null ? string.Empty : UrgentToDoListRows.Title(Row)));
            __builder.AddComponentParameter(3, "Body", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Row is null ? string.Empty : UrgentToDoListRows.Next(Row)));
            __builder.AddComponentParameter(4, "ConfirmLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_busy ? "Saving…" : "Followed up"));
            __builder.AddComponentParameter(5, "ConfirmDisabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(_busy || _note.Trim().Length == 0));
            __builder.AddComponentParameter(6, "CancelLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(CancelLabel));
            __builder.AddComponentParameter(7, "AltLabel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Opens && Row is not null ? UrgentToDoListRows.OpenLabel(Row) : null));
            __builder.AddComponentParameter(8, "Floats", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(Floats));
            __builder.AddComponentParameter(9, "OnConfirm", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, SaveAsync)));
            __builder.AddComponentParameter(10, "OnCancel", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, Cancel)));
            __builder.AddComponentParameter(11, "OnAlt", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, OpenAsync)));
            __builder.AddAttribute(12, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                if (Row is { } row)
                {
                    if (row.Summary is { } summary)
                    {
                        __builder2.OpenElement(13, "p");
                        __builder2.AddAttribute(14, "class", "tdl-urgent-summary");
                        __builder2.AddContent(15, summary);
                        __builder2.CloseElement();
                    }
                    else
                    {
                        __builder2.OpenElement(16, "ul");
                        __builder2.AddAttribute(17, "class", "tdl-urgent-lines");
                        foreach (var line in row.Lines ?? Array.Empty<string>())
                        {
                            __builder2.OpenElement(18, "li");
                            __builder2.AddContent(19, line);
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                    }

                    if (UrgentToDoListRows.QuickAnswers(row) is { Count: > 0 } answers)
                    {
                        __builder2.OpenElement(20, "fieldset");
                        __builder2.AddAttribute(21, "class", "tdl-quick");
                        __builder2.OpenElement(22, "legend");
                        __builder2.AddContent(23, "Answer in one press");
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(24, "\r\n                ");
                        __builder2.OpenElement(25, "div");
                        __builder2.AddAttribute(26, "class", "tdl-quick-row");
                        foreach (var answer in answers)
                        {
                            __builder2.OpenElement(27, "button");
                            __builder2.AddAttribute(28, "type", "button");
                            __builder2.AddAttribute(29, "class", "pctl");
                            __builder2.AddAttribute(30, "aria-disabled", _busy ? "true" : null);
                            __builder2.AddAttribute(31, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => FollowUpAsync(answer)));
                            __builder2.AddContent(32, answer);
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }

                    __builder2.OpenElement(33, "label");
                    __builder2.AddAttribute(34, "class", "tdl-reason");
                    __builder2.OpenElement(35, "span");
                    __builder2.AddAttribute(36, "class", "tdl-reason-label");
                    __builder2.AddContent(37, "What did you do?");
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(38, "\r\n            ");
                    __builder2.OpenElement(39, "textarea");
                    __builder2.AddAttribute(40, "class", "tdl-reason-box");
                    __builder2.AddAttribute(41, "rows", "3");
                    __builder2.AddAttribute(42, "maxlength", UrgentToDoListRows.NoteMaxLength);
                    __builder2.AddAttribute(43, "spellcheck", "true");
                    __builder2.AddAttribute(44, "lang", "en-NZ");
                    __builder2.AddAttribute(45, "readonly", _busy);
                    __builder2.AddAttribute(46, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_note));
                    __builder2.AddAttribute(47, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _note = __value, _note));
                    __builder2.SetUpdatesAttributeName("value");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    if (_failure is { } failure)
                    {
                        __builder2.OpenElement(48, "p");
                        __builder2.AddAttribute(49, "class", "tdl-reason-fail");
                        __builder2.AddAttribute(50, "role", "alert");
                        __builder2.AddContent(51, failure);
                        __builder2.CloseElement();
                    }

                    if (row.Summary is not null && row.Lines is { Count: > 0 } fullLines)
                    {
                        __builder2.OpenElement(52, "details");
                        __builder2.AddAttribute(53, "class", "tdl-urgent-more");
                        __builder2.AddAttribute(54, "open", _showLines);
                        __builder2.OpenElement(55, "summary");
                        __builder2.AddAttribute(56, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleLines));
                        __builder2.AddEventPreventDefaultAttribute(57, "onclick", true);
                        __builder2.AddContent(58, _showLines ? "Hide the routines" : UrgentToDoListRows.ShowLines(row));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(59, "\r\n                ");
                        __builder2.OpenElement(60, "ul");
                        __builder2.AddAttribute(61, "class", "tdl-urgent-lines");
                        foreach (var full in fullLines)
                        {
                            __builder2.OpenElement(62, "li");
                            __builder2.AddContent(63, full);
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                }
            }));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

    // The summary line opens and shuts the full list of routines.
    private void ToggleLines() => _showLines = !_showLines;

    protected override void OnParametersSet()
    {
        if (Row?.Key == _for)
        {
            return;
        }

        _for = Row?.Key;
        _note = string.Empty;
        _showLines = false;
        _failure = null;
    }

    [Inject] private ToDoListCount ToDoList { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    [Parameter] public ToDoListRow? Row { get; set; }

    // Whether to offer opening the row's own work beside the answer.
    [Parameter] public bool Opens { get; set; }

    // The popup floats above the whole page; in-page uses leave this false
    // and stay inside their own work surfaces.
    [Parameter] public bool Floats { get; set; }

    // A caller may rename Cancel, as the popup does with "Not now".
    [Parameter] public string CancelLabel { get; set; } = "Cancel";

    [Parameter] public EventCallback<ToDoListRow> OnFollowedUp { get; set; }

    [Parameter] public EventCallback<ToDoListRow> OnClose { get; set; }

    [Parameter] public EventCallback<ToDoListRow> OnOpen { get; set; }

    private string _note = string.Empty;
    private string? _failure;
    private bool _busy;
    private string? _for;
    private bool _showLines;

    private Task SaveAsync() => FollowUpAsync(null);

    // A quick answer saves at once, together with any note already written;
    // a press while a save is in flight does nothing.
    private async Task FollowUpAsync(string? answer)
    {
        if (!_busy && Row is { FollowUpKind: { } kind, FollowUpRef: { } reference } row)
        {
            var note = answer is null ? _note.Trim() : UrgentToDoListRows.QuickNote(answer, _note);
            if (note.Length == 0)
            {
                _failure = "Say what you did to follow it up.";
                return;
            }

            _failure = null;
            _busy = true;
            try
            {
                await Api.FollowUpUrgentAsync(new ApptFollowUpRequest
                {
                    Kind = kind,
                    Ref = reference,
                    Note = note
                });

                // The follow-up has landed, so the row leaves the list.
                ToDoList.FollowedUp(row.Key);
                await OnFollowedUp.InvokeAsync(row);
            }
            catch (Exception ex)
            {
                _failure = UrgentToDoListRows.FollowUpFailure(ex);
            }
            finally
            {
                _busy = false;
            }
        }
    }

    // Closing does nothing while a save is in flight.
    private async Task Cancel()
    {
        if (!_busy && Row is { } row)
        {
            await OnClose.InvokeAsync(row);
        }
    }

    private async Task OpenAsync()
    {
        if (!_busy && Row is { } row)
        {
            await OnOpen.InvokeAsync(row);
        }
    }
    }
}
#pragma warning restore 1591
