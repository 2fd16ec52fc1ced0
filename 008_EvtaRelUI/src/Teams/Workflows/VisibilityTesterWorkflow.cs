/*
 * Lets a user pick a person and then shows what that person can see, reading from the API and
 * writing nothing. The constructor starts an unfiltered people load; each keystroke filters the
 * loaded list at once and, after a 250 ms pause, asks the API again, with the _asked counter
 * dropping replies from older requests. Leaving step 1 fetches the picked person's reach into
 * Reach, which the second step reads through Reaches. Finishing just discards.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>Who sees what. Reads a person's reach from the API — it changes nothing at all.
/// Always leavable; there's nothing to discard.</summary>
public sealed class VisibilityTesterWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    /// <summary>
    /// Bumped by every search; a load whose number no longer matches is stale and ignored.
    /// </summary>
    private int _asked;
    private List<TesterPerson> _allPeople = new();

    public VisibilityTesterWorkflow(IRaldalioApiClient api)
    {
        _api = api;
        // Not awaited, so the first Notify from the load refreshes the view once people arrive.
        _ = LoadPeopleAsync();
    }

    public override string Title => "Visibility tester";

    public override IReadOnlyList<string> StepNames => new[] { "Pick a person", "What they can see" };
    public override string FinishLabel => "Done";
    public override bool Fill => true;

    public override string Rule => Step == 1
        ? "Staff and clients alike — anybody in a team can see the teams that follow from it."
        : "The tester only reads: nothing here changes anyone's reach.";

    /// <summary>
    /// Step 1 can only advance once a person is picked; later steps never block.
    /// </summary>
    public override bool CanNext => Step != 1 || Person is not null;
    public override bool IsDirty => false;
    public override string DiscardLine => "Nothing has been changed. The tester only reads.";

    /// <summary>The API's own matches, searched as you type after a short pause,
    /// while `PeopleNote` says how many there are in all.</summary>
    public IReadOnlyList<TesterPerson> People { get; private set; } = Array.Empty<TesterPerson>();
    public bool PeopleLoading { get; private set; } = true;
    public string PersonSearch { get; private set; } = "";
    public string PeopleNote { get; private set; } = WhoSeesWhatPersonRules.PickNote(0, 0);
    public TesterPerson? Person { get; private set; }

    public void PickPerson(TesterPerson person)
    {
        Person = person;
        // Cleared so an earlier person's reach is not shown for the new pick.
        Reach = null;
        Notify();
    }

    public void SetPersonSearch(string value)
    {
        PersonSearch = value;
        // Filters the current list right away, before the slower API search replies.
        RebuildPeople();
        Notify();
        _ = SearchPeopleAsync(value);
    }

    private async Task SearchPeopleAsync(string value)
    {
        int asked = ++_asked;
        try
        {
            await Task.Delay(250);
            // Typing "a" then "ab" within 250 ms makes the first call see 1 against 2 and stop
            // here.
            if (asked != _asked) return;
            await LoadPeopleAsync(value.Trim(), asked);
        }
        catch
        {
        }
    }

    private Task LoadPeopleAsync() => LoadPeopleAsync("", _asked);

    private async Task LoadPeopleAsync(string search, int asked)
    {
        try
        {
            WhoSeesWhatPeopleDto loaded;
            try
            {
                // An empty search asks for everyone by passing null.
                loaded = await _api.GetWhoSeesWhatPeopleAsync(search.Length > 0 ? search : null);
                if (asked != _asked) return;
                PeopleNote = WhoSeesWhatPersonRules.PickNote(loaded.People.Count, loaded.Total);
                _allPeople = loaded.People
                    .Select(p => new TesterPerson(p.UserId, p.Name, Abbr(p.Name), p.Position))
                    .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                var picked = Person;
                // Keeps the chosen person listed at the top even when the new results leave them
                // out.
                if (picked is not null && _allPeople.All(p => p.UserId != picked.UserId)) _allPeople.Insert(0, picked);
                RebuildPeople();
            }
            catch (Exception ex)
            {
                // Only a current request may report an error.
                if (asked == _asked) Failure = ex.ToUserMessage();
                return;
            }
        }
        finally
        {
            // Runs on every exit, stale returns included.
            PeopleLoading = false;
            Notify();
        }
    }

    private void RebuildPeople()
    {
        string query = PersonSearch.Trim();
        // The picked person stays in the list whatever the query.
        People = _allPeople.Where(p => p == Person || Matches(query, p.Name, p.Role)).ToList();
    }

    public WhoSeesWhatPersonDto? Reach { get; private set; }
    public IReadOnlyList<WhoSeesWhatReachDto> Reaches => Reach?.Reaches ?? new List<WhoSeesWhatReachDto>();

    protected override async Task<bool> LeavingStepAsync()
    {
        // Only leaving step 1 with a person needs the reach; anything else passes at once.
        if (Step != 1 || Person is null) return true;
        IsBusy = true;
        Notify();
        try
        {
            Reach = await _api.GetWhoSeesWhatPersonAsync(Person.UserId);
            return true;
        }
        catch (Exception ex)
        {
            Failure = ex.ToUserMessage();
            // Reports failure, so the step change can be refused.
            return false;
        }
        finally
        {
            IsBusy = false;
            Notify();
        }
    }

    protected override Task FinishAsync()
    {
        Discard();
        return Task.CompletedTask;
    }
}
