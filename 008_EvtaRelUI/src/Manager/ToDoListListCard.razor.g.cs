#pragma warning disable 1591

namespace EvtaRel.UI.Manager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Raldalio.Client;
    using Raldalio.Core.Time;

    public class ToDoListListCard : ComponentBase, IDisposable
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "dsb-ac");
            __builder.AddAttribute(2, "data-warn", _rows.Any(r => r.Urgent) ? "1" : null);
            __builder.OpenElement(3, "button");
            __builder.AddAttribute(4, "type", "button");
            __builder.AddAttribute(5, "class", "dsb-ac-h");
            __builder.AddAttribute(6, "title", "Open your To do list");
            __builder.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Nav.NavigateTo("/to-do-list")));
            __builder.OpenElement(8, "span");
            __builder.AddAttribute(9, "class", "dsb-fig-l");
            __builder.AddContent(10, ToDoListCardKinds.Title(Kinds));
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n        ");
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "dsb-ac-n");
            __builder.AddContent(14, Count.Latest is null ? "–" : _rows.Count.ToString("N0"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\r\n    ");
            __builder.OpenElement(16, "span");
            __builder.AddAttribute(17, "class", "dsb-fig-s");
            __builder.AddAttribute(18, "data-drop", "2");
            __builder.AddContent(19, Line);
            __builder.CloseElement();
            if (Count.Latest is null)
            {
                __builder.OpenElement(20, "span");
                __builder.AddAttribute(21, "class", "dsb-ac-none");
                __builder.AddContent(22, _failed ? "The To do list could not be read just now" : "Reading your To do list");
                __builder.CloseElement();
            }
            else if (_rows.Count == 0)
            {
                __builder.OpenElement(23, "span");
                __builder.AddAttribute(24, "class", "dsb-ac-none");
                __builder.AddContent(25, Kinds is { Count: > 0 } ? "Nothing waiting: " + ToDoListCardKinds.Showing(Kinds!) : "Nothing is waiting for you");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(26, "ul");
                __builder.AddAttribute(27, "class", "dsb-ac-rows");
                foreach (var row in _rows.Take(MaxRows))
                {
                    var r = row;
                    __builder.OpenElement(28, "li");
                    __builder.AddAttribute(29, "class", "dsb-ac-r");
                    __builder.AddAttribute(30, "data-drop", "4");
                    __builder.AddAttribute(31, "data-row", "1");
                    __builder.AddAttribute(32, "data-warn", r.Urgent ? "1" : null);
                    __builder.OpenElement(33, "button");
                    __builder.AddAttribute(34, "type", "button");
                    __builder.AddAttribute(35, "class", "dsb-il-b");
                    __builder.AddAttribute(36, "title", "Open " + r.What + ": " + r.Client);
                    __builder.AddAttribute(37, "disabled", string.IsNullOrEmpty(r.Route));
                    __builder.AddAttribute(38, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Nav.NavigateTo(r.Route)));
                    __builder.OpenElement(39, "span");
                    __builder.AddAttribute(40, "class", "dsb-ac-rt");
                    __builder.AddContent(41, r.What + " · " + r.Client);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(42, "\r\n                        ");
                    __builder.OpenElement(43, "span");
                    __builder.AddAttribute(44, "class", "dsb-ac-rn");
                    __builder.AddContent(45, Note(r));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(46, "\r\n        ");
                __builder.OpenElement(47, "span");
                __builder.AddAttribute(48, "class", "dsb-ac-more");
                __builder.AddAttribute(49, "data-more", Math.Max(0, _rows.Count - MaxRows));
                __builder.AddAttribute(50, "hidden", _rows.Count <= MaxRows);
                __builder.AddContent(51, $"{_rows.Count - MaxRows:N0} more");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        #pragma warning restore 1998

    private const int MaxRows = 30;

    [Parameter] public IReadOnlyList<string>? Kinds { get; set; }

    // When the cards share a page, each says which routines it holds in its
    // own words.
    private string? Line => Kinds is { Count: > 0 }
        ? ToDoListCardKinds.Showing(Kinds)
        : "Everything waiting for you, urgent first";

    private IReadOnlyList<ToDoListRow> _rows = Array.Empty<ToDoListRow>();
    private bool _failed;

    // Which routine the row is about, and how long ago it came in, in one
    // line.
    private static string Note(ToDoListRow row) => string.Join(" · ",
        new[] { row.Record, row.AgeLabel }.Where(s => !string.IsNullOrWhiteSpace(s)));

    // Reads the count only when nothing has read it yet, and remembers when
    // that read came back empty so the strip can say it failed.
    protected override async Task OnInitializedAsync()
    {
        Count.Read += Landed;
        if (Count.Latest is null)
        {
            await Count.RefreshAsync(Api);
            _failed = Count.Latest is null;
        }
    }

    protected override void OnParametersSet() =>
        _rows = ToDoListCardKinds.Ordered(ToDoListCardKinds.Work(Count.Latest, Kinds!));

    private void Landed() => InvokeAsync(() =>
    {
        _failed = false;
        _rows = ToDoListCardKinds.Ordered(ToDoListCardKinds.Work(Count.Latest, Kinds!));
        StateHasChanged();
    });

    public void Dispose() => Count.Read -= Landed;

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager Nav { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IRaldalioApiClient Api { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ToDoListCount Count { get; set; } = default!;
    }
}
#pragma warning restore 1591
