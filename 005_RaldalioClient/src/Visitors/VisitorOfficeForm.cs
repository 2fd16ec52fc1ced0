using Raldalio.Application.DTOs.Visitors;
using Raldalio.Core.Enums;
using Raldalio.Core.Entities.Tenant.Visitors;
using Raldalio.Core.Time;
using Raldalio.Core.Visitors;

namespace Raldalio.Client.Visitors;

/// <summary>
/// The Who Visits setup's form: its name, whether it is showing, who people
/// may be visited as, and the kiosk password behind its Visitor Log.
/// </summary>
/// <remarks>
/// Here, like the arrival form, so the judgement — what may be saved, what is
/// worth warning about, and when something has been changed — can be derived
/// and tested without rendering anything.
/// </remarks>
public sealed class VisitorOfficeForm
{
    public const string NameMissing = "Give the office a name.";

    public const string ReminderBad = "Give the reminder time as hours and minutes, such as 17:30.";

    /// <summary>
    /// Nobody could be visited here. A warning and not a block: saving still
    /// goes ahead.
    /// </summary>
    public const string NobodyToVisit = "Pick at least one authority band or position, or nobody can be visited here.";

    /// <summary>
    /// The office's id, or null for a new office.
    /// </summary>
    public int? Id { get; init; }

    public string Name { get; set; } = string.Empty;

    public bool IsActive { get; set; } = true;

    /// <summary>
    /// The bands whose holders may be chosen as visited.
    /// </summary>
    public HashSet<int> Bands { get; } = new();

    /// <summary>
    /// The specific positions whose holders may be chosen as visited: ticked on
    /// top of the bands, because a band can span several jobs.
    /// </summary>
    public HashSet<int> RoleIds { get; } = new();

    /// <summary>
    /// A new kiosk password, or empty to keep the one already set.
    /// </summary>
    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// The 6 here must match the check in Problems().
    /// </summary>
    public static string PasswordShort => $"A kiosk password is at least {6} characters.";

    /// <summary>
    /// The office's reminder time, as the page's field hands it back: hours and
    /// minutes, or empty for none.
    /// </summary>
    /// <remarks>
    /// Read by <see cref="Raldalio.Core.Time.TimeFieldText"/> when the form is
    /// checked and saved.
    /// </remarks>
    public string ReminderAt { get; set; } = string.Empty;

    /// <summary>
    /// The reception user's id, or null for none.
    /// </summary>
    public int? ReceptionUserId { get; set; }

    /// <summary>
    /// The reception user's name, carried with the id so the page can draw the
    /// choice without looking it up a second time.
    /// </summary>
    public string? ReceptionName { get; set; }

    /// <summary>
    /// Whether the office already has a password.
    /// </summary>
    public bool HasPassword { get; init; }

    /// <summary>
    /// The welcome line.
    /// </summary>
    public string WelcomeLine { get; set; } = string.Empty;

    /// <summary>
    /// 200 characters and no longer.
    /// </summary>
    public static string WelcomeLong => $"The welcome line can be at most {200} characters.";

    /// <summary>
    /// The safety words, at most 1000 characters each.
    /// </summary>
    public string FireSafety { get; set; } = string.Empty;

    public string HealthSafety { get; set; } = string.Empty;

    public static string SafetyLong => $"The safety words can be at most {1000} characters each.";

    /// <summary>
    /// How the office treats visitors' mobiles.
    /// </summary>
    public VisitorMobileAsk AskMobile { get; set; } = VisitorMobileAsk.Ask;

    /// <summary>
    /// Every way of treating a mobile, in the order they are offered.
    /// </summary>
    public static IReadOnlyList<(VisitorMobileAsk Ask, string Label)> MobileChoices { get; } = new[]
    {
        (VisitorMobileAsk.Ask, "Ask, and they may leave it empty"),
        (VisitorMobileAsk.Required, "Ask, and they must give one"),
        (VisitorMobileAsk.Never, "Do not ask"),
    };

    /// <summary>
    /// Set only by From, from Snapshot().
    /// </summary>
    private string _opened = string.Empty;

    /// <summary>
    /// The authority bands that may be offered as visited, in the product's
    /// own order.
    /// </summary>
    public static IReadOnlyList<AuthorityLevel> OfferedBands { get; } = new[]
    {
        AuthorityLevel.Staff, AuthorityLevel.Contractor, AuthorityLevel.Member,
        AuthorityLevel.Leader, AuthorityLevel.Manager, AuthorityLevel.Administrator,
    };

