using System.Globalization;
using Raldalio.Application.DTOs.Access;
using Raldalio.Core.People;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The words the Logins tab speaks to the organisation — a provider staff member
/// preparing the login.
/// <para>
/// Two things this holds on to. The caption names who makes the login
/// (organisational logins are staff actions) and who may change the access. And a
/// login's state reads differently for the service provider than for the client —
/// "On" means the login works, not that someone is looking at it right now.
/// </para>
/// </summary>
public static class ClientLoginWords
{
    /// <summary>
    /// "Name's own login", or the primary contact whose name it carries, followed
    /// by the sign-in name when the login has one.
    /// </summary>
    public static string MainLine(ClientLoginsDto l, ClientLoginRowDto main) =>
        (main.IsClient ? $"{l.ClientFirst}'s own login" : "In the name of " + main.Name + ", the primary contact")
        + (main.Username is { } u ? " · sign-in name " + u : "");

    /// <summary>Who actually makes the login — read off the method, not assumed.</summary>
    public static string Maker(ClientLoginsDto l) =>
        l.CanChange ? "Your organisation" : "Your service provider";

    /// <summary>
    /// Maker follows CanChange, so the caption names the same party as NoMain.
    /// </summary>
    public static string MainCaption(ClientLoginsDto l) =>
        Maker(l) + " makes the main login and switches it on and off. Switching it off stops every login below.";

    /// <summary>Written in full, because a provider reads this to the family.</summary>
    public static string FamilyCaption(ClientLoginsDto l) =>
        $"A family or friend login acts for {l.ClientFirst}. With nothing ticked, it can open {l.ClientFirst}'s record and see the basics, such as their name, their address and who supports them. "
        + $"Each tick lets it see or do one thing more, never more than {l.ClientFirst} can see. It never gives out logins.";

    /// <summary>Explains a blank main slot instead of leaving it as a bare dash.</summary>
    public static string NoMain(ClientLoginsDto l) =>
        l.PrimaryContactName is { } contact
            ? $"No main login yet. {Maker(l)} makes it in the name of {contact}, the primary contact, who can share it with {l.ClientFirst}."
            : $"No main login yet. {Maker(l)} makes it in {l.ClientFirst}'s own name.";

    /// <summary>
    /// A login off of its own state is off because of the main login, and the
    /// row should say so — a separate word, so a client with their own on reads
    /// naturally too.
    /// </summary>
    public static string State(ClientLoginRowDto r) =>
        r.Suspended ? "Off with the main login" : r.On ? "On" : "Off";

    /// <summary>
    /// What an empty family login is for, said once: without it a row of
    /// unticked boxes reads as broken.
    /// </summary>
    public static string Ticks(ClientLoginRowDto r) =>
        r.TickLabels.Count == 0
            ? $"Nothing ticked yet: they can open the record and see the basics, such as the name, the address and who gives support."
            : string.Join(", ", r.TickLabels);

    /// <summary>
    /// A worker row's shape reads in two places: the ticked sections are the
    /// support data it may be given on, and its own shifts are the part nobody
    /// ticks. An empty selection still gives their own shifts, so "none" is never said.
    /// </summary>
    public static string ContractorTicks(ClientLoginRowDto r) =>
        r.TickLabels.Count == 0
            ? "Their own shifts only"
            : "Their own shifts, and: " + string.Join(", ", r.TickLabels).ToLowerInvariant();

    /// <summary>
    /// r may be null. Any row that is not a contractor, including a null one, gets the sign-in
    /// wording.
    /// </summary>
    public static string EndBody(ClientLoginRowDto? r) =>
        r?.Kind == ClientLoginKind.Contractor
            ? $"They stop seeing their shifts with this client. If they work for other clients, their login carries on for those."
            : $"They can no longer sign in for this client. A new login can be given if they need it again.";

    /// <summary>NZ date, always: the login lives on the portal and on new-zealand time.</summary>
    public static string When(DateTime utc) =>
        NzClock.FromUtc(utc).ToString("d MMM yyyy", CultureInfo.InvariantCulture);
}
