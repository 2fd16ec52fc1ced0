/*
 * Shows a meeting's tables and lets the user deal people onto them, add, rename and remove tables,
 * and open printable table cards. Every action calls the API client, clears or sets _problem for
 * the inline error, and invokes OnChanged only after a successful call. The pane never writes to
 * Meeting, so new or changed tables appear only once a fresh Meeting arrives as a parameter.
 * Rename, removal and the cards dialog are each driven by one field (_renaming, _removing,
 * _cards): setting it opens that UI, and clearing it closes it. While a rename is open, the editor
 * registry is given a label for it.
 */
using Raldalio.Application.DTOs.Meetings;
using QRCoder;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Core.Meetings;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// The tables of a meeting, and how the people get dealt onto them.
/// A table is a name, where it is, and its code, shown and printable on a card.
/// Dealing is offered two ways: at random, or by team.
/// </summary>
public class MeetingTeamsPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Its Closed token, or CancellationToken.None when no lifetime is cascaded, is handed to the
    /// editor tracking in OnInitialized.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Everything rendered is read from this value, including the table list, codes and guest
    /// settings; the pane only reads it.
    /// </summary>
    [Parameter, EditorRequired] public MeetingDetailDto Meeting { get; set; } = null!;
    /// <summary>
    /// Raised after a deal, add, rename or remove succeeds. It is not raised when the call throws
    /// or a deal returns a Problem.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// _problem is the latest error, cleared at the start of each API action. _name and _hint hold
    /// the rename inputs' text. _dealt is the status line shown after a deal.
    /// </summary>
    string? _problem, _name, _hint, _dealt;
    /// <summary>
    /// Id of the table being renamed, or null. Because there is only one field, just one row can be
    /// in edit mode at a time.
    /// </summary>
    int? _renaming;
    /// <summary>
    /// The table waiting for removal confirmation. While it is non-null, the DsConfirm dialog is
    /// open.
    /// </summary>
    MeetingTableDto? _removing;

    /// <summary>Built only when the cards are asked for; rebuilding them every render would be wasted, and the QR can be slow.</summary>
    List<(string Name, string Hint, string Code, string? Qr)>? _cards;

    protected override void OnInitialized()
    {
        // The callback returns a label only while a rename is open, and null otherwise. The
        // returned handle is kept so Dispose can release it.
        _tracked = Editors.Track(() => _renaming is not null ? "Rename a meeting table" : null,
            Lifetime?.Closed ?? CancellationToken.None);
    }

    IDisposable? _tracked;
    /// <summary>
    /// Null-conditional, so disposing before OnInitialized has stored a handle does nothing.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mt-teams");

        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "mt-acts");
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "mt-teams-how");
        __builder.AddContent(6, MeetingsCentreRules.TeamsByWord(Meeting.TeamsBy));
        __builder.AddMarkupContent(7, " · room code ");
        __builder.OpenElement(8, "b");
        __builder.AddAttribute(9, "class", "mt-mono");
        __builder.AddContent(10, MeetingsCentreRules.ShowCode(Meeting.RoomCode));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(11, "<span class=\"mt-sp\"></span>");
        // Both deal buttons appear only when the meeting is not Closed and has at least one table.
        // Add always shows, and Table cards shows but is disabled with zero tables.
        if (Meeting.Status != MeetingStatus.Closed && Meeting.Tables.Count > 0)
        {
            __builder.OpenComponent<DsButtonControl>(12);
            __builder.AddComponentParameter(13, "Label", "Deal the tables at random");
            __builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, () => DealAsync(true)));
            __builder.CloseComponent();
            __builder.OpenComponent<DsButtonControl>(16);
            __builder.AddComponentParameter(17, "Label", "Deal by Raldalio team");
            __builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, () => DealAsync(false)));
            __builder.CloseComponent();
        }
        __builder.OpenComponent<DsButtonControl>(19);
        __builder.AddComponentParameter(20, "Label", "Add a table");
        __builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, AddAsync));
        __builder.CloseComponent();
        __builder.OpenComponent<DsButtonPrimary>(23);
        __builder.AddComponentParameter(24, "Label", "Table cards");
        __builder.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create(this, CardsAsync));
        __builder.AddComponentParameter(26, "Disabled", Meeting.Tables.Count == 0);
        __builder.CloseComponent();
        __builder.CloseElement();

        if (_problem is { } problem)
        {
            __builder.OpenComponent<DsStateInlineError>(27);
            __builder.AddComponentParameter(28, "Title", "That did not work");
            __builder.AddComponentParameter(29, "Message", problem);
            __builder.CloseComponent();
        }
        if (_dealt is { } dealt)
        {
            __builder.OpenElement(30, "p");
            __builder.AddAttribute(31, "class", "mt-action");
            __builder.AddAttribute(32, "role", "status");
            __builder.AddContent(33, dealt);
            __builder.CloseElement();
        }
        if (Meeting.Tables.Count == 0)
            __builder.AddMarkupContent(34, "<p class=\"dhint\">No tables. With none, everyone plays for themselves and the scores are by person.</p>");

        __builder.OpenElement(35, "ul");
        __builder.AddAttribute(36, "class", "mt-tables");
        // Rows are ordered by Number whatever the order of Meeting.Tables. CardsAsync uses the
        // same order, so cards match the list.
        foreach (var table in Meeting.Tables.OrderBy(t => t.Number))
        {
            __builder.OpenElement(37, "li");
            __builder.AddAttribute(38, "class", "mt-table");
            // Passing null omits the attribute, so data-on="1" is present only on tables someone
            // has joined.
            __builder.AddAttribute(39, "data-on", table.JoinedCount > 0 ? "1" : null);
            __builder.OpenElement(40, "span");
            __builder.AddAttribute(41, "class", "mt-table-n");
            __builder.AddContent(42, table.Number);
            __builder.CloseElement();
            // Only the row whose Id matches _renaming shows inputs. Pressing Rename on another row
            // moves edit mode there and reloads _name and _hint from that table, dropping any
            // unsaved typing.
            if (_renaming == table.Id)
            {
                __builder.OpenElement(43, "input");
                __builder.AddAttribute(44, "class", "mt-table-in");
                __builder.AddAttribute(45, "maxlength", "60");
                __builder.AddAttribute(46, "placeholder", $"Table {table.Number}");
                __builder.AddAttribute(47, "aria-label", $"Name of table {table.Number}");
                __builder.AddAttribute(48, "value", _name);
                // Each keystroke updates _name, and the value attribute renders it back, keeping
                // the field and the field's state in step.
                __builder.AddAttribute(49, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _name = e.Value?.ToString(); }));
                // Both inputs share RenameKey, so Enter in either saves both name and hint.
                __builder.AddAttribute(50, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => RenameKey(e, table)));
                __builder.CloseElement();
                __builder.OpenElement(52, "input");
                __builder.AddAttribute(53, "class", "mt-table-in");
                __builder.AddAttribute(54, "maxlength", "80");
                __builder.AddAttribute(55, "placeholder", "Where it is");
                __builder.AddAttribute(56, "aria-label", $"Where table {table.Number} is");
                __builder.AddAttribute(57, "value", _hint);
                __builder.AddAttribute(58, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _hint = e.Value?.ToString(); }));
                __builder.AddAttribute(59, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => RenameKey(e, table)));
                __builder.CloseElement();
                __builder.OpenComponent<DsButtonPrimary>(61);
                __builder.AddComponentParameter(62, "Label", "Save");
                __builder.AddComponentParameter(63, "Size", "small");
                __builder.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create(this, () => RenameAsync(table)));
                __builder.CloseComponent();
                __builder.OpenComponent<DsButtonControl>(66);
                __builder.AddComponentParameter(67, "Label", "Cancel");
                // Cancel only clears _renaming. The stale _name and _hint are overwritten the next
                // time Rename is pressed.
                __builder.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create(this, () => { _renaming = null; }));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(69, "span");
                __builder.AddAttribute(70, "class", "mt-table-t");
                __builder.OpenElement(71, "b");
                // A null, empty or whitespace name falls back to the number: table 3 shows "Table
                // 3". CardsAsync applies the same fallback.
                __builder.AddContent(72, string.IsNullOrWhiteSpace(table.Name) ? $"Table {table.Number}" : table.Name);
                __builder.CloseElement();
                __builder.OpenElement(73, "span");
                __builder.AddContent(74, table.Hint ?? "");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(76, "span");
                __builder.AddAttribute(77, "class", "mt-table-code mt-mono");
                __builder.AddAttribute(78, "title", "This table's code");
                // Display form of the table code, built from the room code and table number.
                __builder.AddContent(79, MeetingRules.ShowTableCode(Meeting.RoomCode, table.Number));
                __builder.CloseElement();
                __builder.OpenElement(81, "span");
                __builder.AddAttribute(82, "class", "mt-table-j");
                // JoinedCount 0 reads "Nobody yet"; 4 reads "4 joined".
                __builder.AddContent(83, table.JoinedCount == 0 ? "Nobody yet" : $"{table.JoinedCount} joined");
                __builder.CloseElement();
                __builder.OpenComponent<DsButtonControl>(85);
                __builder.AddComponentParameter(86, "Label", "Rename");
                __builder.AddComponentParameter(87, "OnClick", EventCallback.Factory.Create(this, () =>
                {
                    // Seeds the inputs with the current values, so saving unchanged text keeps the
                    // name and hint.
                    _renaming = table.Id;
                    _name = table.Name;
                    _hint = table.Hint;
                }));
                __builder.CloseComponent();
                __builder.OpenComponent<DsButtonControl>(89);
                __builder.AddComponentParameter(90, "Label", "Remove");
                // Nothing is deleted here. It only opens the confirmation, and RemoveAsync does
                // the work.
                __builder.AddComponentParameter(91, "OnClick", EventCallback.Factory.Create(this, () => { _removing = table; }));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenComponent<DsDialog>(93);
        // The dialog is open exactly while _cards is non-null. Closing nulls it, so the next open
        // rebuilds the cards from the current Meeting.
        __builder.AddComponentParameter(94, "Open", _cards is not null);
        __builder.AddComponentParameter(95, "Title", "Table cards");
        __builder.AddComponentParameter(96, "Sub", "One a table. Print them and stand one on each table.");
        __builder.AddComponentParameter(97, "OnClose", EventCallback.Factory.Create(this, () => { _cards = null; }));
        __builder.AddComponentParameter(98, "Large", true);
        __builder.AddComponentParameter(99, "Class", "mt-cardsdlg");
        __builder.AddAttribute(100, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // Renders nothing while no cards have been built.
            if (_cards is not { } cards) return;

            __builder2.OpenElement(101, "div");
            __builder2.AddAttribute(102, "class", "mt-acts mt-noprint");
            __builder2.OpenComponent<DsButtonPrimary>(103);
            __builder2.AddComponentParameter(104, "Label", "Print");
            __builder2.AddComponentParameter(105, "OnClick", EventCallback.Factory.Create(this, PrintAsync));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(107, "<span class=\"dhint\">The cards print on their own, as many to a page as fit.</span>");
            __builder2.CloseElement();

            __builder2.OpenElement(109, "div");
            __builder2.AddAttribute(110, "class", "mt-cards");
            foreach (var card in cards)
            {
                __builder2.OpenElement(111, "div");
                __builder2.AddAttribute(112, "class", "mt-cardp");
                __builder2.OpenElement(113, "span");
                __builder2.AddAttribute(114, "class", "mt-cardp-k");
                __builder2.AddContent(115, Meeting.Title);
                __builder2.CloseElement();
                __builder2.OpenElement(117, "span");
                __builder2.AddAttribute(118, "class", "mt-cardp-t");
                __builder2.AddContent(119, card.Name);
                __builder2.CloseElement();
                __builder2.OpenElement(121, "span");
                __builder2.AddAttribute(122, "class", "mt-cardp-h");
                __builder2.AddContent(123, card.Hint);
                __builder2.CloseElement();
                __builder2.OpenElement(125, "span");
                __builder2.AddAttribute(126, "class", "mt-cardp-code");
                __builder2.AddContent(127, card.Code);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(129, "<span class=\"mt-cardp-how\">In the Raldalio app, press <b>Join the meeting</b> and type this code</span>");
                if (card.Qr is { } qr)
                {
                    __builder2.OpenElement(130, "span");
                    __builder2.AddAttribute(131, "class", "mt-cardp-qr");
                    // qr is SVG markup from QRCoder. Wrapping it in MarkupString renders it as an
                    // image instead of escaped text.
                    __builder2.AddContent(132, new MarkupString(qr));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(134, "<span class=\"mt-cardp-how\">No app? Scan to join as a guest</span>");
                }
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();

        __builder.OpenComponent<DsConfirm>(136);
        __builder.AddComponentParameter(137, "Open", _removing is not null);
        // When nothing is pending, the null-conditional leaves the number blank. The dialog is
        // closed then anyway.
        __builder.AddComponentParameter(138, "Title", $"Remove table {_removing?.Number}?");
        __builder.AddComponentParameter(139, "ConfirmLabel", "Remove");
        __builder.AddComponentParameter(140, "Danger", true);
        // The property pattern is false for a null _removing, so the plain "card stops working"
        // text is also the default.
        __builder.AddComponentParameter(141, "Body", _removing is { JoinedCount: > 0 }
            ? "People have joined it; they will need to join another table."
            : "Its card stops working.");
        __builder.AddComponentParameter(142, "OnConfirm", EventCallback.Factory.Create(this, RemoveAsync));
        __builder.AddComponentParameter(143, "OnCancel", EventCallback.Factory.Create(this, () => { _removing = null; }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Clears the previous error and status first. The flag selects random (true) or by team
    /// (false). A returned Problem is shown without raising OnChanged. Otherwise a result.Count of
    /// 12 with random set gives "12 people dealt onto the tables at random. Each sees their
    /// table…". Exceptions become _problem via ToUserMessage.
    /// </summary>
    async Task DealAsync(bool random)
    {
        _problem = null; _dealt = null;
        try
        {
            var result = await Api.DealMeetingTablesAsync(Meeting.Id, random);
            if (result.Problem is not null) { _problem = result.Problem; return; }
            _dealt = $"{result.Count} people dealt onto the tables{(random ? " at random" : " by team")}. " +
                     "Each sees their table on their phone when they join.";
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Only the meeting id is sent, so the new table's number and details are left to the API. If
    /// the call throws, OnChanged is skipped.
    /// </summary>
    async Task AddAsync()
    {
        _problem = null;
        try { await Api.AddMeetingTableAsync(Meeting.Id); await OnChanged.InvokeAsync(); }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Any key other than Enter or Escape is ignored, leaving typing to oninput.
    /// </summary>
    async Task RenameKey(KeyboardEventArgs e, MeetingTableDto table)
    {
        if (e.Key == "Enter") await RenameAsync(table);
        else if (e.Key == "Escape") _renaming = null;
    }

    /// <summary>
    /// Blank trims both fields and turns blank text into null: "  Bar  " is saved as "Bar", and "
    /// " as null, which then displays as "Table N". _renaming is cleared only after the update
    /// succeeds, so on failure the inputs and typed text stay for a retry.
    /// </summary>
    async Task RenameAsync(MeetingTableDto table)
    {
        _problem = null;
        try
        {
            await Api.UpdateMeetingTableAsync(Meeting.Id, table.Id,
                new SaveMeetingTableRequest { Name = Blank(_name), Hint = Blank(_hint) });
            _renaming = null;
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    async Task RemoveAsync()
    {
        // The pending table is copied and _removing cleared before the await, so the dialog closes
        // at once and a second confirm finds null and returns.
        var removing = _removing; if (removing is null) return;
        _removing = null; _problem = null;
        try
        {
            // Uses the table's Id from the copied DTO, not its number. On failure the error shows
            // but the dialog does not reopen.
            await Api.DeleteMeetingTableAsync(Meeting.Id, removing.Id);
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Builds every card in one go and stores the list in _cards, which opens the dialog. If
    /// fetching the desk fails, joinAddress stays null and the cards are built without QR codes.
    /// </summary>
    async Task CardsAsync()
    {
        string? joinAddress = null;
        try { joinAddress = (await Api.GetMeetingDeskAsync(Meeting.Id)).JoinAddress; } catch { /* the desk address is what the QR is for */ }

        _cards = Meeting.Tables.OrderBy(t => t.Number).Select(t =>
        {
            // The raw table code goes into the join link, while the card text uses ShowTableCode's
            // display form.
            var code = MeetingRules.TableCode(Meeting.RoomCode, t.Number);
            string? qr = null;
            // A QR is made only when guests may join and a join address is known. Otherwise Qr is
            // null and the card shows just the code and app instructions.
            if (Meeting.GuestsMayJoin && joinAddress is not null)
                try
                {
                    var page = joinAddress;
                    using var generator = new QRCodeGenerator();
                    var attendCode = Meeting.AttendCode;
                    // The link is the join address, a slash and the table code, with "?a=" and the
                    // attend code appended only when the attend code is non-empty. ECC level M is
                    // used.
                    using var data = generator.CreateQrCode(attendCode is { Length: > 0 } ? $"{page}/{code}?a={attendCode}" : page + "/" + code, QRCodeGenerator.ECCLevel.M);
                    // Four pixels per module, black on white, with the quiet zone drawn. ViewBox
                    // sizing lets the SVG scale with the card's CSS instead of a fixed size.
                    qr = new SvgQRCode(data).GetGraphic(4, "#000000", "#ffffff", true, SvgQRCode.SizingMode.ViewBoxAttribute);
                }
                catch { /* without a QR the printed card still carries the code */ }

            // Tuple order matches _cards: display name, hint (empty when null), display code, and
            // optional QR.
            return (string.IsNullOrWhiteSpace(t.Name) ? $"Table {t.Number}" : t.Name, t.Hint ?? "", MeetingRules.ShowTableCode(Meeting.RoomCode, t.Number), qr);
        }).ToList();
    }

    async Task PrintAsync()
    {
        // Asks the browser to print the page. JS errors, a disconnected circuit and
        // InvalidOperationException are swallowed, so a failed print leaves the dialog open with
        // no message.
        try { await Js.InvokeVoidAsync("window.print"); }
        catch (Exception ex) when (ex is JSException or InvalidOperationException or JSDisconnectedException) { }
    }

    /// <summary>
    /// Returns null for null, empty or whitespace input, and the trimmed text otherwise.
    /// </summary>
    static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
