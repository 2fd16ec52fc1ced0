/*
 * Runs a two-step admin workflow that makes a test person of one of four kinds through the API.
 * LoadAsync should run first: it fills Clients, which decides whether Family is offered and which
 * client is preselected. Each setter stores a field and calls Notify, and CanNext checks those
 * fields before step 1 can be left. Leaving step 1 sends one request, keeps the result and reports
 * its user id through Wrote. The last step then hands that id to Done.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Client;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// Make a test record, to run the whole set-up yourself as that kind of person.
/// </summary>
public sealed class TestPersonWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;

    public IReadOnlyList<TestClientChoiceDto> Clients { get; private set; } = Array.Empty<TestClientChoiceDto>();

    public TestPersonWorkflow(IRaldalioApiClient api)
    {
        _api = api;
        Subtitle = "A test record, to run the whole set-up yourself as that kind of person.";
    }

    public async Task LoadAsync()
    {
        try
        {
            // Only clients with a main login are kept, because a Family login is made under that
            // main login.
            Clients = (await _api.GetTestClientsAsync()).Where(c => c.HasMainLogin).ToList();
        }
        catch (Exception)
        {
            // A failed load leaves the list empty, so Family is not offered and no client is
            // preselected.
            Clients = Array.Empty<TestClientChoiceDto>();
        }
        // Preselects the first client, or null when there are none.
        ClientId = Clients.FirstOrDefault()?.ClientId;
    }

    // ── Where it stands ─────────────────────────────

    public override string Title => "Make a test person";
    public override IReadOnlyList<string> StepNames => ["The test person", "Made"];

    /// <summary>
    /// With no user id in the result, there is no record to open, so the button reads Done.
    /// </summary>
    public override string FinishLabel => Result?.UserId == null ? "Done" : "Open their record";

    public override string NextLabel =>
        Step == 1 ? "Make the test person" : base.NextLabel;

    public override string Rule => Step switch
    {
        1 => "Only test records are made here. They are kept out of reports, claims and pay.",
        _ => "Start again on their record undoes their set-up, so you can run it again on the same phone.",
    };

    // ── The kind of person ──────────────────────────

    /// <summary>Staff, Client, Family or Agency.</summary>
    public string Kind { get; private set; } = "Staff";

    /// <summary>
    /// Kind is the value sent to the API, Label is the choice's title and Line is its longer
    /// explanation.
    /// </summary>
    public sealed record KindChoice(string Kind, string Label, string Line);

    public IReadOnlyList<KindChoice> Kinds
    {
        get
        {
            var all = new List<KindChoice>
            {
                new("Staff", "Staff member",
                    "As payroll adds them. Nothing is sent: you send the invitation or prepare a "
                    + "work phone from their record."),
                new("Client", "Client with their own login",
                    "Their own main login, which invites them to set up their account by email."),
            };
            // Family is listed only when a test client exists to share a login with.
            if (Clients.Count > 0)
                all.Add(new("Family", "Family member sharing a test client's login",
                    "A login under the test client's main login, which invites them to set up "
                    + "their account by email."));
            all.Add(new("Agency", "Agency",
                "A company, a Rostered Contractor, with its shared site terminal login switched on. "
                + "Whoever signs in with it gives their first and last name each time. Its password is shown once."));
            return all;
        }
    }

    /// <summary>
    /// Changing the kind keeps the names, mailbox and client already entered.
    /// </summary>
    public void Choose(string kind) { Kind = kind; Notify(); }

    /// <summary>An agency is a company, so its first name is its name and it needs no last name.</summary>
    public bool IsAgency => Kind == "Agency";

    public string FirstName { get; private set; } = string.Empty;
    public string LastName { get; private set; } = string.Empty;
    public string Mailbox { get; private set; } = string.Empty;
    public string Mobile { get; private set; } = string.Empty;

    public int? ClientId { get; private set; }
    public void SetFirst(string v) { FirstName = v; Notify(); }
    public void SetLast(string v) { LastName = v; Notify(); }
    public void SetMailbox(string v) { Mailbox = v; Notify(); }
    public void SetMobile(string v) { Mobile = v; Notify(); }

    /// <summary>
    /// Text that is not a number clears ClientId, which stops a Family person from going on.
    /// </summary>
    public void SetClient(string v) { ClientId = int.TryParse(v, out var c) ? c : null; Notify(); }

    // ── What they'd enter ───────────────────────────

    public bool NeedsClient => Kind == "Family";

    public string MailboxError
    {
        get
        {
            var m = Mailbox.Trim();
            if (m.Length == 0) return "Enter the email of a mailbox you can read.";
            var at = m.IndexOf('@');
            return at <= 0 || m.IndexOf('.', at) <= at + 1 || m.EndsWith('.') || m.Contains(' ')
                ? "Enter an email address, such as you@example.co.nz."
                : null;
        }
    }

    public string MailboxHint
    {
        get
        {
            var m = Mailbox.Trim();
            var at = m.IndexOf('@');
            var tagged = at > 0
                ? m[..at].Split('+')[0] + "+test0042" + m[at..]
                : "you+test0042@example.co.nz";
            return $"They are given a tagged copy of it, such as {tagged}, so one mailbox serves every test person.";
        }
    }

    /// <summary>
    /// Only names and mailbox count as unsaved work; a mobile or client choice alone does not.
    /// </summary>
    public override bool IsDirty =>
        Step == 1 && (FirstName.Trim().Length > 0 || LastName.Trim().Length > 0 || Mailbox.Trim().Length > 0);
    public override string DiscardLine => "No test person has been made.";

    /// <summary>
    /// The first step goes on once the names it needs, a readable mailbox and, for Family, the
    /// client are given.
    /// </summary>
    public override bool CanNext => !IsBusy && (Step != 1 ||
        (FirstName.Trim().Length > 0 && (IsAgency || LastName.Trim().Length > 0)
         && MailboxError == null && (!NeedsClient || ClientId != null)));

    public MakeTestPersonResultDto Result { get; private set; }

    /// <summary>
    /// Only step 1 does any work. It returns false with Failure set when the API refuses or throws,
    /// and true once the person is made.
    /// </summary>
    protected override async Task<bool> LeavingStepAsync()
    {
        if (Step != 1) return true;

        IsBusy = true; Failure = null;
        Notify();
        try
        {
            // An agency sends an empty last name and a blank mobile goes as null. A preselected
            // client is sent only for Family.
            var made = await _api.MakeTestPersonAsync(new MakeTestPersonRequest(
                Kind, FirstName.Trim(), IsAgency ? string.Empty : LastName.Trim(),
                Mailbox.Trim(), string.IsNullOrWhiteSpace(Mobile) ? null : Mobile.Trim(),
                NeedsClient ? ClientId : null));
            // Says holds the API's reason for refusing.
            if (!made.Made) { Failure = made.Says; return false; }

            Result = made;
            Wrote(made.UserId);
            return true;
        }
        catch (Exception ex)
        {
            Failure = ex.ToUserMessage();
            return false;
        }
        finally { IsBusy = false; Notify(); }
    }

    protected override Task FinishAsync()
    {
        // Passes null when no user id was returned.
        Done(Result?.UserId);
        return Task.CompletedTask;
    }
}
