/*
 * Three admin dialogs built on AdminWorkflow: sending a reset code to a login, removing one phone
 * from a login, and deleting a position. Each one overrides the base's step names, labels, Rule
 * and CanNext, gives the view text built from the DTO it was opened with, and calls the server
 * through IRaldalioApiClient. The reset dialog calls the server when it leaves its first step. The
 * other two call it in FinishAsync. Each one changes the base's IsBusy and Failure and then calls
 * Notify. The position dialog needs LoadAsync to succeed before its Confirm step can open.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// Sending someone a reset code, asked for from their record.
///
/// The code goes to them alone, never to the person running this. This
/// says what will happen, takes the one choice of where it goes (email
/// or mobile), sends it, and then says what to tell them.
/// </summary>
public sealed class LoginRecoveryWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly AccessUserDto _source;

    public LoginRecoveryWorkflow(IRaldalioApiClient api, AccessUserDto source)
    {
        _api = api;
        _source = source;
        // The subtitle is fixed here from the record, so it does not follow later changes to the
        // DTO.
        Subtitle = "Send " + source.FullName + " a code to choose their own password.";
    }

    public override string Title => "Send a reset";

    public override IReadOnlyList<string> StepNames => new[] { "Where it goes", "Sent" };

    public override string FinishLabel => "Done";

    /// <summary>
    /// Step 1 is the first of the two StepNames, so the button that leaves it is the send.
    /// </summary>
    public override string NextLabel => Step == 1 ? "Send the code" : base.NextLabel;

    public override string? Rule => Step == 1
        ? "The code goes to them alone. You never see it, and their password does not change until they use it."
        : "Nothing has changed yet. Their current password keeps working until they choose a new one.";

    /// <summary>
    /// Nothing is in the way of sending. Whether it could be sent is answered
    /// by <see cref="SendResetCodeResultDto.Sent"/> when it goes.
    /// </summary>
    public override bool CanNext => !IsBusy;

    /// <summary>
    /// Nothing is held back to be saved later. The only change is the send made when leaving step
    /// 1.
    /// </summary>
    public override bool IsDirty => false;

    public override string DiscardLine => string.Empty;

    // ── The person, and where the code would land ────────────────

    public string PersonName => _source.FullName;

    public string RoleLine => _source.RoleName + " · sign-in name " + _source.Username;

    public string Status => _source.IsTerminated ? "Terminated" : "Active";

    public string OnRecordLabel => "On " + _source.FullName + "'s record";

    public string RecordedEmail =>
        string.IsNullOrWhiteSpace(_source.Email) ? "Not recorded" : _source.Email!;

    public string RecordedPhone =>
        string.IsNullOrWhiteSpace(_source.Phone) ? "Not recorded" : _source.Phone!;

    /// <summary>
    /// Takes the first word of a name so the text can use it. " X  Y " trims to "X  Y", splits
    /// without empty entries into X and Y, and gives "X". An empty or whitespace-only name gives
    /// "there".
    /// </summary>
    private static string First(string name)
    {
        var first = name.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        return string.IsNullOrEmpty(first) ? "there" : first;
    }

    /// <summary>
    /// Holds the enum's default value until Choose is called, and that value is what gets sent if
    /// nobody chooses.
    /// </summary>
    public PasswordResetChannel Channel { get; private set; }

    public void Choose(PasswordResetChannel channel)
    {
        Channel = channel;
        Notify();
    }

    // ── What will actually happen ────────────────────────────────

    public IReadOnlyList<string> CodeConsequences => new[]
    {
        $"A six-digit code goes to {First(_source.FullName)} by the way you choose. It works for {(int)PasswordResetRules.CodeLife.TotalMinutes} minutes, once.",
        "The message tells them to click Forgot password on the sign-in screen, type their sign-in name, then I already have a code.",
        "They choose their own password with it. Then they are signed out everywhere else, and their PIN and other quicker sign-ins stop.",
        "The email goes to the address on their profile, else the one their sign-in holds; the text to the first mobile on their profile.",
        "Sending is logged against your name. The code itself is never shown or logged."
    };

    // Written on leaving the step, when a code has really gone out.
    public string? SentLine { get; private set; }

    public IReadOnlyList<string> CodeTellThem => new[]
    {
        "On the Raldalio sign-in screen, click Forgot password and type " + _source.Username + ".",
        "Click I already have a code, type the code and choose a new password.",
        "Nobody from the organisation ever asks for the code, you included."
    };

    // ── Sending is the step, not finish ──────────────────────────
    //
    // Leaving the first step sends, so a failed send keeps the dialog on
    // that step with the reason shown instead of moving on.

    protected override async Task<bool> LeavingStepAsync()
    {
        // Only leaving step 1 calls the server. Any other step moves on without a call.
        if (Step != 1)
        {
            return true;
        }

        // Busy is set and the old reason cleared before the await. That makes CanNext false while
        // the send is in flight, so the button cannot start a second send.
        IsBusy = true;
        Failure = null;
        Notify();
        try
        {
            var result = await _api.SendAccessResetCodeAsync(_source.UserId, Channel);
            // A send the server refused puts its reason in Failure. Returning false keeps the
            // dialog on this step.
            if (!result.Sent)
            {
                Failure = result.Says;
                return false;
            }

            // The server's own wording is shown on the Sent step.
            SentLine = result.Says;
            Wrote(_source.UserId);
            return true;
        }
        catch (Exception ex)
        {
            // A thrown error is handled like a refused send: the message is shown and the step
            // does not change.
            Failure = ex.ToUserMessage();
            return false;
        }
        finally
        {
            // Runs on every path, including the returns inside try, so busy is always cleared.
            IsBusy = false;
            Notify();
        }
    }

    protected override Task FinishAsync()
    {
        // The code has already gone out when the step was left, so finishing only closes the
        // dialog.
        Discard();
        return Task.CompletedTask;
    }
}

/// <summary>
/// Removing one phone from a colleague's login.
///
/// One step, because it is one decision.
/// </summary>
public sealed class PhoneRemoveWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly AccessUserDto _login;
    private readonly AccessPhoneDto _phone;

    public PhoneRemoveWorkflow(IRaldalioApiClient api, AccessUserDto login, AccessPhoneDto phone)
    {
        _api = api;
        _login = login;
        _phone = phone;
        Subtitle = login.FullName;
    }

    public override string Title => "Remove this phone";

    public override IReadOnlyList<string> StepNames => new[] { "Confirm" };

    public override string FinishLabel => "Remove the phone";

    public override bool IsDanger => true;

    public override string? Rule =>
        "Removing a phone stops its PIN opening Raldalio and signs it out now. It is written to History against your name.";

    public override bool CanNext => !IsBusy;

    public override bool IsDirty => false;

    public override string DiscardLine => "Nothing has been removed.";

    /// <summary>
    /// The display name comes from PhoneRow, so it matches how the phone is named elsewhere.
    /// </summary>
    public string PhoneName => PhoneRow.From(_phone).Name;

    public string Model => string.IsNullOrWhiteSpace(_phone.Model) ? "Not recorded" : _phone.Model!;

    public string SetUp => PhoneRow.Day(_phone.EnrolledAt);

    /// <summary>
    /// A phone that has never signed in has no date, so it shows "Never".
    /// </summary>
    public string LastSignIn => _phone.LastSignInAt is { } at ? PhoneRow.Day(at) : "Never";

    /// <summary>
    /// Falls back to the full name when no first name is recorded.
    /// </summary>
    private string FirstName =>
        string.IsNullOrWhiteSpace(_login.FirstName) ? _login.FullName : _login.FirstName!;

    public IReadOnlyList<string> Consequences => new[]
    {
        PhoneName + " stops opening Raldalio with " + FirstName + "'s PIN, on the PIN screen and on the lock.",
        "If it is signed in now, it is signed out straight away.",
        "It stops counting towards their device limit.",
        "To use it again, " + FirstName + " signs in on it with their password and chooses a new PIN. That needs their phone app access to be on."
    };

    public string CheckLine =>
        "If the phone is lost or stolen, this is enough on its own: it cannot be set up again without " + FirstName
        + "'s password. Reset the password as well if someone else may know it. To stop every phone of theirs at "
        + "once, switch the phone app off on their login instead.";

    protected override async Task FinishAsync()
    {
        // Set inside the lambda below and read once RunAsync has finished.
        AccessPhoneDto? removed = null;
        var ok = await RunAsync(async () =>
        {
            removed = await _api.RemoveAccessPhoneAsync(_login.UserId, _phone.Id);
        });
        // When RunAsync reports false, FinishAsync ends here and Done is not called.
        if (!ok)
        {
            return;
        }

        if (removed is null)
        {
            // The server has no phone of theirs by this id any more.
            Failure = "That phone is no longer set up for this person. Close this and the record will show where it stands.";
            // Failure is set outside RunAsync, so the view has to be told here.
            Notify();
            return;
        }

        // Done is reached only when the server returned the removed phone.
        Done(_login.UserId);
    }
}

/// <summary>
/// Deleting a position.
///
/// A position that someone holds cannot be deleted, so the holders are
/// read and named first. Confirm is only open once it is empty.
/// </summary>
public sealed class PositionDeleteWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly PositionBundlesDto _position;
    /// <summary>
    /// Starts empty so that Holders and BlockedLine have a list before LoadAsync has run.
    /// </summary>
    private List<RoleUserDto> _holders = new();

    public PositionDeleteWorkflow(IRaldalioApiClient api, PositionBundlesDto position)
    {
        _api = api;
        _position = position;
        // Built from the count in the DTO, not from the loaded list. With 0 the text reads "Nobody
        // holds it". With 1 it reads People(1) followed by " holds it". Any other count uses "
        // hold it".
        Subtitle = position.RoleName + " · "
            + (position.HolderCount == 0 ? "Nobody holds it" : PositionPaneRules.People(position.HolderCount) + (position.HolderCount == 1 ? " holds it" : " hold it")) + ".";
    }

    public override string Title => "Delete the position";

    public override IReadOnlyList<string> StepNames => new[] { "Its holders", "Confirm" };

    public override string FinishLabel => "Delete the position";

    // Red on the confirm step only.
    public override bool IsDanger => Step == 2;

    /// <summary>
    /// IsBlocked is checked first, so loaded holders replace the step text with the instruction to
    /// move them.
    /// </summary>
    public override string? Rule =>
        IsBlocked ? "Close this and move them first."
        : Step == 1 ? "Everybody must hold a position, so it has to be empty before it can be deleted."
        : "Permanent. The bundles it held are untouched — they belong to Raldalio, not to this position.";

    /// <summary>Who is in the position, read from the server.</summary>
    public async Task LoadAsync()
    {
        // Busy is set and the old reason cleared before the read so the view can show it is
        // loading.
        IsBusy = true;
        Failure = null;
        Notify();
        try
        {
            var holders = await _api.GetRoleUsersAsync(_position.RoleId);
            // Active holders come first, then leavers. Within each group names are sorted ignoring
            // case in the current culture.
            _holders = holders
                .OrderBy(u => u.IsActive ? 0 : 1)
                .ThenBy(u => u.FullName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            // Reached only when the read succeeds. After a failure Loaded stays false, so
            // IsBlocked and IsClear are both false and Confirm stays shut.
            Loaded = true;
        }
        catch (Exception ex)
        {
            Failure = ex.ToUserMessage();
        }
        finally
        {
            IsBusy = false;
            Notify();
        }
    }

    public bool Loaded { get; private set; }

    public string PositionName => _position.RoleName;

    public IReadOnlyList<RoleUserDto> Holders => _holders;

    /// <summary>
    /// Before loading, both of these are false. The count from the DTO is not used to decide.
    /// </summary>
    public bool IsBlocked => Loaded && _holders.Count > 0;

    public bool IsClear => Loaded && _holders.Count == 0;

    /// <summary>
    /// With three loaded holders of whom one has left, this passes 3 and 1.
    /// </summary>
    public string BlockedLine =>
        PositionDeleteRules.BlockedLine(_position.RoleName, _holders.Count, _holders.Count(h => !h.IsActive));

    public string ClearLine => PositionDeleteRules.ClearLine(_position.RoleName);

    public string DeleteLine => PositionDeleteRules.DeleteLine(_position.RoleName);

    public static string HolderNote(RoleUserDto h, string position) =>
        h.IsActive ? "In " + position : "Has left · record still names " + position;

    /// <summary>
    /// CanNext opens only after a successful load that found nobody in the position.
    /// </summary>
    public override bool CanNext => !IsBusy && IsClear;

    public override bool IsDirty => false;

    public override string DiscardLine => "Nothing has been deleted.";

    /// <summary>
    /// Carries the deleted position's RoleId.
    /// </summary>
    public event Action<int>? Deleted;

    protected override async Task FinishAsync()
    {
        var ok = await RunAsync(() => _api.DeleteRoleAsync(_position.RoleId));
        if (!ok)
        {
            return;
        }

        // Listeners hear of the delete before Done runs. Done gets null here, not a user id as in
        // the other two dialogs.
        Deleted?.Invoke(_position.RoleId);
        Done(null);
    }
}
