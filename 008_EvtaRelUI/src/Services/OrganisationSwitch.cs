using Raldalio.Application.DTOs.Auth;

namespace EvtaRel.UI.Services;

/// <summary>
/// The two ways off a demo. On the demo the user gets the way back to their own organisation and
/// nothing to the demo itself: it is a door open already, and naming it again invites a click
/// that goes nowhere.
/// </summary>
public static class OrganisationSwitch
{
    public const string OpenDemoKey = "org-open-demo";
    public const string BackHomeKey = "org-back-home";
    public const string ChooseKey = "org-choose";

    public static readonly Guid RaldalioDemoId = new("de000000-0000-0000-0000-0000000000de");

    public const string OpenRaldalioDemo = "Open Raldalio Demo";
    public const string ChooseAddress = "/tenants?choose=true";

    /// <summary>How long the first frames get the right to go unanswered.</summary>
    public static readonly TimeSpan FirstChoicePause = TimeSpan.FromMilliseconds(400);

    /// <summary>The rows this switcher could change.</summary>
    public static IReadOnlyList<Choice> Choices(IReadOnlyList<TenantDto> tenants, Guid? openTenantId,
                                                bool demoDoor = false)
    {
        // With no open organisation, or one organisation and no demo door, there is nothing to
        // switch to.
        if (openTenantId == null || tenants.Count < 2 && !demoDoor) return [];

        var open = openTenantId.Value;
        var here = tenants.FirstOrDefault(t => t.Id == open);
        var choices = new List<Choice>();

        var elsewhere = tenants.Where(t => t.IsDemo && t.Id != open).ToList();
        // Off the demo, one demo is offered: the Raldalio demo if listed, then the door, then the
        // first other demo by name.
        if (here?.IsDemo != true)
        {
            var demo = elsewhere.FirstOrDefault(t => t.Id == RaldalioDemoId);
            if (demo != null)
                choices.Add(new Choice(OpenDemoKey, "Open " + demo.Name, demo.Id));
            else if (demoDoor && here != null && !here.IsDemo)
                // not configured here, but always a door; the address reaches it once configured
                choices.Add(new Choice(OpenDemoKey, OpenRaldalioDemo, RaldalioDemoId));
            else if (elsewhere.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase).FirstOrDefault() is { } any)
                choices.Add(new Choice(OpenDemoKey, "Open " + any.Name, any.Id));
        }

        // On a demo the way home is the first non-demo organisation in list order, whichever that
        // is.
        if (here?.IsDemo == true && tenants.FirstOrDefault(t => !t.IsDemo) is { } home)
            choices.Add(new Choice(BackHomeKey, "Back to " + home.Name, home.Id));

        // a door is named by a choice that leads to it, and the screen gives it one door only
        var offered = choices.Select(c => c.TenantId).Append(open).ToHashSet();
        if (tenants.Any(t => !offered.Contains(t.Id)))
            choices.Add(new Choice(ChooseKey, "Switch organisation", null));

        return choices;
    }

    /// <summary>
    /// Whether a choice opens the demo and leads to an organisation that is not among the
    /// account's own.
    /// </summary>
    public static bool NeedsDoor(Choice choice, IReadOnlyList<TenantDto> tenants)
        => choice.Key == OpenDemoKey && choice.TenantId is { } id && tenants.All(t => t.Id != id);

    /// <summary>The demo joins the cards the account would get without a door; never twice.</summary>
    public static IReadOnlyList<TenantDto> WithDemo(IReadOnlyList<TenantDto> tenants, TenantDto demo)
        => tenants.Any(t => t.Id == demo.Id) ? tenants : [.. tenants, demo];

    /// <summary>Whether a choice overwrites a remembered choice: one that names what it opens does not.</summary>
    public static bool ChangesRemembered(string? openAsked) => openAsked == null;

    /// <summary>
    /// Whether a switch may act with no question asked: neither the list nor a named organisation.
    /// </summary>
    public static bool OpensWithoutAsking(bool listAsked, string? openAsked) => !listAsked && openAsked == null;

    /// <summary>Whether a choice offered this soon is likely to have been chosen rather than read: the cost is a frame nobody saw.</summary>
    public static bool TooSoonToChoose(TimeSpan sinceDrawn) => sinceDrawn < FirstChoicePause;

    /// <summary>
    /// The N format writes the id as 32 hex digits with no hyphens.
    /// </summary>
    public static string OpenAddress(Guid tenantId) => $"/tenants?open={tenantId:N}";

    public sealed record Choice(string Key, string Label, Guid? TenantId);
}
