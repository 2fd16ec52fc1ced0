/*
 * Holds the mail-merge pane's inputs, injected services and working state, and builds the
 * recipient grid's column set. BuildColumns reads Channel once and captures it in every column's
 * label, value, sub-line and render lambda, so the columns keep showing that channel until
 * BuildColumns runs again. Only a few columns are visible; most are marked FilterOnly and feed the
 * grid's filter sections (Who, Service, Funding, Where, About them, Contact) and its grouping.
 * Pick pairs a checked person with the merge fields their letter would leave blank. CheckState
 * gathers a check's outcome, and its LeftOut adds Bad to Unreachable, so 2 bad and 3 unreachable
 * people means 5 are left out.
 */
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Comms;

/// <summary>
/// Compose, preview and send a mail merge in one pane.
/// </summary>
public partial class CommsMergePane
{
    /// <summary>
    /// Both parameters default to a new empty DTO, so the pane reads empty values rather than null
    /// if a caller leaves one out.
    /// </summary>
    [Parameter, EditorRequired] public CommsViewerDto Viewer { get; set; } = new();
    [Parameter, EditorRequired] public CommsSendingDto Sending { get; set; } = new();

    /// <summary>
    /// The framework sets these injected services after construction; null! only silences the
    /// nullable warning, so none of them can be used from a constructor.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IConnectionState Connection { get; set; } = null!;
    [Inject] private SaveStatusState SaveStatus { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IMicrosoftMailbox Mailbox { get; set; } = null!;
    [Inject] private IOutlookMail Outlook { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// People and letters start as empty lists rather than null, so the pane can render before any
    /// data has been loaded.
    /// </summary>
    private List<CommsPersonDto> _people = new();
    private List<CommsLetterDto> _letters = new();
    private readonly Dictionary<int, string?> _pictures = new();

    /// <summary>
    /// The pane starts on the Compose step.
    /// </summary>
    private CommsComposeStep _step = CommsComposeStep.Compose;
    private string _letterQuery = "";
    /// <summary>
    /// Grid selections are held as plain objects, so each entry must be cast back to its row type
    /// before use.
    /// </summary>
    private List<object> _selected = new();
    /// <summary>
    /// Starts true, so the pane begins in its loading state.
    /// </summary>
    private bool _loading = true;
    private string _doneLetter = "";

    /// <summary>
    /// Static and shared by every pane. The key "name" has to match the Key of the name column
    /// below, or the grid has no column to apply its first sort to.
    /// </summary>
    private static readonly GridSort _initialSort = new("name");
    /// <summary>
    /// Supplies the singular and plural nouns for grid counts, for example "1 person" and "3
    /// people".
    /// </summary>
    private static readonly GridCountNoun _noun = new("person", "people");

    /// <summary>
    /// Empty until BuildColumns runs, so the grid has no columns before that call.
    /// </summary>
    private IReadOnlyList<GridColumn<CommsPersonDto>> _columns = [];

    // ---- The recipient list ----

    /// <summary>
    /// Builds the recipient list's columns for the sending channel. The
    /// contact cell shows the address and whose it is, or why the person
    /// cannot be ticked.
    /// </summary>
    private void BuildColumns()
    {
        // The channel is copied into a local once, so every lambda below captures the same value
        // even if Channel is read again later.
        var channel = Channel;
        // Fallback words such as "None" and "Not recorded" give each row a value to filter and
        // group by. Service type and funding type return "None" for staff, so staff form their own
        // group there. A missing age sorts as int.MaxValue, which places it after every real age
        // when the sort is youngest first. The ethnic group column uses only the first entry of
        // EthnicGroups.
        _columns =
        [
            new()
            {
                // This key is the one the initial sort refers to.
                Key = "name",
                Label = "Name",
                Width = "minmax(200px,1.2fr)",
                Value = r => r.Name,
                Sub = PersonSub,
                Groupable = false,
                Noun = "name",
            },
            new()
            {
                Key = "contact",
                Label = channel == CommsChannel.Mobile ? "Mobile" : "Email",
                Width = "minmax(230px,1.2fr)",
                Value = r => CommsLetterRules.ContactCell(r, channel),
                Sub = r => CommsLetterRules.ContactOwner(r, channel),
                Render = r => b =>
                {
                    // CanTick decides which branch renders: a person who can be ticked shows their
                    // address and its owner, and anyone else shows the reason they cannot be
                    // reached.
                    if (CommsLetterRules.CanTick(r, channel))
                    {
                        // The sequence numbers are fixed for each place in the source, and the two
                        // branches use separate ranges (0 to 6 and 7 to 9). This keeps Blazor's
                        // diffing stable when a row moves between branches.
                        b.OpenElement(0, "span");
                        b.AddAttribute(1, "class", "cmg-addr");
                        b.AddContent(2, CommsLetterRules.Contact(r, channel));
                        b.CloseElement();

                        // This is the same owner text that the column's Sub uses. When it is null,
                        // the owner span is left out entirely.
                        var owner = CommsLetterRules.ContactOwner(r, channel);
                        if (owner is not null)
                        {
                            b.OpenElement(3, "span");
                            b.AddAttribute(4, "class", "dsg-k");
                            // The title repeats the owner so the full text shows on hover if the
                            // span is clipped.
                            b.AddAttribute(5, "title", owner);
                            b.AddContent(6, owner);
                            b.CloseElement();
                        }
                    }
                    else
                    {
                        // Unreachable rows show the reason from CommsComposeRules in place of an
                        // address, so the user can see why the tick is unavailable.
                        b.OpenElement(7, "span");
                        b.AddAttribute(8, "class", "ccm-why");
                        b.AddContent(9, CommsComposeRules.UnreachableReason(r, channel));
                        b.CloseElement();
                    }
                },
                Noun = channel == CommsChannel.Mobile ? "mobile" : "email",
            },
            new()
            {
                Key = "team",
                Label = "Team",
                Width = "minmax(150px,0.9fr)",
                Value = r => r.Team ?? "None",
                Filter = true,
                Groupable = true,
                Noun = "team",
                AllLabel = "Any team",
                FilterSection = "Service",
            },
            new()
            {
                Key = "service",
                Label = "Service type",
                Width = "minmax(160px,0.9fr)",
                Value = r => r.Kind != CommsRecipientKind.Staff ? r.ServiceType ?? "Not recorded" : "None",
                Filter = true,
                Groupable = true,
                Tone = "muted",
                Noun = "service type",
                AllLabel = "Any service type",
                FilterSection = "Funding",
            },
            new()
            {
                Key = "city", Label = "City", Width = "minmax(110px,0.6fr)",
                Value = r => r.City ?? "Not recorded",
                Filter = true,
                Groupable = true, Tone = "muted", Noun = "city", AllLabel = "Any city",
                FilterSection = "Where",
            },
            new()
            {
                Key = TypeColumn, Label = "Type", FilterOnly = true,
                Value = r => r.Type,
                Filter = true,
                Groupable = true, Noun = TypeColumn, AllLabel = "Anyone",
                FilterSection = "Who",
            },
            new()
            {
                Key = "role", Label = "Role", FilterOnly = true,
                Value = CommsComposeRules.RoleWord,
                Filter = true,
                Groupable = true, Noun = "role", AllLabel = "Anyone",
                FilterSection = "Who",
            },
            new()
            {
                Key = "relationship",
                Label = "Relationship",
                FilterOnly = true,
                Value = r => r.Kind == CommsRecipientKind.Contact
                    ? r.Relationship ?? "Other"
                    : "None",
                FilterKind = GridFilterKind.Picker,
                Groupable = true,
                Noun = "relationship",
                AllLabel = "Any relationship",
                FilterSection = "Who",
            },
            new()
            {
                Key = "client", Label = "Client", FilterOnly = true,
                Value = CommsComposeRules.ClientWord,
                FilterKind = GridFilterKind.Picker,
                Groupable = true, Noun = "client", AllLabel = "Any client",
                FilterSection = "Who",
            },
            new()
            {
                Key = "keyWorker",
                Label = "Key worker",
                FilterOnly = true,
                Value = CommsComposeRules.KeyWorkerWord,
                FilterKind = GridFilterKind.Picker,
                Groupable = true,
                Noun = "key worker",
                AllLabel = "Any key worker",
                FilterSection = "Who",
            },
            new()
            {
                Key = "position",
                Label = "Position",
                FilterOnly = true,
                Value = r => r.Kind == CommsRecipientKind.Staff && r.Role.Length > 0
                    ? r.Role
                    : "None",
                FilterKind = GridFilterKind.Picker,
                Groupable = true,
                Noun = "position",
                AllLabel = "Any position",
                FilterSection = "Who",
            },
            new()
            {
                Key = "purchases", Label = "Funding type", FilterOnly = true,
                Value = r => r.Kind != CommsRecipientKind.Staff ? r.Purchases ?? "Not recorded" : "None",
                Filter = true,
                Groupable = true, Noun = "funding type", AllLabel = "Any funding type",
                FilterSection = "Funding",
            },
            new()
            {
                Key = "funder",
                Label = "Funder",
                FilterOnly = true,
                Value = r => r.Funder ?? "None",
                Filter = true,
                Groupable = true,
                Noun = "funder",
                AllLabel = "Any funder",
                FilterSection = "Funding",
            },
            new()
            {
                Key = "status",
                Label = "Status",
                FilterOnly = true,
                Value = r => r.Status ?? "Not recorded",
                Filter = true,
                Groupable = true,
                Noun = "status",
                AllLabel = "Any status",
                FilterSection = "Service",
            },
            new()
            {
                Key = "office",
                Label = "Office",
                FilterOnly = true,
                Value = r => r.Office ?? "None",
                Filter = true,
                Groupable = true,
                Noun = "office",
                AllLabel = "Any office",
                FilterSection = "Service",
            },
            new()
            {
                Key = "suburb", Label = "Suburb", FilterOnly = true,
                Value = r => r.Suburb ?? "Not recorded",
                FilterKind = GridFilterKind.Picker,
                Groupable = true, Noun = "suburb", AllLabel = "Any suburb",
                FilterSection = "Where",
            },
            new()
            {
                Key = "district", Label = "District", FilterOnly = true,
                Value = r => r.District ?? "Not recorded",
                Filter = true,
                Groupable = true, Noun = "district", AllLabel = "Any district",
                FilterSection = "Where",
            },
            new()
            {
                Key = "region", Label = "Region", FilterOnly = true,
                Value = r => r.Region ?? "Not recorded",
                Filter = true,
                Groupable = true, Noun = "region", AllLabel = "Any region",
                FilterSection = "Where",
            },
            new()
            {
                Key = "ethnicGroup", Label = "Ethnic group", FilterOnly = true,
                Value = r => r.EthnicGroups.FirstOrDefault() ?? "Not recorded",
                Filter = true,
                Groupable = true, Noun = "ethnic group", AllLabel = "Any ethnic group",
                FilterSection = "About them",
            },
            new()
            {
                Key = "gender", Label = "Gender", FilterOnly = true,
                Value = r => r.Gender ?? "Not recorded",
                Filter = true,
                Groupable = true, Noun = "gender", AllLabel = "Any gender",
                FilterSection = "About them",
            },
            new()
            {
                Key = "age", Label = "Age", FilterOnly = true, Mono = true,
                Noun = "age",
                Value = r => r.Age?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "",
                SortValue = r => r.Age ?? int.MaxValue,
                SortLabels = ("youngest first", "oldest first"),
                FilterKind = GridFilterKind.Range,
                RangeKind = GridRangeKind.Number,
                RangeValue = r => r.Age.HasValue ? r.Age.Value : null,
                FilterSection = "About them",
            },
            new()
            {
                Key = "languages", Label = "Languages", FilterOnly = true,
                Value = r => r.Languages ?? "Not recorded",
                FilterKind = GridFilterKind.Picker,
                Noun = "language", AllLabel = "Any language",
                FilterSection = "About them",
            },
            new()
            {
                Key = "reach", Label = CommsComposeRules.ReachLabel(channel), FilterOnly = true,
                Value = r => CommsComposeRules.ReachState(r, channel),
                Filter = true,
                Groupable = true, Noun = "contact state", AllLabel = "Anyone",
                FilterSection = "Contact",
            },
            new()
            {
                Key = "merges", Label = "Mail merges", FilterOnly = true,
                Value = CommsLetterRules.MergesWord,
                Filter = true,
                Groupable = true, Noun = "mail merge choice", AllLabel = "Any choice",
                FilterSection = "Contact",
            },
        ];
    }

    /// <summary>
    /// Starts true, so the pane opens in its picking state.
    /// </summary>
    private bool _picking = true;
    /// <summary>
    /// Starts empty; these rows are kept apart from _people.
    /// </summary>
    private List<CommsPersonDto> _sourceRows = new();
    /// <summary>
    /// Starts as an empty list rather than null, so it can be enumerated before anything fills it.
    /// </summary>
    private IReadOnlyList<string> _outlookAccounts = [];

    /// <summary>A checked person and the merge fields the letter would
    /// leave blank for them.</summary>
    private sealed record Pick(CommsPersonDto Person, IReadOnlyList<MergeField> Blanks);

    /// <summary>
    /// The date starts empty, while the time is preset to 09:00.
    /// </summary>
    private string _laterDate = "";
    private string _laterTime = "09:00";
    /// <summary>
    /// Starts empty until groups are loaded.
    /// </summary>
    private List<CommsGroupDto> _groups = new();

    /// <summary>
    /// Maps an int key to a set of strings. The set's default comparer is case-sensitive, so "A"
    /// and "a" are stored as separate entries.
    /// </summary>
    private readonly Dictionary<int, HashSet<string>> _groupKeys = new();
    /// <summary>
    /// Ordinal comparison matches strings byte for byte, ignoring culture and keeping case, so
    /// "Ann" and "ann" count as two entries.
    /// </summary>
    private readonly HashSet<string> _also = new(StringComparer.Ordinal);

    private sealed partial record CheckState(
        List<Pick> Chosen, List<Pick> Ok, List<Pick> Bad,
        List<CommsPersonDto> Unreachable, CommsPlan? Plan,
        Dictionary<string, List<string>> Shared,
        List<CommsPersonDto> TickedPeople,
        Dictionary<string, string?> AddedWith)
    {
        /// <summary>How many of the checked are left out of the send.</summary>
        public int LeftOut => Bad.Count + Unreachable.Count;
    }
}
