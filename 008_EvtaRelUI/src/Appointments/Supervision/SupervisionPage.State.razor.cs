using Raldalio.Client;
using Raldalio.Core.Roster;
using static EvtaRel.UI.Components.DsSegment;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Supervision;

public partial class SupervisionPage : IDisposable
{
    [Inject] private IHostPlaces Places { get; set; } = default!;
    [Inject] private PageHistory Pages { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;

    [Parameter] public string Key { get; set; } = "";

    /// <summary>
    /// Minus one means no row is chosen.
    /// </summary>
    private int _sel = -1;
    private string _find = "";
    private readonly HashSet<string> _leaveSeen = [];   // leave starts already folio'd
    private string _body = "";
    private string _words = "", _wordsTitle = "";  // the caught read, until it is kept
    private string _title = "";             // subject-first: the title is the calendar entry

    /// <summary>
    /// The order here sets the order the three answers are shown in.
    /// </summary>
    private static readonly (SupervisionActionState, string)[] Answers =
    [
        (SupervisionActionState.Done, "Done"),
        (SupervisionActionState.CarryOn, "Carry on"),
        (SupervisionActionState.Dropped, "Drop"),
    ];
    /// <summary>
    /// Each option's value is the enum member's name, so an answer picked in the page maps back to
    /// its state by that name.
    /// </summary>
    private static readonly Option[] AnswerOptions = [.. Answers.Select(a => new Option(a.Item1.ToString(), a.Item2))];
    /// <summary>
    /// Phone meetings take the value "phone" and all others "person"; a how option is told apart
    /// only by its true or false flag, so any number of such options share those two values.
    /// </summary>
    private static readonly Option[] HowOptions =
        [.. Raldalio.Client.Appointments.SupervisionView.HowOptions.Select(h => new Option(h.Item1 ? "phone" : "person", h.Item2))];
    /// <summary>
    /// One shared empty list, kept static so it is never built per render; anything holding it must
    /// not add to it.
    /// </summary>
    private static readonly List<Raldalio.Application.DTOs.AppointmentCentre.ApptSupervisionOptionDto> NoTypes = [];

    /// <summary>Everything the note footer carries, grouped for the save.</summary>
    private sealed record NoteDraft(string Body, string About, string QuoteLabel, string QuoteKind,
        string QuoteRef, string QuoteAbout, bool Assessment, int? GoalId, bool Review, string ActionWhat,
        string? Title = null, int? Type = null, int? Tier = null, bool SupervisionOnly = false,
        SupervisionReadBy? ReadBy = null);

    /// <summary>Seal-time decisions per action, and the seal preview.</summary>
    private sealed record FinishSheet(
        List<(int Id, string Name)> Rows,
        List<int> Split,
        List<(int Id, string Name)> Offer);

    /// <summary>One report, the absentees left out.</summary>
    private sealed record GroupFinishStaff(int StaffId, string Name, string First, DateTime From, int Quarters,
        List<(int Id, string Name)> Rows, List<int> Split);

    /// <summary>The whole board's rows and the absent blocks left out, in one pick.</summary>
    private sealed record GroupFinishSheet(List<GroupFinishStaff> Staff, List<int> Away);

    /// <summary>What is picked on the finish sheet outside its rows: the start of the claim's slot.</summary>
    private sealed class PageDraft
    {
        public DateTime? Slot { get; set; }
    }

    private readonly PageDraft pageDraft = new();
}