    /// <summary>
    /// Whether anything differs from how the office opened, which is what keeps
    /// Save quiet until a change has been made to it.
    /// </summary>
    public bool Changed => Snapshot() != _opened;

    /// <summary>
    /// A form filled in from the office, or a blank one for a new office, with
    /// where it stands remembered for <see cref="Changed"/>.
    /// </summary>
    public static VisitorOfficeForm From(VisitorOfficeDto? office)
    {
        var form = new VisitorOfficeForm
        {
            Id = office?.Id,
            Name = office?.Name ?? string.Empty,
            IsActive = office?.IsActive ?? true,
            HasPassword = office?.HasKioskPassword ?? false,
            ReminderAt = office?.ReminderAt ?? string.Empty,
            ReceptionUserId = office?.ReceptionUserId,
            ReceptionName = office?.ReceptionName,
            WelcomeLine = office?.WelcomeLine ?? string.Empty,
            FireSafety = office?.FireSafety ?? string.Empty,
            HealthSafety = office?.HealthSafety ?? string.Empty,
            AskMobile = office?.AskMobile ?? VisitorMobileAsk.Ask,
        };
        if (office is not null)
        {
            form.Bands.UnionWith(office.HostBands);
            form.RoleIds.UnionWith(office.HostRoleIds);
        }
        // Taken only after the bands and positions are filled in. Taken earlier, Changed would be
        // true the moment the form opened. A form made with new instead of From keeps an empty
        // snapshot and always reads as changed.
        form._opened = form.Snapshot();
        return form;
    }

    /// <summary>
    /// One connected computer's line on an office's card.
    /// </summary>
    public static (string Text, bool Answering) KioskLine(VisitorKioskDto kiosk, DateTime nowUtc)
    {
        // The answering rule lives in VisitorKioskRules, so the card and anything else that uses
        // it agree.
        var answering = VisitorKioskRules.IsAnswering(kiosk.LastSeenAt, nowUtc);
        var status = answering
            ? "Answering"
            : kiosk.LastSeenAt is DateTime lastSeen
                ? $"Not answering since {When(lastSeen, nowUtc)}"
                : "Not heard from yet";

        var parts = new List<string>
        {
            status,
        };

        if (!string.IsNullOrWhiteSpace(kiosk.AppVersion))
        {
            // Strips any leading v first, so "1.4" and "v1.4" both show as "v1.4", never "vv1.4".
            parts.Add("v" + kiosk.AppVersion.TrimStart('v'));
        }

        // The connected date is shown in NZ time in a fixed culture, for example "3 Mar", whatever
        // the browser's culture.
        var connected = $"connected {NzClock.FromUtc(kiosk.CreatedAt).ToString("d MMM", System.Globalization.CultureInfo.InvariantCulture)}";
        if (!string.IsNullOrWhiteSpace(kiosk.ConnectedBy))
        {
            connected += $" by {kiosk.ConnectedBy}";
        }
        parts.Add(connected);

        return (string.Join(" · ", parts), answering);
    }

