using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.People;

/// <summary>
/// One row of what a client's account can be shown about itself.
///
/// Each row is either there or not, and all offered to every client,
/// so none of the five rights at once is what sits behind the difference.
/// That a standing right is refused is the application's permits-grid
/// rule, read from the account rather than coded here.
///
/// There is no row for asking for time away, which a client does not do.
/// </summary>
public static class ClientLoginRules
{
    /// <summary>The group the note about it is filed under.</summary>
    public const string Details = "details";

    /// <summary>Its shifts, genuinely - what they say and who holds them.</summary>
    public const ClientLoginTicks OwnRoster = ClientLoginTicks.OwnRosterSee | ClientLoginTicks.OwnRosterBook | ClientLoginTicks.OwnRosterInvoices;

    /// <summary>Their funding and what has been billed off it, which is the client's own.</summary>
    public const ClientLoginTicks OwnFunding = ClientLoginTicks.FundingSee | ClientLoginTicks.Claims;

    /// <summary>
    /// This list's order is the order Shown yields, so it sets how the rows come out. A tick with
    /// an empty key list opens no key through KeysFor and only matters where its flag is read
    /// directly, such as OpensSection or SectionTicks.
    /// </summary>
    public static readonly IReadOnlyList<ClientLoginTick> Ticks =
    [
        // Details.
        new(ClientLoginTicks.DetailsSee, "Your details", "See your date of birth, NHI number, languages and ethnicity",
            []),
        new(ClientLoginTicks.ContactDetails, "Your details", "See your contact details and support network",
            ["CLIENTS_VIEW_CONTACT_DETAILS"]),

        // Roster: their staff's own as it is now (RosterSee and RosterAsk)
        // and their own shifts for themselves.
        new(ClientLoginTicks.RosterSee, "Roster", "See your shifts", ["ROSTER_VIEW_OWN", "APPOINTMENTS_ROSTER_VIEW"]),
        new(ClientLoginTicks.RosterAsk, "Roster", "Ask for time away", ["APPOINTMENTS_AVAILABILITY_ASK"]),
        new(ClientLoginTicks.OwnRosterSee, "Own roster", "See your own roster", []),
        new(ClientLoginTicks.OwnRosterBook, "Own roster", "Book and change shifts", []),
        new(ClientLoginTicks.OwnRosterInvoices, "Own roster", "Approve invoices", ["TO_DO_LIST_VIEW"]),

        // Funding - one right to see it all, to bill off it, and what is
        // their own to enter.
        new(ClientLoginTicks.FundingSee, "Funding", "See your services, funding and claims",
            ["SERVICES_VIEW_OWN", "SERVICES_FUNDING_VIEW", "SERVICE_CLAIMS_VIEW_OWN"]),
        new(ClientLoginTicks.Claims, "Funding", "Enter claims", ["SERVICE_CLAIMS_ADD", "TO_DO_LIST_VIEW"]),

        // Health, which the client reads and their professional team writes.
        new(ClientLoginTicks.HealthSee, "Health", "See your health and disability", []),
        new(ClientLoginTicks.MentalHealthSee, "Health", "See your mental health", []),
        new(ClientLoginTicks.MedicationSee, "Medication", "See your medication", ["MEDICATIONS_VIEW"]),

        // Their plan and what it forms: the journal they keep, and their
        // own notes, sorted apart from what staff wrote about them.
        new(ClientLoginTicks.PlanSee, "Plan", "See your plan and routines", ["CLIENT_REVIEWS_VIEW_OWN"]),
        new(ClientLoginTicks.JournalSee, "Plan", "See your journal", []),
        new(ClientLoginTicks.PlanChange, "Plan", "Write in the journal", ["PLAN_JOURNALS_CHANGE"]),
        new(ClientLoginTicks.NotesSee, "Notes", "See your notes", []),
        new(ClientLoginTicks.Notes, "Notes", "Add notes", ["CLIENTS_NOTES_CHANGE"]),

        new(ClientLoginTicks.Documents, "Documents", "See your documents", ["DOCUMENTS_VIEW_ALL"])
    ];

    /// <summary>What names their own record, needed to follow one of their own people.</summary>
    public static readonly IReadOnlyList<string> AlwaysKeys = ["CLIENTS_VIEW_OWN"];

