using DTOSearch = Raldalio.Application.DTOs.Services.PayeeSearchResultDto;
using Raldalio.Client.Funding;
using PayeeRouteRules = Raldalio.Client.Funding.PayeeRouteRules;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// A tax payee: typing their IRD is the whole gesture (the invoice names the entity, and the numbers
/// tell the two apart — IR595 Guide pt 3 configuration 2). A match keeps the person's own identity
/// and links them.
/// </summary>
public sealed class PayeeLookupField : EditItem {
    private readonly Func<string, Task<IReadOnlyList<DTOSearch>>> _search;
    private readonly int _clientId;
    private readonly string _clientName;
    private readonly Func<int, Task<DTOSearch?>>? _fetch;

    private CancellationTokenSource? _debounce;
    private int _reading;
    private int _searching;
    private DTOSearch? _found;

    /// <summary>
    /// <paramref name="fetch"/> returns a contractor's live identity for the overlay of whatever
    /// they completed before they were linked.
    /// </summary>
    public PayeeLookupField(
        Func<string, Task<IReadOnlyList<DTOSearch>>> search,
        int clientId,
        string clientName,
        Func<int, Task<DTOSearch?>>? fetch = null
    ) {
        _search = search;
        _clientId = clientId;
        _clientName = clientName;
        _fetch = fetch;
        Query = string.Empty;
        CanCreate = true;
    }

    /// <summary>Over a search that gives back the list the client's payee search does.</summary>
    public PayeeLookupField(
        Func<string, Task<List<DTOSearch>>> search,
        int clientId,
        string clientName,
        Func<int, Task<DTOSearch?>>? fetch = null
    ) : this((Func<string, Task<IReadOnlyList<DTOSearch>>>)(async query => await search(query)), clientId, clientName, fetch) { }

    public string Label => "Payee";

    /// <summary>
    /// What is being set up. Choosing may be refused — a payee is always one kind, and the carried
    /// identity belongs to whoever held it.
    /// </summary>
    public PayeeRoute Route { get; private set; }

    public PayeeMode Mode { get; private set; }

    public string Query { get; private set; }

    public bool Touched { get; private set; }

    /// <summary>The existing payee under a match is under the client's name — say so while it reads.</summary>
    public bool IsReading { get; private set; }

    public bool IsSearching { get; private set; }

    public PayeeRow? Found { get; private set; }

    /// <summary>A lookup has come back, so "none holds" is an answer and not a wait.</summary>
    public bool Answered { get; private set; }

    public DTOSearch? Picked { get; private set; }

    /// <summary>
    /// The existing payee picked, as <see cref="Picked"/>; for the client themself, the client, with the
    /// name typed for the account they are paid back into (<see cref="AccountName"/>).
    /// </summary>
    public DTOSearch? Selected => Mode == PayeeMode.Self
        ? new DTOSearch { ContractorId = _clientId, Name = _clientName, BankAccountName = AccountName?.Invoke() }
        : Picked;

    /// <summary>The name typed for the account being set up; set by the form that holds the account.</summary>
    public Func<string?>? AccountName { get; set; }

    /// <summary>Whether the payee used is paid in person, a support worker whose tax can be split; null unless one is used.</summary>
    public bool? Pays => FoundIsPerson;

    /// <summary>The existing record the payee is linked to, as <see cref="Picked"/>.</summary>
    public DTOSearch? Linked => Picked;

    /// <summary>The contractor of the existing payee used, null unless one is.</summary>
    public int? ExistingId => Mode == PayeeMode.Match ? Picked?.ContractorId : null;

    /// <summary>Whether the existing payee used is a contractor in person, null unless one is used.</summary>
    public bool? MatchesContractor => FoundIsPerson;

    /// <summary>
    /// The type of account a payee from the lookup is paid into: a bureau's own, any other payee's
    /// a contractor account; null for the client themself and while nothing is chosen.
    /// </summary>
    public Raldalio.Core.Enums.PaymentInformationType? Type => Mode switch {
        PayeeMode.Self or PayeeMode.Searching => null,
        _ => Route == PayeeRoute.PayrollBureau ? Raldalio.Core.Enums.PaymentInformationType.PayrollBureau : Raldalio.Core.Enums.PaymentInformationType.ContractorFacilitated
    };

