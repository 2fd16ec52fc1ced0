/*
 * Shows who is signed in right now, from rows the host has already loaded: an office strip above a
 * grid of those rows, then a sign-out confirm dialog. The grid shows only rows at the office named
 * by OfficeKey. Choosing "Sign out" on a row stores that row in _signingOut, and storing it opens
 * the dialog. Confirming calls the API; on success it clears the pick and passes the updated entry
 * to OnSignedOut so the host can reload. On failure the dialog stays open and its body shows why.
 */
namespace EvtaRel.UI.Visitors;

using Raldalio.Application.DTOs.Visitors;
using Raldalio.Client;
using Raldalio.Client.Visitors;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

/// <summary>
/// Who is in the building right now: an office pick over a grid of the rows
/// handed down, nothing fetched; reception can sign a row out.
/// </summary>
public class VisitorsOnSitePane : ComponentBase
{
    /// <summary>Who is in, already loaded. The host hands these down.</summary>
    [Parameter, EditorRequired] public List<VisitorLogEntryDto> OnSite { get; set; } = new();

    /// <summary>
    /// Offices is passed only to the office strip; the grid never reads it.
    /// </summary>
    [Parameter, EditorRequired] public List<VisitorOfficeDto> Offices { get; set; } = new();

    /// <summary>The office seen here, bound both ways.</summary>
    [Parameter] public string OfficeKey { get; set; } = "all";
    /// <summary>
    /// The strip's changes go straight to this callback, and this component never sets OfficeKey
    /// itself, so the view changes only when the host passes a new OfficeKey back.
    /// </summary>
    [Parameter] public EventCallback<string> OfficeKeyChanged { get; set; }

    /// <summary>Whether the rows offer sign out.</summary>
    [Parameter] public bool CanManage { get; set; }

    /// <summary>So the badge and the roll call behind it can repaint.</summary>
    [Parameter] public EventCallback<VisitorLogEntryDto> OnSignedOut { get; set; }

    /// <summary>
    /// Only SignOutAsync uses the API; every row comes in through parameters.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The row waiting to be confirmed. When it is not null the dialog is open, and its title is
    /// built from this row.
    /// </summary>
    private VisitorLogEntryDto? _signingOut;
    /// <summary>
    /// Failure text that replaces the usual dialog body. It stays until another row is picked, not
    /// when the dialog is cancelled.
    /// </summary>
    private string? _problem;

