using Raldalio.Application.DTOs.Access;
using Raldalio.Client;
using Raldalio.Core.Access;

namespace EvtaRel.UI.Admin;

/// <summary>
/// A change to the settings used each time a person is invited: which apps an
/// invitation switches on, whether work phones are supplied, and the organisation's
/// email domains. Nothing is sent until it is saved.
/// </summary>
public sealed partial class NewStaffSettingsDraft
{
    /// <summary>
    /// Each field is null while that setting matches the saved value, so null means unchanged, and
    /// the getters below fall back to the saved value.
    /// </summary>
    private bool? _phone;
    private bool? _pc;
    private bool? _web;
    private bool? _terminal;
    private bool? _workPhones;
    private string? _domains;

    public const string Title = "New staff";
    public const string Intro = "How a new person is set up for Raldalio. Each person gets one invitation, from their Logins in Admin, and makes their own account with it.";

    public const string AppsGroup = "What new staff can use";
    public const string AppsCaption = "Every invitation switches these on when it is sent, so the account works in them the moment it is made. You can change them for one person when you invite them.";
    public const string NoAppLine = "Tick at least one app. An invitation that switches nothing on makes an account that cannot open Raldalio anywhere.";

    public const string WorkPhonesName = "We supply work phones";
    public const string WorkPhonesCaption = "Shows Prepare a work phone on each person's Logins. You prepare the phone for them by scanning a code on the computer, any time, and they finish setting it up when they pick it up.";

    public const string DomainsName = "Our email domains";
    public const string DomainsCaption = "One per line, like yourcompany.example. An email at these is a work email, and is never accepted as a person's own account email: they would lose it if they left.";

    public NewStaffSettingsDraft(NewStaffSettingsDto saved)
    {
        Saved = saved ?? throw new ArgumentNullException(nameof(saved));
    }

    public NewStaffSettingsDto Saved { get; private set; }

    /// <summary>What the organisation is set to until its administrator changes it.</summary>
    public static NewStaffSettings Seed => NewStaffSettings.Seed;

    public bool Phone => _phone ?? Saved.Apps.Phone;
    public bool Pc => _pc ?? Saved.Apps.Pc;
    public bool Web => _web ?? Saved.Apps.Web;
    public bool Terminal => _terminal ?? Saved.Apps.Terminal;
    public bool WorkPhones => _workPhones ?? Saved.WorkPhones;

    /// <summary>What is on the screen: the edit, or the saved value.</summary>
    public string Domains => _domains ?? SavedDomains;

    /// <summary>The saved domains, one per line, which is what the box shows first and what a clear puts back.</summary>
    private string SavedDomains => string.Join("\n", Saved.WorkDomains ?? []);

    /// <summary>The four apps as they would be, which is what the invitation is checked by.</summary>
    public AppTicks Apps => new(Phone, Pc, Web, Terminal);

    /// <summary>Whether an app is ticked, by name: what the page lists the apps from.</summary>
    public bool On(string app) => app switch
    {
        "Phone" => Phone,
        "Pc" => Pc,
        "Web" => Web,
        _ => Terminal
    };

    /// <summary>Whether an app is ticked differently from what the seed would be now.</summary>
    public bool OffSeed(string app) => On(app) != app switch
    {
        "Phone" => Seed.Apps.Phone,
        "Pc" => Seed.Apps.Pc,
        "Web" => Seed.Apps.Web,
        _ => Seed.Apps.Terminal
    };

    public void Set(string app, bool v)
    {
        switch (app)
        {
            // Ticking a switch back to its saved value clears the edit, so turning something on
            // and off again leaves nothing to save.
            case "Phone": _phone = v == Saved.Apps.Phone ? null : v; break;
            case "Pc": _pc = v == Saved.Apps.Pc ? null : v; break;
            case "Web": _web = v == Saved.Apps.Web ? null : v; break;
            case "Terminal": _terminal = v == Saved.Apps.Terminal ? null : v; break;
            // Unlike On and OffSeed, which read any other name as Terminal, a misspelt name here
            // throws rather than quietly changing the Terminal switch.
            default: throw new ArgumentOutOfRangeException(nameof(app), app, "Not one of the four apps.");
        }
    }