    /// <summary>Whether this register is given up to a person in hand — refused where there is none.</summary>
    public bool CanCreate { get; init; }

    public Action? Changed { get; set; }

    public Action? ModeChanged { get; set; }

    /// <summary>
    /// Replace the card in place. A choice cannot be taken back once it has filled in what it knew,
    /// so the page rebuilds the form and corrects it rather than trusting every field to clear.
    /// </summary>
    public Action<PayeeRoute>? Restart { get; set; }

    public Action<int>? OpenExisting { get; set; }

    /// <summary>Unarchive, then link.</summary>
    public Func<int, Task>? BringBack { get; set; }

    /// <summary>
    /// Every mode except Searching counts as a choice made: Match, New or Self.
    /// </summary>
    public bool Chosen => Mode != PayeeMode.Searching;

    /// <summary>True until they have picked.</summary>
    public bool Choosing => Route == PayeeRoute.Undecided;

    /// <summary>
    /// An error shows only after the field has been touched and while nothing is chosen yet.
    /// </summary>
    public bool Bad => Touched && !Chosen;

    public string BadMessage => Choosing
        ? "Pick what is being set up."
        : "Enter their IRD number.";

    public IrdEntry Entry => IrdNumberRules.Entry(Query);

    /// <summary>
    /// The digit states read the sentence the Guide prints (IR595 Guide pt 3, configuration 2), so
    /// this line and the one opposite it in Edit employment say the same thing.
    /// </summary>
    public string? StatusLine => Entry switch {
        IrdEntry.Empty => "Enter their IRD or GST number. It is on every invoice they send.",
        IrdEntry.TooShort => "Keep going — an IRD number is 8 or 9 digits.",
        _ => null
    };

    public bool StatusBad => Entry == IrdEntry.Wrong;

    /// <summary>None holds and the number is complete — which is where the way forward appears.</summary>
    public bool NoneHolds => Entry == IrdEntry.Valid && Answered && Found is null;

    /// <summary>Only where the register is given up to a person in hand.</summary>
    public bool ShowCreate => NoneHolds && CanCreate;

    public bool ShowNoCreate => NoneHolds && !CanCreate;

    /// <summary>Company appears only where a new payee can be created.</summary>
    public IEnumerable<PayeeRouteChoice> Choices
        => PayeeRouteRules.Choices.Where(c => CanCreate || c.Route != PayeeRoute.Company);

    /// <summary>The number the way it is printed on the invoice they send.</summary>
    public string IrdAsPrinted => IrdNumberRules.AsIrdPrints(Query);

    public string? ChosenIrd => Mode switch {
        PayeeMode.Match => Picked?.IRDNumber,
        PayeeMode.New when PayeeRouteRules.CarriesIrd(Route) => Query.Trim(),
        _ => null
    };

    public int? SelectedId => Mode switch {
        PayeeMode.Match => Picked?.ContractorId,
        PayeeMode.Self => _clientId,
        _ => null
    };

    /// <summary>
    /// The found determines the entity, and "company" is only true of a person the register says is one.
    /// </summary>
    public bool? FoundIsPerson {
        get {
            if (Mode != PayeeMode.Match || Picked is not { } found)
                return null;

            return !IsCompany(found);
        }
    }

    public string PickedLabel => Mode == PayeeMode.Match ? "Payee" : PayeeRouteRules.Label(Route);

    public string ChosenName => Mode switch {
        PayeeMode.New => PayeeRouteRules.NewName(Route),
        PayeeMode.Self => _clientName,
        _ => Picked?.Name ?? string.Empty
    };

    public string ChosenSub
        => Mode switch {
            PayeeMode.New => PayeeRouteRules.NewSub(Route),
            PayeeMode.Self => "The client — paid back for what they have already paid",
            _ => Picked is null ? string.Empty : Describe(Picked, Route)
        };