    /// <summary>
    /// Sequence numbers are fixed literals so the render diff stays stable. Two and Help use 28–41
    /// inside their own fragments.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The strip gets the full OnSite list, not the Rows already narrowed to one office.
        builder.OpenComponent<VisitorsOfficeStrip>(0);
        builder.AddComponentParameter(1, "OnSite", OnSite);
        builder.AddComponentParameter(2, "Offices", Offices);
        builder.AddComponentParameter(3, "Value", OfficeKey);
        builder.AddComponentParameter(4, "ValueChanged", OfficeKeyChanged);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "vi-gridslot");
        builder.OpenComponent<DsDataGrid<VisitorLogEntryDto>>(8);
        builder.AddComponentParameter(9, "StateKey", "visitors.onsite");
        builder.AddComponentParameter(10, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(11, "Columns", Columns);
        builder.AddComponentParameter(12, "Rows", Rows);
        // Rows are keyed by Id, so the grid can tell rows apart between renders.
        builder.AddComponentParameter(13, "RowKey", new Func<VisitorLogEntryDto, object>(r => r.Id));
        builder.AddComponentParameter(14, "SearchPlaceholder", "Search a name, company or who they are here to see");
        // The grid starts sorted on the "since" column, whose SortValue is the raw SignedInAt.
        builder.AddComponentParameter(15, "InitialSort", new GridSort("since", false));
        // Without CanManage the grid gets null, so rows offer no actions at all.
        builder.AddComponentParameter(16, "RowActions", CanManage ? new Func<VisitorLogEntryDto, IReadOnlyList<GridMenuItem>>(Actions) : null);
        builder.AddComponentParameter(17, "CountNoun", new GridCountNoun("person", "people"));
        builder.AddComponentParameter(18, "EmptyTitle", "Nobody is signed in");
        builder.AddComponentParameter(19, "EmptyNote", EmptyNote);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DsConfirm>(21);
        builder.AddComponentParameter(22, "Open", _signingOut is not null);
        // When nothing is picked, _signingOut?.FullName is null and joins as an empty string, so
        // building the title never throws.
        builder.AddComponentParameter(23, "Title", "Sign " + _signingOut?.FullName + " out?");
        builder.AddComponentParameter(24, "ConfirmLabel", "Sign out");
        builder.AddComponentParameter(25, "Body", SignOutBody);
        // Because this component is the callback's receiver, it re-renders after SignOutAsync
        // finishes. That is how a closed dialog or a new failure message appears.
        builder.AddComponentParameter(26, "OnConfirm", EventCallback.Factory.Create(this, SignOutAsync));
        // Cancelling only clears the pick, which closes the dialog.
        builder.AddComponentParameter(27, "OnCancel", EventCallback.Factory.Create(this, () => { _signingOut = null; }));
        builder.CloseComponent();
    }

    /// <summary>The rows seen here, narrowed to the office picked.</summary>
    private IReadOnlyList<VisitorLogEntryDto> Rows =>
        VisitorsCentreRules.AtOffice(OnSite, VisitorsCentreRules.OfficeOf(OfficeKey));

    /// <summary>What the empty grid says, told apart by the office pick.</summary>
    private string EmptyNote =>
        VisitorsCentreRules.OfficeOf(OfficeKey) is not null
            ? "Nobody is signed in at this office. Pick All offices to see the rest."
            : "Visitors appear here as they sign in at a kiosk, or as reception signs them in.";

    /// <summary>What the sign-out dialog says, or why the last try failed.</summary>
    private string SignOutBody =>
        _problem ?? "They leave the list of who is on site and the roll call. It is recorded as signed out by reception, now.";

    /// <summary>The row's actions.</summary>
    private IReadOnlyList<GridMenuItem> Actions(VisitorLogEntryDto row) => new[]
    {
        // A fresh pick starts without the last failure's words.
        new GridMenuItem("Sign out", () => { _problem = null; _signingOut = row; StateHasChanged(); })
    };

    /// <summary>
    /// Signs out the picked row and reports the result to the host.
    /// </summary>
    private async Task SignOutAsync()
    {
        // Copied to a local before the await, so the failure message still has the visitor's name
        // even if the pick is cleared meanwhile.
        var entry = _signingOut;
        // A confirm with no row picked does nothing.
        if (entry is null) { return; }
        try
        {
            // The API's returned entry, not the old row, is what goes to OnSignedOut.
            var after = await Api.VisitorSignOutByStaffAsync(entry.Id);
            // The pick is cleared only on success. After a failure the same row stays picked, so
            // confirming again tries again.
            _signingOut = null;
            await OnSignedOut.InvokeAsync(after);   // the badge and the roll call behind it repaint
        }
        catch (Exception ex)
        {
            // For example, a failure for "Jo Smith" shows "Jo Smith was not signed out." followed
            // by the clause built from the exception.
            _problem = $"{entry.FullName} was not signed out. {ex.ToClause()}";
        }
    }

    /// <summary>
    /// Read afresh on each render of the "since" column, so the second line there is worked out
    /// against the time of that render.
    /// </summary>
    private DateTime Now => DateTime.UtcNow;

    // A line over a smaller one, when there is one.
    private RenderFragment Two(string top, string? sub, string? tone = null) => builder2 =>
    {
        // Builds a span holding a top line and, below it, an optional smaller line.
        builder2.OpenElement(28, "span");
        builder2.AddAttribute(29, "class", "vi-two");
        builder2.OpenElement(30, "span");
        builder2.AddAttribute(31, "class", "vi-top");
        builder2.AddContent(32, top);
        builder2.CloseElement();
        // A null or empty sub draws only the top line. For example, a visitor with no company
        // shows just their name.
        if (sub is { Length: > 0 })
        {
            builder2.OpenElement(33, "span");
            builder2.AddAttribute(34, "class", "vi-sub");
            builder2.AddAttribute(35, "data-tone", tone);
            builder2.AddContent(36, sub);
            builder2.CloseElement();
        }
        builder2.CloseElement();
    };

    // A warning pill when the guest needs help to leave.
    private static RenderFragment Help(bool needs) => builder2 =>
    {
        // When no help is needed the fragment renders nothing, so the cell is blank.
        if (needs)
        {
            builder2.OpenElement(37, "span");
            builder2.AddAttribute(38, "class", "dout");
            builder2.AddAttribute(39, "data-t", "warn");
            builder2.AddMarkupContent(40, "<i aria-hidden=\"true\"></i>");
            builder2.AddContent(41, "Needs help to leave");
            builder2.CloseElement();
        }
    };

    /// <summary>
    /// Built anew on each read. Each column's Value is its text, and its Render, where set, draws
    /// the cell instead.
    /// </summary>
    private IReadOnlyList<GridColumn<VisitorLogEntryDto>> Columns => new[]
    {
        new GridColumn<VisitorLogEntryDto>
        {
            // The company becomes the name's second line through Two, and it is also set as Sub.
            Key = "name", Label = "Name", Width = "minmax(190px,1.2fr)", Noun = "name",
            Value = r => r.FullName, Sub = r => r.Company,
            Render = r => Two(r.FullName, r.Company)
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "who", FilterSection = "Who", Label = "Visitor or staff", Width = "minmax(110px,0.6fr)", Filter = true, Groupable = true, Noun = "kind",
            Value = VisitorsCentreRules.Who
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "host", FilterSection = "Who", Label = "Here to see", Width = "minmax(170px,1fr)", FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "person they are here to see",
            Value = r => r.HostName,
            Render = r => Two(r.HostName, VisitorsCentreRules.HostState(r), VisitorsCentreRules.HostTone(r))
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "told", FilterSection = "Who", Label = "Host told", Width = "minmax(100px,0.5fr)", Filter = true, Noun = "reply",
            Value = VisitorsCentreRules.HostState, HiddenAtFirst = true
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "mobile", Label = "Mobile", Width = "minmax(130px,0.6fr)", Noun = "mobile number", Groupable = false,
            Value = r => r.Mobile ?? ""
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "office", FilterSection = "Where", Label = "Office", Width = "minmax(130px,0.7fr)", Filter = true, Groupable = true, Tone = "muted", Noun = "office",
            Value = r => r.OfficeName ?? ""
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "since", Label = "Signed in", Width = "minmax(170px,0.8fr)", Noun = "time", Groupable = false,
            Value = r => VisitorsCentreRules.Time(r.SignedInAt),
            SortValue = r => r.SignedInAt, SortLabels = ("earliest first", "latest first"),
            Render = r => Two(VisitorsCentreRules.Time(r.SignedInAt), VisitorsCentreRules.For(r.SignedInAt, Now))
        },
        new GridColumn<VisitorLogEntryDto>
        {
            Key = "help", FilterSection = "Who", Label = "Help to leave", Width = "minmax(150px,0.7fr)", Filter = true, Noun = "help",
            Value = r => r.NeedsAssistance ? "Needs help to leave" : "",
            SortValue = r => r.NeedsAssistance ? 0 : 1,   // those who need help sort first
            Render = r => Help(r.NeedsAssistance)
        },
        GridColumn<VisitorLogEntryDto>.RecordId(r => r.Id)
    };
}