    /// <summary>
    /// A time in NZ time: an hour and a minute for today, with the day
    /// otherwise.
    /// </summary>
    private static string When(DateTime utc, DateTime nowUtc)
    {
        var local = NzClock.FromUtc(utc);
        var time = local.ToString("h:mmtt", System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant();
        // Both times are turned into NZ dates before comparing. A kiosk last seen at 23:00 UTC can
        // therefore read "today" in NZ when the UTC date is the day before.
        return local.Date == NzClock.FromUtc(nowUtc).Date
            ? $"{time} today"
            : $"{time} {local.ToString("d MMM", System.Globalization.CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// A code to connect a computer, with how long it holds for.
    /// </summary>
    public static string CodeLine(DateTime expiresAtUtc)
        => "Type this code on the new computer, in the Visitor Log, to make it this office's kiosk. "
            + "It works once, until " + NzClock.FromUtc(expiresAtUtc)
                .ToString("h:mmtt", System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant()
            + ".";

    /// <summary>
    /// How many people can be visited at an office; 0 reads as a warning rather
    /// than a count.
    /// </summary>
    public static string HostCountLine(int count)
        => count switch
        {
            1 => "1 person can be visited here.",
            0 => "Nobody can be visited here yet.",
            _ => $"{count} people can be visited here.",
        };

    /// <summary>
    /// Today's date is added only so the time can be formatted, and the date is then dropped:
    /// "17:30" reads "Reminds at 5:30pm". Text that cannot be read, or empty text, reads "No
    /// reminder".
    /// </summary>
    public static string ReminderLine(string reminderAt)
        => Raldalio.Core.Time.TimeFieldText.TryParse(reminderAt, out var at)
            ? $"Reminds at {DateTime.Today.Add(at).ToString("h:mmtt", System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant()}"
            : "No reminder";

    /// <summary>
    /// Why this office may not be saved as it stands, in the order to fix it in.
    /// </summary>
    public IReadOnlyList<string> Problems()
    {
        var missing = new List<string>();

        if (Name.Trim().Length == 0)
        {
            missing.Add(NameMissing);
        }
        // An empty password is allowed because it means keep the current one. Only a new one that
        // is too short is refused: 5 characters fails, 6 passes.
        if (Password.Length > 0 && Password.Length < 6)
        {
            missing.Add(PasswordShort);
        }

        // An empty reminder means none and passes. Text that HourMinute cannot read, such as
        // "5pm-ish", blocks saving.
        if (ReminderAt.Trim().Length > 0 && Raldalio.Core.Time.TimeFieldText.HourMinute(ReminderAt) is null)
        {
            missing.Add(ReminderBad);
        }

        // Length is counted after trimming, the same text ToRequest sends, so spaces at the ends
        // never push it past 200.
        if (WelcomeLine.Trim().Length > 200)
        {
            missing.Add(WelcomeLong);
        }

        // One message covers both safety fields. Either one over 1000 trimmed characters adds it
        // once.
        if (FireSafety.Trim().Length > 1000
            || HealthSafety.Trim().Length > 1000)
        {
            missing.Add(SafetyLong);
        }

        return missing;
    }

    /// <summary>
    /// Something worth saying about the office as drawn, which saving can change
    /// but which no rule is broken by.
    /// </summary>
    public IReadOnlyList<string> Warnings()
    {
        var warnings = new List<string>();

        if (Bands.Count == 0 && RoleIds.Count == 0)
        {
            warnings.Add(NobodyToVisit);
        }
        // Warns only when no password is stored and none has been typed. A stored one with an
        // empty box is kept.
        if (!HasPassword && Password.Length == 0)
        {
            warnings.Add(PasswordNone);
        }

        return warnings;
    }

    public const string PasswordNone = "No password is set. Staff cannot leave the kiosk until one is.";

    /// <summary>
    /// The line shown when the office already has a password.
    /// </summary>
    public const string PasswordSetLine = "A password is set. Type a new one to change it.";

    public SaveVisitorOfficeRequest ToRequest()
    {
        var welcome = WelcomeLine.Trim();
        var fireSafety = FireSafety.Trim();
        var healthSafety = HealthSafety.Trim();

        return new SaveVisitorOfficeRequest
        {
            Name = Name.Trim(),
            IsActive = IsActive,
            HostBands = Bands.OrderBy(b => b).ToList(),
            HostRoleIds = RoleIds.OrderBy(r => r).ToList(),

            // Empty means no change, never "none".
            KioskPassword = Password.Length > 0 ? Password : null,
            ReminderAt = Raldalio.Core.Time.TimeFieldText.HourMinute(ReminderAt),
            ReceptionUserId = ReceptionUserId,
            WelcomeLine = welcome.Length > 0 ? welcome : null,
            FireSafety = fireSafety.Length > 0 ? fireSafety : null,
            HealthSafety = healthSafety.Length > 0 ? healthSafety : null,
            AskMobile = AskMobile,
        };
    }

    /// <summary>
    /// Every field that Save sends goes into this one line, so Changed compares what would be saved
    /// rather than raw field text. Password is included, so typing a new one counts as a change.
    /// </summary>
    private string Snapshot()
    {
        const string separator = "|";
        var parts = new object?[]
        {
            Name.Trim(),
            IsActive,
            string.Join(",", Bands.Order()),
            string.Join(",", RoleIds.Order()),
            Password,
            Raldalio.Core.Time.TimeFieldText.HourMinute(ReminderAt) ?? ReminderAt.Trim(),
            ReceptionUserId,
            WelcomeLine.Trim(),
            FireSafety.Trim(),
            HealthSafety.Trim(),
            AskMobile,
        };
        return string.Join(separator, parts);
    }
}
