using Raldalio.Application.DTOs.Access;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The rules on the Access record: when a sign-in action may be taken, and the sheet's content
/// where that is worked out without a render, because a test must be able to hold the rule.
/// </summary>
/// <remarks>
/// The API refuses every one of these again where it matters. This tells the clerk the same thing
/// before a round trip: the button does nothing.
/// </remarks>
public static class AccessRecordRules
{
    /// <summary>Whether acting on the record is allowed here: the rule, then the sign-in right.</summary>
    public static bool MayAct(AccessUserDto record, Func<string, bool> holds, string key)
        => record.CanManage == true && holds(key);

    /// <summary>Whether this phone's own action is open: its row, then the right.</summary>
    public static bool MayRemovePhone(AccessUserDto record, AccessPhoneDto phone, Func<string, bool> holds)
        => phone.CanManage == true && phone.Status == "Active" && MayAct(record, holds, "ACCESS_REMOVE_DEVICES");

    /// <summary>Whether marking this phone as the work phone is open: its row, then the right. Only Active can be marked.</summary>
    public static bool MayMarkWorkPhone(AccessUserDto record, AccessPhoneDto phone, Func<string, bool> holds)
        => phone.CanMarkWorkPhone == true && phone.Status == "Active" && MayAct(record, holds, "ACCESS_MANAGE_LOGINS");

    /// <summary>Whether a set-up code may be made for the phone app: it must be switched on, then the right.</summary>
    public static bool MayMakePhoneCode(AccessUserDto record, Func<string, bool> holds)
        => record.PhoneAccess && MayAct(record, holds, "ACCESS_RESET_ACTIVATION");

    /// <summary>
    /// Whether this login has no account to set up from yet: its invitation has not been accepted.
    /// False when there is no state, or when the account has been made.
    /// </summary>
    public static bool HasNoAccountYet(InvitationStateDto? state)
        => state is not null && state.State != "SetUp";

    /// <summary>The note put above the set-up code button when the record has no account yet.</summary>
    /// <remarks>
    /// It names the other way rather than only the failure: where work phones are supplied, a work
    /// phone can be prepared here; otherwise the clerk is told where that is switched on.
    /// </remarks>
    public static string? NoAccountYet(string firstName, InvitationStateDto state)
        => !state.WorkPhones
            ? $"{firstName} has no account yet, so a set-up code cannot be made. Their own phone "
              + "is set up once they have made their account. To get a work phone ready for them "
              + "before then, tick that the organisation supplies work phones in Admin › Settings › New staff, "
              + "then use Prepare a work phone here."
            : $"{firstName} has no account yet, so a set-up code cannot be made. To get a work "
              + "phone ready for them now, use Prepare a work phone below. Their own phone is "
              + "set up once they have made their account.";

    /// <summary>
    /// Whether a work phone may be prepared here: the switch is on, the state allows preparing,
    /// and the right is held.
    /// </summary>
    public static bool MayPrepareWorkPhone(AccessUserDto record, InvitationStateDto? state, Func<string, bool> holds)
        => state is not null && state.WorkPhones && state.CanPrepare && MayAct(record, holds, "ACCESS_RESET_ACTIVATION");

    /// <summary>Whether a test record may be started again: it must be a test record, then the right.</summary>
    public static bool MayStartAgain(AccessUserDto record, Func<string, bool> holds)
        => record.IsTestUser && MayAct(record, holds, "ACCESS_TEST_PEOPLE");

    /// <summary>Whether this session may be ended: it is active, its row allows it, then the right.</summary>
    public static bool MayEnd(SessionRow session, Func<string, bool> holds)
        => session.IsActive && session.Source.CanManage == true && holds("ACCESS_REVOKE_SESSIONS");

    /// <summary>The note that the record is outranked, or null.</summary>
    /// <remarks>Only the outranked cause is said in words; a clerk with none of the rights is told nothing.</remarks>
    public static string? OutrankedLine(AccessUserDto record, Func<string, bool> holds)
        => record.CanManage is false && ActionKeys.Any(holds)
            ? $"{record.FullName}'s position ranks the same as yours or above it, so the sign-in actions "
              + "on this record are not yours to take."
            : null;