    /// <summary>
    /// Set while the page builds or replaces the form. Direct, so no panel mistakes the seed for
    /// a choice of theirs and openes over the form being drawn.
    /// </summary>
    public void Seed(PayeeRoute route) {
        // Company is only allowed where a new payee can be created, so without that it falls back
        // to asking them to pick.
        if (route == PayeeRoute.Company && !CanCreate)
            route = PayeeRoute.Undecided;

        Route = route;
        // Self needs no search. Every other route, a company too, starts by looking up a number.
        Mode = route switch {
            PayeeRoute.Self => PayeeMode.Self,
            _ => PayeeMode.Searching
        };
    }

    /// <summary>Their choice, which replaces the form they were shown — a line for an agency is not theirs.</summary>
    public void ChooseRoute(PayeeRoute route) {
        if (Restart is { } restart) {
            restart(route);
            return;
        }

        Seed(route);
        Announce();
    }

    /// <summary>
    /// These come back and take kind, residency, IRD and work eligibility off the front with them —
    /// and a choice is not something to take back: once it has filled those in, "Pick again" is the
    /// person saying the picture was different. So the page rebuilds the form rather than trying to
    /// remember which of those she typed and which were carried in.
    /// </summary>
    public void Change() {
        // Moving both tokens on makes any read or lookup still in flight discard its result when
        // it returns.
        _reading++;
        _searching++;
        _debounce?.Cancel();

        if (Restart is { } restart) {
            restart(PayeeRoute.Undecided);
            return;
        }

        Route = PayeeRoute.Undecided;
        Mode = PayeeMode.Searching;
        Picked = null;
        Found = null;
        Query = string.Empty;
        Announce();
    }

    public void Touch() {
        Touched = true;
        Changed?.Invoke();
    }

    public void SetText(string? text) {
        Query = text ?? string.Empty;
        Found = null;
        Answered = false;
        _debounce?.Cancel();
        _searching++;
        IsSearching = false;

        // Lookups run only on a complete, valid number and use its digits alone, whatever
        // separators were typed.
        if (Entry == IrdEntry.Valid)
            _ = LookUpAsync(IrdNumberRules.Digits(Query));

        Changed?.Invoke();
    }

    public void UseFound() {
        // Only a found payee not yet linked to this client can be picked here. Linked rows leave
        // the state unchanged.
        if (Found is not { Linked: false } found)
            return;

        Picked = _found;
        Mode = PayeeMode.Match;
        _ = ReadAsync(found.Id);
        Announce();
    }

    public void PickNew() {
        if (!ShowCreate)
            return;

        Picked = null;
        Mode = PayeeMode.New;
        Announce();
    }

    /// <summary>
    /// Carry identity an existing payee already holds onto this arrangement.
    /// The route comes from the payee themself (IR595 Guide pt 1, and pt 3 configuration 2):
    /// a company never stays an individual contractor, and a person never becomes one.
    /// </summary>
    public void LinkFromFile(DTOSearch payee) {
        _debounce?.Cancel();
        // Moving the search token on means a lookup still pending cannot overwrite the payee
        // carried in here.
        _searching++;

        // The route follows the payee's recorded kind, so a company lands on ContractorCompany and
        // anyone else on Contractor.
        Route = IsCompany(payee) ? PayeeRoute.ContractorCompany : PayeeRoute.Contractor;
        Query = payee.IRDNumber ?? string.Empty;
        _found = payee;
        Found = Row(payee);
        Answered = true;
        Picked = payee;
        Mode = PayeeMode.Match;
        _ = ReadAsync(payee.ContractorId);
        Announce();
    }

    public void CreateFromFile(string ird) {
        if (!CanCreate)
            return;

        _debounce?.Cancel();
        // Moving the token on as here keeps a late lookup from bringing back a match over the new
        // payee.
        _searching++;

        Query = ird;
        _found = null;
        Found = null;
        Answered = true;
        Picked = null;
        Mode = PayeeMode.New;
        Announce();
    }