    /// <summary>
    /// The main sections the client level opens, rekeyed from the roster's
    /// own code, whose reading the client now exercises for themselves and
    /// on another's behalf.
    ///
    /// Everything already an answer the client gave is left alone: each of
    /// these only adds a section this layer was being asked for anyway,
    /// which is why none of them read a brand new answer and
    /// ActsForClient keeps to staff and ringholders.  There is no entry
    /// for n, no main section carries it.  There is no entry for
    /// "display", which names two forms that carry different keys,
    /// steered apart in ClientAccountResolver rather than guessed at
    /// from the shared name.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, ClientLoginTicks> SectionTicks =
        new Dictionary<string, ClientLoginTicks>(StringComparer.Ordinal)
        {
            ["details"] = ClientLoginTicks.DetailsSee,
            ["contact"] = ClientLoginTicks.ContactDetails,
            ["health"] = ClientLoginTicks.HealthSee,
            ["mental"] = ClientLoginTicks.MentalHealthSee,
            ["plans"] = ClientLoginTicks.PlanSee,
            ["journals"] = ClientLoginTicks.JournalSee,
            ["reviews"] = ClientLoginTicks.PlanSee,
            ["notes"] = ClientLoginTicks.Notes | ClientLoginTicks.NotesSee,
            ["documents"] = ClientLoginTicks.Documents,
        };

    /// <summary>
    /// Its own bundle lawfully, which is the one right given whole.
    /// Staff and ringholders are unaffected and hold what they are
    /// given.
    /// </summary>
    public static IEnumerable<ClientLoginTick> Shown(ClientLoginTicks givable) =>
        Ticks.Where(t => givable.HasFlag(t.Tick));

    /// <summary>Each tick has a reason for holding the one it contains.</summary>
    public static ClientLoginTicks Toggle(ClientLoginTicks ticks, ClientLoginTicks tick, bool on)
    {
        // Turning a tick on also turns on what it depends on, so holding one never leaves its
        // prerequisite off.
        if (on)
        {
            ticks |= tick;
            // Adding notes without seeing them would be a lone write, so Notes always brings
            // NotesSee with it.
            if (tick == ClientLoginTicks.Notes) ticks |= ClientLoginTicks.NotesSee;
            // Mental health sits inside the health section, so MentalHealthSee brings HealthSee.
            if (tick == ClientLoginTicks.MentalHealthSee) ticks |= ClientLoginTicks.HealthSee;
            // Journal writing needs PlanSee or NotesSee to be held. When PlanSee is absent,
            // NotesSee is added. This pairs with the clearing of PlanChange further down.
            if (tick == ClientLoginTicks.PlanChange && !ticks.HasFlag(ClientLoginTicks.PlanSee))
                ticks |= ClientLoginTicks.NotesSee;
            return ticks;
        }

        // Turning a tick off clears it first. The dependants that rest on it are then cleared
        // after it.
        ticks &= ~tick;
        // Dropping NotesSee drops Notes, the reverse of what turning Notes on does.
        if (tick == ClientLoginTicks.NotesSee) ticks &= ~ClientLoginTicks.Notes;
        // Dropping HealthSee drops MentalHealthSee, the reverse of what turning MentalHealthSee on
        // does.
        if (tick == ClientLoginTicks.HealthSee) ticks &= ~ClientLoginTicks.MentalHealthSee;
        // This runs for every untick, not only PlanSee or NotesSee. PlanChange survives only while
        // at least one of PlanSee and NotesSee is still held.
        if ((ticks & (ClientLoginTicks.PlanSee | ClientLoginTicks.NotesSee)) == 0) ticks &= ~ClientLoginTicks.PlanChange;
        return ticks;
    }

    /// <summary>Whether a login of this kind is allowed to name this person.</summary>
    public static bool ActsForClient(ClientLoginKind kind, int personId, int clientId) =>
        kind is ClientLoginKind.Primary or ClientLoginKind.Contractor && personId != clientId;

    /// <summary>
    /// Whether a login of this kind takes its person's own marked ticks, its
    /// whole answer or nothing.  Two kinds do, staff and ringholders.  Staff
    /// read answers the right layers already give them, their own support
    /// network and their contact, and this standing one is what a ticked row
    /// adds beyond what the right already gave, as for the roster's
    /// maintenance keys, where the same flag also held outright.  Family and
    /// client unlock exactly their ticks, so ticking detail is ticking them,
    /// and opening a tick their account lacked changes what they drew rather
    /// than showing a thing the right withheld.
    /// </summary>
    public static bool HeldToTicks(ClientLoginKind kind) =>
        kind is ClientLoginKind.Family or ClientLoginKind.Client;

