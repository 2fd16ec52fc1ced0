using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using EvtaRel.UI.Profile;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Appointments;

public partial class RosterClientAlerts : ComponentBase
{
    /// <summary>The most clients whose records this reads.</summary>
    public const int MostClients = 12;

    public const string FailedWords = "The client's alerts could not be read here. Open their record to read them.";

    // The API client is looked up at run time, so a host without one
    // renders nothing.
    [Inject] private IServiceProvider Services { get; set; } = null!;

    /// <summary>The roster day's real clients.</summary>
    [Parameter] public IReadOnlyList<int> ClientIds { get; set; } = Array.Empty<int>();

    // Replaced whole once every read has come back.
    private List<(string Name, ProfileBand Band)> _shown = new();
    private string? _for;
    private bool _failed;

    /// <summary>
    /// Reads every client's record together and shows the alerts only
    /// once every reply — or failure — is in hand.
    ///
    /// A newer list abandons the previous one: `_for` must still name it
    /// once all of its reads are back.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Duplicates are dropped before the cap, so twelve distinct clients are read even when the
        // roster repeats some; any past the twelfth are never read.
        var ids = ClientIds.Distinct().Take(MostClients).ToList();
        var key = string.Join(",", ids);
        // The key is the ordered, comma-joined ids, so the same clients in a new order count as a
        // new list and are read again.
        if (key == _for) return;
        _for = key;
        _failed = false;
        // Cleared before the reads start, so alerts from the previous list never stay up beside
        // the new one.
        _shown = new();

        if (ids.Count == 0) return;
        var api = Services.GetService<IRaldalioApiClient>();
        if (api == null) return;

        // All reads run at once; ReadAsync never throws, so WhenAll always completes with one
        // result per id.
        var results = await Task.WhenAll(ids.Select(id => ReadAsync(api, id)));
        // A newer list set _for while these reads were out; its results win and these are dropped.
        if (key != _for) return;

        // A client who could not be read — or one the reader may not read
        // — says nothing; the rest are still shown.
        _failed = results.Any(r => r.Failed);
        // Clients with a record but no alerts are left out entirely, so an empty panel can mean
        // either no alerts or nothing readable.
        _shown = results
            .Where(r => r.Record != null)
            .Select(r => (r.Record!.FullName, Band: ProfileBand.Build(r.Record!)))
            .Where(x => x.Band.HasAlerts)
            .ToList();
    }

    /// <summary>One read of a client's record. Forbidden and not found
    /// say nothing; any other failure is flagged so the glance can say
    /// so.</summary>
    private static async Task<(UserDetailDto? Record, bool Failed)> ReadAsync(IRaldalioApiClient api, int id)
    {
        try
        {
            return (await api.GetUserByIdAsync(id), false);
        }
        catch (ApiException ex) when ((int)ex.StatusCode is 403 or 404)
        {
            // Treated as no alerts rather than a failure, so no notice is raised for a client the
            // reader may not see.
            return (null, false);
        }
        catch (Exception)
        {
            // Any other exception, including network faults, sets the failure notice without
            // stopping the other reads.
            return (null, true);
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        foreach (var (name, band) in _shown)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "role", "group");
            __builder.AddAttribute(2, "aria-label", "Alerts for " + name);

            // With more than one client, each set of alerts is named so
            // they do not read as one list.
            if (_shown.Count > 1)
            {
                __builder.OpenElement(3, "span");
                __builder.AddAttribute(4, "class", "pfield-hint");
                __builder.AddContent(5, name);
                __builder.CloseElement();
            }
            __builder.OpenComponent<EvtaRel.UI.Profile.ProfileAlerts>(6);
            __builder.AddComponentParameter(7, "Band", band);
            __builder.AddComponentParameter(8, "Compact", true);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        if (_failed)
        {
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "pfield-hint");
            __builder.AddAttribute(11, "role", "status");
            __builder.AddContent(12, FailedWords);
            __builder.CloseElement();
        }
    }
}
