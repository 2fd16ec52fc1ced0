using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Teams;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// Edits a team's identity — name, description, badge and colour.
///
/// Everything else a team carries is edited elsewhere. The update is a full replacement, so every
/// other field is carried across unchanged.
/// </summary>
public sealed class EditTeamWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly TeamDetailDto _team;
    private readonly string _originalName;
    private readonly string _originalDescription;
    private readonly string _originalColour;
    private readonly string? _originalBadge;

    public EditTeamWorkflow(IRaldalioApiClient api, TeamDetailDto team)
    {
        _api = api;
        _team = team;
        Subtitle = team.Name;

        _originalName = team.Name;
        _originalDescription = team.Description ?? string.Empty;
        _originalColour = team.ColorId;
        // A blank stored badge counts as no badge, which means the badge follows the name; this is
        // also what IsDirty compares against.
        _originalBadge = string.IsNullOrWhiteSpace(team.BadgeInitials) ? null : team.BadgeInitials.Trim();

        Name = team.Name;
        Description = _originalDescription;
        BadgeFromName = _originalBadge is null;
        // With no stored badge the text box starts filled with the name's abbreviation, so
        // unticking it begins from what is currently shown.
        BadgeText = _originalBadge ?? TeamHierarchyRules.Abbr(team.Name);
        // A stored colour outside Hues is not preselected, but the original is still kept, so
        // IsDirty reports a change until a colour is picked.
        ColourId = _originalColour is not null && Hues.Contains(_originalColour) ? _originalColour : null;
    }

    public override string Title => "Edit team";

    public override IReadOnlyList<string> StepNames => ["Edit team"];

    public override string Rule => "Membership, hierarchy and grants are edited where they live — nothing here is structural.";

    public override string FinishLabel => "Save changes";

    // ── detail ──────────────────────────────────────────────────────────────

    public string Name { get; private set; }

    public string Description { get; private set; }

    public string BadgeText { get; private set; }

    public bool BadgeFromName { get; private set; }

    public string? ColourId { get; private set; }

    public string TeamName => _team.Name;

    public string? OriginalColourId => _originalColour;

    /// <summary>What the badge will be once the form is saved, derived from the name when that is the rule.</summary>
    public string BadgePreview => BadgeFromName ? TeamHierarchyRules.Abbr(Name) : BadgeText.Trim();

    public string BadgeFromNameLine =>
        (Name.Trim().Length > 0 ? Name.Trim() : "The team name") + " gives " + TeamHierarchyRules.Abbr(Name) + ". Untick to type your own.";

    public string? NameError => Name.Trim().Length == 0 ? "A team needs a name." : null;

    /// <summary>
    /// Checked only when the badge is typed, and then it must be 1 to 3 characters after trimming.
    /// </summary>
    public string? BadgeError =>
        !BadgeFromName && (BadgeText.Trim().Length < 1 || BadgeText.Trim().Length > 3)
            ? "The badge is one to three characters."
            : null;

    /// <summary>
    /// Saving is offered only when something differs from the loaded team, which stops an update
    /// that would change nothing.
    /// </summary>
    public override bool CanNext => NameError is null && BadgeError is null && IsDirty;

    // Comparing against the loaded values, so a change and its reversal read as unchanged.
    public override bool IsDirty =>
        Name.Trim() != _originalName
        || Description.Trim() != _originalDescription
        || ColourId != _originalColour
        || (BadgeFromName ? null : BadgeText.Trim()) != _originalBadge;

    public override string DiscardLine => "Your changes to " + _team.Name + " haven't been saved.";

    public void SetName(string value) { Name = value; Notify(); }

    public void SetDescription(string value) { Description = value; Notify(); }

    public void SetBadgeText(string value) { BadgeText = value; Notify(); }

    public void ToggleBadgeFromName()
    {
        BadgeFromName = !BadgeFromName;
        // Turning name-following back on discards the typed text and replaces it with the
        // abbreviation of the current name.
        if (BadgeFromName) BadgeText = TeamHierarchyRules.Abbr(Name);
        Notify();
    }

    public void PickColour(string id) { ColourId = id; Notify(); }

    protected override async Task FinishAsync()
    {
        // The request starts from the loaded team, so the parent, leader, type, sort order, icon
        // and active flag go back exactly as they were read.
        if (await RunAsync(() => _api.UpdateTeamAsync(_team.Id, TeamRequests.Update(_team, request =>
        {
            request.Name = Name.Trim();
            request.Description = Description.Trim().Length == 0 ? null : Description.Trim();
            // Left empty, the badge follows the name.
            request.BadgeInitials = BadgeFromName ? null : BadgeText.Trim();
            request.ColorId = ColourId;
        }))))
            Done(_team.Id);
    }

    /// <summary>
    /// The colours a team can take, as the short names the API uses.
    /// </summary>
    public static readonly IReadOnlyList<string> Hues =
        ["amber", "blue", "teal", "sage", "rose", "violet", "purple", "green", "orange", "indigo"];
}