    /// <summary>Whether one app's tick is an edit not yet saved.</summary>
    public bool Changed(string app) => app switch
    {
        "Phone" => _phone is not null,
        "Pc" => _pc is not null,
        "Web" => _web is not null,
        _ => _terminal is not null
    };

    /// <summary>Whether any of the four apps is ticked differently from what is saved.</summary>
    public bool AppsChanged => _phone is not null || _pc is not null || _web is not null || _terminal is not null;

    public bool WorkPhonesChanged => _workPhones is not null;

    /// <summary>Whether the text in the box has anything in it other than the saved domains.</summary>
    public bool DomainsChanged => _domains is not null;

    public void SetWorkPhones(bool v) => _workPhones = v == Saved.WorkPhones ? null : v;

    /// <summary>
    /// The draft keeps what is typed, including a line that is not a domain yet. Text
    /// that reads as the saved domains clears the edit.
    /// </summary>
    public void SetDomains(string typed)
    {
        typed ??= string.Empty;
        // Only the parsed list is compared; the problem is left for DomainsProblem, so typing that
        // is not yet valid is still kept.
        var (domains, _) = NewStaffSettings.ParseDomains(typed);

        // Saved domains that are typed again, in any letter case, clear the edit. Text that does
        // not parse never counts as the same and stays an edit.
        var sameAsSaved = domains is not null
            && domains.SequenceEqual(Saved.WorkDomains ?? [], StringComparer.OrdinalIgnoreCase);

        // The typed text is kept exactly as typed, so the box does not rewrite itself while
        // someone is still in the middle of a line.
        _domains = sameAsSaved ? null : typed;
    }

    /// <summary>Why the box does not read as domains, or nothing.</summary>
    public string? DomainsProblem => _domains is null ? null : NewStaffSettings.ParseDomains(_domains).Problem;

    /// <summary>No app at all: the one thing this page will not allow.</summary>
    public bool NoApp => !Apps.Any;

    /// <summary>
    /// Having no app is reported before a domain problem, so only one message shows at a time.
    /// </summary>
    public string? Problem => NoApp ? NoAppLine : DomainsProblem;

    /// <summary>
    /// This counts groups, not switches: changing two apps still counts as one change.
    /// </summary>
    public int Changes => (AppsChanged ? 1 : 0) + (WorkPhonesChanged ? 1 : 0) + (DomainsChanged ? 1 : 0);

    public void Discard()
    {
        _phone = null;
        _pc = null;
        _web = null;
        _terminal = null;
        _workPhones = null;
        _domains = null;
    }

    /// <summary>
    /// A null part of the request means that setting is left as saved. The apps go as all four
    /// together, and only when one of them has changed.
    /// </summary>
    public UpdateNewStaffSettingsRequest Request() => new(AppsChanged ? Apps : null, _workPhones, _domains);

    /// <summary>Saves the changes, if there are any and nothing stands in their way.</summary>
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        ArgumentNullException.ThrowIfNull(api);
        // With nothing changed, the save returns early, so no call is made and no problem is
        // raised.
        if (Changes == 0) return;

        // The check runs before the call, so an account with no app, or domains that do not parse,
        // never reaches the API.
        if (Problem is { } problem) throw new InvalidOperationException(problem);

        // The settings the server returns become the new base before Discard. Clearing the edits
        // first would show the old saved values for a moment.
        Saved = await api.SaveNewStaffSettingsAsync(Request());
        Discard();
    }

    /// <summary>The caption under each app's switch.</summary>
    public static string AppCaption(string app) => app switch
    {
        "Phone" => "The Raldalio app on a phone, opened with a five-digit PIN.",
        "Pc" => "The Raldalio app on a Windows computer.",
        "Web" => "Raldalio in a web browser.",
        _ => "The site terminal at the houses they work in."
    };
}
