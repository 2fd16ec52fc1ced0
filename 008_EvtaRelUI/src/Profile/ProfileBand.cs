using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Resolved render data for the identity band — the person, their team and supervisor,
/// communication needs, who handles contact, and the lifecycle state.
/// </summary>
public sealed record ProfileBand(
    string DisplayName,
    string StatusLabel,        // display text, e.g. "On leave", "Termination requested"
    string StatusTone,         // "active" | "warn" | "ended"
    string TypeBadge,          // "Client" | "Staff" | "Contractor" | "Contact" | "Legacy"
    string? TeamBadge,
    bool IsTestUser,
    string? MetaLine,          // "NHI … · Supervisor"
    IReadOnlyList<string> CommNeeds,
    bool IsRerouted,           // contact call/email come from who handles contact
    string? ViaName,           // who handles contact
    string? ViaRelationship,
    string CallLabel,          // "Call" · "Call <first name>"
    string? CallValue,
    string EmailLabel,
    string? EmailValue,
    bool IsTerminationPending,
    bool IsTerminated,
    string LifecycleActionLabel, // "Request termination…" · "Rehire…" · "Withdraw request…" · "Exit service…"
    string LifecycleScope,     // "termination" | "rehire" | "cancel" | "exitservice"
    bool LifecycleIsWayBack,
    IReadOnlyList<AlertRow> Alerts)
{
    public bool HasCall => !string.IsNullOrEmpty(CallValue);
    public bool HasEmail => !string.IsNullOrEmpty(EmailValue);
    public bool HasCommNeeds => CommNeeds.Count > 0;
    public bool HasAlerts => Alerts.Count > 0;

    /// <summary>Shown when no alerts are recorded.</summary>
    public string AlertsEmptyText => "None recorded";

    /// <summary>Singular "Client alert" vs plural "Client alerts".</summary>
    public string AlertsHeading => Alerts.Count > 1 ? "Client alerts" : "Client alert";

    /// <summary>
    /// The count shows from two alerts, e.g. 2 shows "2". Overflow starts from three.
    /// </summary>
    public bool ShowAlertCount => Alerts.Count > 1;
    public bool AlertsOverflow => Alerts.Count > 2;

    /// <param name="own">The viewer is this person; passed on to CommunicationNeeds.Of.</param>
    public static ProfileBand Build(UserDetailDto user, bool own = false)
    {
        var staff = user.StaffDetails;
        var service = user.ServiceClientDetails;
        // Only UserType.Client counts as a client for the meta line, status wording and lifecycle
        // action. ServiceClient also gets the "Client" badge but follows the staff path below.
        var isClient = user.UserType == UserType.Client;

        var typeBadge = user.UserType switch
        {
            UserType.Staff => "Staff",
            UserType.Client or UserType.ServiceClient => "Client",
            UserType.Contractor => "Contractor",
            UserType.Contact => "Contact",
            _ => "Legacy",
        };

        // A termination date on someone not yet terminated reads as a pending request, not final.
        var terminated = user.Status == UserStatus.Terminated;
        // A pending request takes over the status label and tone, whatever the underlying status
        // is, so the switch below is skipped.
        var terminationPending = user.TerminationDate is not null && !terminated;
        string statusLabel;
        string statusTone;
        if (terminationPending)
        {
            statusLabel = isClient ? "Exit requested" : "Termination requested";
            statusTone = "warn";
        }
        else
        {
            (statusLabel, statusTone) = user.Status switch
            {
                UserStatus.Active => ("Active", "active"),
                UserStatus.OnLeave => ("On leave", "warn"),
                UserStatus.OnHold => ("On hold", "warn"),
                UserStatus.Suspended => ("Suspended", "warn"),
                UserStatus.Training => ("Training", "warn"),
                UserStatus.Terminated => (isClient ? "Service ended" : "Terminated", "ended"),
                _ => (ProfileFormat.Humanize(user.Status.ToString()), "warn"),
            };
        }

        // "Staff since" is the real start date, falling back to when the record was created.
        var since = ProfileFormat.RealDate(user.StartDate) ?? user.CreatedAt;

        var meta = new List<string>();
        if (isClient)
        {
            if (!string.IsNullOrEmpty(service?.NHINumber))
            {
                meta.Add("NHI " + service!.NHINumber);
            }

            if (!string.IsNullOrEmpty(user.SupervisorName))
            {
                meta.Add(user.SupervisorName!);
            }

            // The month is always added, even when NHI and supervisor are missing.
            meta.Add("client since " + ProfileFormat.Month(since));
        }
        else
        {
            if (!string.IsNullOrEmpty(staff?.EmployeeId))
            {
                meta.Add("Staff ID " + staff!.EmployeeId);
            }

            if (!string.IsNullOrEmpty(user.RegionName))
            {
                meta.Add(user.RegionName!);
            }

            if (!string.IsNullOrEmpty(user.SupervisorName))
            {
                meta.Add(user.SupervisorName!);
            }

            // The badge is lower-cased, giving "staff since", "contractor since" or "legacy
            // since". Because this is always added, MetaLine is never empty.
            meta.Add(typeBadge.ToLowerInvariant() + " since " + ProfileFormat.Month(since));
        }

        // Built before the alerts and copied to a list, so CommNeeds has a fixed count for
        // HasCommNeeds.
        var comm = CommunicationNeeds.Of(user, own).ToList();

        var rerouted = user.IsContactRerouted;
        // When there is no first name, the labels fall back to plain "Call" and "Email" even while
        // rerouted.
        var firstName = ProfileFormat.FirstWord(user.EffectiveContactName);

        // A note with no plan and no directive is split into body and directive;
        // otherwise the note is shown whole.
        var alerts = new List<AlertRow>();
        // With no service details there are no alerts. Hidden alerts are dropped before sorting by
        // DisplayOrder.
        foreach (var a in (service?.Alerts ?? [])
                     .Where(a => a.ShouldDisplay)
                     .OrderBy(a => a.DisplayOrder))
        {
            string body;
            string? directive;
            // Only a bare note is split. When a plan or directive exists, they carry the directive
            // themselves, so the note stays whole and directive is null.
            if (!a.HasPlan && !a.HasDirective)
            {
                (body, directive) = ProfileFormat.SplitAlertNote(a.Note);
            }
            else
            {
                body = a.Note.Trim();
                directive = null;
            }

            alerts.Add(new AlertRow(
                a.Id,
                a.AlertType == AlertType.Safety ? "safety" : "note",
                a.AlertTypeName,
                body,
                directive,
                a.ExpiresAt is { } exp ? "Expires " + ProfileFormat.Day(exp) : null,
                a.PlanLabel,
                a.PlanStepLines,
                a.StaffDirective));
        }

        // Lifecycle checks run in order: client, then pending, then terminated. A client always
        // gets "Exit service…" whatever their state. A pending request wins over terminated,
        // though both cannot be true at once. IsTerminationPending stays false for clients, even
        // while their label reads "Exit requested".
        return new ProfileBand(
            DisplayName: user.FullName,
            StatusLabel: statusLabel,
            StatusTone: statusTone,
            TypeBadge: typeBadge,
            TeamBadge: user.Teams.FirstOrDefault(t => t.IsPrimaryTeam)?.TeamName,
            IsTestUser: user.IsTestUser,
            MetaLine: string.Join(" · ", meta),
            CommNeeds: comm,
            IsRerouted: rerouted,
            ViaName: user.EffectiveContactName,
            ViaRelationship: user.EffectiveContactLabel,
            CallLabel: rerouted && firstName != null ? "Call " + firstName : "Call",
            CallValue: rerouted ? user.EffectivePhone : user.PrimaryPhone,
            EmailLabel: rerouted && firstName != null ? "Email " + firstName : "Email",
            EmailValue: rerouted ? user.EffectiveEmail : user.Email,
            IsTerminationPending: !isClient && terminationPending,
            IsTerminated: terminated,
            LifecycleActionLabel: isClient ? "Exit service…" :
                terminationPending ? "Withdraw request…" :
                terminated ? "Rehire…" : "Request termination…",
            LifecycleScope:
                isClient ? "exitservice" :
                terminationPending ? "cancel" :
                terminated ? "rehire" : "termination",
            LifecycleIsWayBack: !isClient && (terminationPending || terminated),
            Alerts: alerts);
    }
}