    /// <summary>The rows of the access sheet, worked out without a render.</summary>
    public static IReadOnlyList<AccessField> Fields(AccessUserDto s)
    {
        // The order of this list and the adds below is the order the sheet shows its rows;
        // desktop, phone app, web and terminal access always come first, whatever else the record
        // holds.
        var fields = new List<AccessField>
        {
            AccessField.Of("Sign-in name", s.Username, copyable: true, mono: true),
            AccessField.Of("Desktop access", s.PCActive ? "Enabled" : "Disabled",
                           tag: s.PCActive ? null : "Cannot sign in", tagWarns: true),
            PhoneApp(s),
            AccessField.Of("Web", s.WebAccess ? "Enabled" : "Disabled"),
            AccessField.Of("Site terminal", s.TerminalAccess ? "Enabled" : "Disabled"),
        };
        // Adds nothing unless a held-since date is known, so a record that was never rehired has
        // no Sign-in row.
        fields.AddRange(HeldSignIn(s));
        fields.Add(AccessField.Of("Email", s.Email, copyable: true));
        fields.Add(AccessField.Of("Phone", s.Phone, copyable: true));
        fields.Add(AccessField.Of("Last desktop sign-in", LoginRow.When(s.LastPcLogin), mono: true));
        // Adds nothing when the phone app is off, so the limit and PIN rows sit between the last
        // desktop sign-in and the test record only for records with phone access.
        fields.AddRange(PhoneLimit(s));
        // Marked with emphasis and a reason only when it is a test record; an ordinary record
        // shows a plain "No".
        fields.Add(AccessField.Of("Test record", s.IsTestUser ? "Yes" : "No",
                                  tag: s.IsTestUser ? "Excluded from reports" : null, tagWarns: true));
        fields.Add(AccessField.Of("Desktop version", s.PcVersion, mono: true, copyable: true));
        return fields;
    }

    /// <remarks>Not switched on says nothing about a limit, because a phone that cannot sign in has no counted set to limit.</remarks>
    private static AccessField[] PhoneLimit(AccessUserDto s)
    {
        // Uses "is false" on purpose to match the other checks; PhoneAccess is a bool here, so
        // this returns empty exactly when access is off.
        if (s.PhoneAccess is false) return Array.Empty<AccessField>();
        // Reads as the count against the cap, e.g. 2 phones with a limit of 3 gives "2 of 3".
        var limit = AccessField.Of("Phone limit", $"{s.PhoneCount} of {s.MobileLimit}", mono: true);
        var pin = s.SimplePin
            ? new[] { AccessField.Of("Simple PIN", "Allowed", tag: "Any five digits", tagWarns: true) }
            : Array.Empty<AccessField>();
        // The limit row always comes first, followed by the Simple PIN row only when a simple PIN
        // is allowed.
        return [limit, .. pin];
    }

    /// <summary>
    /// Without a known start date the value is just "Enabled"; with one it reads e.g. "Enabled
    /// since 4 Mar 2024" in NZ local time.
    /// </summary>
    private static AccessField PhoneApp(AccessUserDto s)
        => AccessField.Of("Phone app",
                          s.PhoneAccess
                              ? "Enabled" + (s.PhoneAccessSince is { } since
                                    ? $" since {Raldalio.Core.Time.NzStamp.ToStamp(Raldalio.Core.Time.NzClock.FromUtc(since), "d MMM yyyy")}"
                                    : string.Empty)
                              : "Disabled");

    /// <summary>
    /// The line that the sign-in has been held across a rehire, for the sheet: only where a date it is held
    /// since is known.
    /// </summary>
    private static AccessField[] HeldSignIn(AccessUserDto s)
        => s.SignInHeldSince is { } since
            ? [AccessField.Of("Sign-in", $"Held since {LoginRow.HeldOn(since)}", tag: "Rehired", tagWarns: true)] : [];

    /// <summary>
    /// OutrankedLine only speaks when the clerk holds at least one of these rights, so a clerk who
    /// could do nothing anyway is not told they are outranked. ACCESS_TEST_PEOPLE is not in this
    /// list.
    /// </summary>
    private static readonly string[] ActionKeys =
    {
        "ACCESS_MANAGE_LOGINS",
        "ACCESS_RESET_PASSWORD",
        "ACCESS_RESET_ACTIVATION",
        "ACCESS_REMOVE_DEVICES",
        "ACCESS_REVOKE_SESSIONS",
    };
}