    /// <summary>
    /// Which keys the ticks name.  A member holds its key outright the
    /// moment it is welcomed, so the ticks of the whole bundle were
    /// granted to results that did not obey them.  The home address is
    /// set apart from this rule in AccessController instead: whether it
    /// shows is decided by a bill rather than a tick, and what a bill
    /// opens is the ROSTER_* keys, which the Roster tick names.
    /// </summary>
    public static HashSet<string> KeysFor(ClientLoginTicks ticks)
    {
        // AlwaysKeys seeds the set, so even an empty tick value yields CLIENTS_VIEW_OWN. Ordinal
        // comparison means key case must match exactly.
        var keys = new HashSet<string>(AlwaysKeys, StringComparer.Ordinal);
        foreach (var tick in Ticks)
            if (ticks.HasFlag(tick.Tick)) keys.UnionWith(tick.Keys);
        return keys;
    }

    /// <summary>
    /// The keys an account's ticks unlock, drawn from the keys the
    /// grid gave it - the right sets the ceiling, ticks only narrow
    /// it.
    /// </summary>
    public static Dictionary<string, bool> AllowedKeys(
        IReadOnlyDictionary<string, bool> clientKeys, ClientLoginTicks ticks)
    {
        // The grid's keys are the ceiling. A key is kept only when the grid gives it as true and a
        // held tick names it. Keys given as false are dropped from the result rather than carried
        // as false, and the result never holds a key the grid lacks.
        var named = KeysFor(ticks);
        return clientKeys
            .Where(k => k.Value && named.Contains(k.Key))
            .ToDictionary(k => k.Key, _ => true, StringComparer.Ordinal);
    }

    /// <summary>
    /// Whether an account ties home care down to the people who will be
    /// worn in its hours, which is what its detail bills do.  Three a
    /// member can hold: book a shift, change one, and cancel one.  It is
    /// deliberately none at all of the invoices, complaints or log-in
    /// rights, and none of them now appears on any shift, so a staff
    /// shift carries nothing of it.
    ///
    /// Following a person's shifts is no longer one of them, and
    /// ClientRollController says so rather than simply leaving it out:
    /// that tie-down was guarding the six rights above, and reading
    /// somebody's roster is not one of them.  What keeps anyone else's
    /// roster private is the account having its own tick on it or
    /// belonging to the person, and nothing here to sell a tick's
    /// column to put it in.
    /// </summary>
    public static bool HasOwnRosterTie(IReadOnlyCollection<string> roles) =>
        roles.Any(r => r is
            "ROSTER_ADD_OWN_CLIENT" or
            "ROSTER_CHANGE_OWN_CLIENT" or
            "ROSTER_CANCEL_OWN_CLIENT");

    /// <summary>Whether the ticks may read their own client's funding for them.</summary>
    public static bool ReadsOwnFunding(uint? heldTo) =>
        heldTo is not uint held || (held & (uint)OwnFunding) != 0;

    /// <summary>
    /// Whether a section is openable, under the reach layered on the
    /// main-section permission rather than instead of it.  Members stay
    /// ungated (null); otherwise every mapped section needs its tick,
    /// and anything unmapped is welcomed over the gate it was given.
    /// </summary>
    public static bool OpensSection(uint? heldTo, string sectionKey)
    {
        // A null heldTo means the account is not held to ticks, so every section opens.
        if (heldTo is null) return true;
        // A section with no mapping opens. A mapped one opens when any of its flags is held, so
        // "notes" opens with either Notes or NotesSee.
        return !SectionTicks.TryGetValue(sectionKey, out var tick) || (heldTo & (uint)tick) != 0;
    }
}

/// <summary>
/// One selectable contractor option, paired with the label it is shown under.
/// </summary>
public sealed record ContractorLoginTick(ContractorLoginTicks Tick, string Label);

/// <summary>
/// What an account exercises, which is two questions already in the form
/// the account is entered for: the ones that write the invoices themselves
/// staff, and the ones that see somewhere.
///
/// Forms a contractor is asked nothing on carry whichever ticks they were
/// given before, so unticking one here is not wasted on them.
/// </summary>
public static class ContractorLoginRules
{
    /// <summary>
    /// The ticks an account an organisation asks about arrives with.
    /// </summary>
    public const ContractorLoginTicks Default = ContractorLoginTicks.SendInvoices;

    /// <summary>
    /// The contractor options in display order. Default pre-selects only SendInvoices, so
    /// SeeAddress starts off.
    /// </summary>
    public static readonly IReadOnlyList<ContractorLoginTick> Ticks =
    [
        new(ContractorLoginTicks.SendInvoices, "Send invoices"),
        new(ContractorLoginTicks.SeeAddress, "See the home address")
    ];
}