    private async Task LookUpAsync(string digits) {
        // Each lookup gets its own debounce source and a fresh `_searching` token. A later
        // keystroke, Change, LinkFromFile or CreateFromFile moves the token on, so this call's
        // result is discarded.
        var debounce = _debounce = new CancellationTokenSource();
        var token = ++_searching;

        try {
            // If the 200 ms wait is cancelled, the lookup ends as OperationCanceledException and
            // the search never runs. Only a number left alone for 200 ms is looked up.
            await Task.Delay(200, debounce.Token);

            IsSearching = true;
            Changed?.Invoke();
            IReadOnlyList<DTOSearch> hits = await _search(digits);
            // A newer lookup or a choice made while this one was away owns the state now, so this
            // answer is dropped.
            if (token != _searching)
                return;

            // Both sides meet on the digits with leading zeros dropped, since the printed forms differ.
            var target = digits.TrimStart('0');
            // Example: a search for "012345678" and a payee stored as "12345678" both reduce to
            // "12345678" and match. Only the first hit that matches is kept.
            _found = hits.FirstOrDefault(p => IrdNumberRules.Digits(p.IRDNumber).TrimStart('0') == target);
            Found = _found is null ? null : Row(_found);
            Answered = true;
        }
        catch (OperationCanceledException) { }
        catch {
            // A failed lookup leaves Answered false. NoneHolds then stays false, so a failure
            // never shows "none holds" or offers a new payee.
            if (token != _searching)
                return;

            _found = null;
            Found = null;
            Answered = false;
        }
        finally {
            // Only the most recent lookup turns the searching indicator off. An older one
            // finishing late cannot hide a search still in progress.
            if (token == _searching) {
                IsSearching = false;
                Changed?.Invoke();
            }
        }
    }

    /// <summary>
    /// Their current identity over an existing row. The page narrows in step, so this never waits
    /// on the arrangement.
    /// </summary>
    private async Task ReadAsync(int contractorId) {
        if (_fetch is null)
            return;

        // Each read takes a new token, so only the latest read's result and finish count.
        var token = ++_reading;
        IsReading = true;
        Changed?.Invoke();

        try {
            DTOSearch? current = await _fetch(contractorId);
            // A superseded read, or one that finds nothing, keeps the identity already picked.
            if (token != _reading || current is null)
                return;

            // Unless they have changed their mind while this was away.
            if (Mode == PayeeMode.Match && Picked?.ContractorId == contractorId)
                Picked = current;
        } catch { }
        finally {
            if (token == _reading) {
                IsReading = false;
                Changed?.Invoke();
            }
        }
    }

    private void Announce() {
        // ModeChanged runs before Changed, so listeners see the new mode before the redraw.
        ModeChanged?.Invoke();
        Changed?.Invoke();
    }

    private PayeeRow Row(DTOSearch payee)
        => new(
            payee.ContractorId,
            payee.Name,
            Describe(payee, Route),
            payee.AlreadyLinkedToClient,
            payee.AlreadyLinkedToClient ? payee.ArchivedArrangementId : null
        );

    private static bool IsCompany(DTOSearch payee)
        => payee.Kind.Equals("company", StringComparison.OrdinalIgnoreCase);

    private static string Describe(DTOSearch payee, PayeeRoute route) {
        var company = IsCompany(payee);
        var facts = new List<string> { company ? "Company" : "Independent contractor" };

        var ird = IrdNumberRules.AsIrdPrints(payee.IRDNumber);
        // A payee with no printable IRD simply leaves that fact out.
        if (ird is { Length: > 0 })
            facts.Add("IRD " + ird);

        // Example: a count of 1 gives "paid by 1 client" and a count of 3 gives "paid by 3
        // clients".
        facts.Add(payee.UsedByClientCount == 1 ? "paid by 1 client" : $"paid by {payee.UsedByClientCount} clients");

        if (payee.ContractorArchived)
            facts.Add("an existing contractor, archived");

        if (PayeeRouteRules.KindMismatch(route, company) is { } note)
            facts.Add(note);

        // Example: "Company · IRD 12-345-678 · paid by 2 clients".
        return string.Join(" · ", facts);
    }
}
