using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Admin
{
    /// <summary>
    /// The words the set-up code card speaks. Held here, not typed into the .razor, so they have
    /// one place to change them in.
    /// </summary>
    public static class PhoneSetupCodeWords
    {
        public const string DoneLine = "Done hides the code. It cannot be shown again.";
        public const string Copied = "Copied.";
        public const string NotCopied = "The code could not be copied. Read it from the screen instead.";

        public const string NoneOpen = "No set-up code is open.";
        public const string Cancelled = "The code was cancelled. It no longer works.";
        public const string NoLongerOpen = "That code no longer works. It was used, cancelled or replaced, or it ran out.";
        public const string NotOnThisServer = "Set-up codes are not available on this server yet.";

        public const string QrName = "QR code for the set-up code";

        /// <summary>An instant, shown as a New Zealand date and time.</summary>
        public static string Stamp(DateTime utc) =>
            NzClock.FromUtc(utc).ToStamp("d MMM yyyy");

        /// <summary>
        /// The open code. It says who made it when it was made by a named person, and how long it
        /// works for.
        /// </summary>
        public static string OpenLine(PhoneSetupCodeStatusDto open)
        {
            ArgumentNullException.ThrowIfNull(open);

            // A null, empty or whitespace CreatedBy gives the line without a name; otherwise the
            // name is trimmed before use.
            var made = string.IsNullOrEmpty(open.CreatedBy)
                ? "A set-up code is open, made on " + Stamp(open.CreatedAt) + "."
                : "A set-up code is open, made by " + open.CreatedBy.Trim() + " on " + Stamp(open.CreatedAt) + ".";
            return made + " It works until " + Stamp(open.ExpiresAt) + ".";
        }

        /// <summary>Where the open code was last sent, if it was sent.</summary>
        public static string? SentLine(PhoneSetupCodeStatusDto open)
        {
            ArgumentNullException.ThrowIfNull(open);

            // Any SentBy other than exactly "Email" or "Text", null included, means not sent, and
            // no line is shown.
            var where = open.SentBy switch { "Email" => "Sent by email", "Text" => "Sent by text", _ => null };
            if (where is null)
            {
                return null;
            }
            // When SentAt is missing the line still says where it went, just without a time.
            return open.SentAt is { } when
                ? where + " on " + Stamp(when) + "."
                : where + ".";
        }

        /// <summary>
        /// What the server said about the sending: where it went, or the problem it reported.
        /// </summary>
        public static string Result(PhoneSetupCodeSentDto sent)
        {
            ArgumentNullException.ThrowIfNull(sent);

            if (sent.Sent)
            {
                // An empty SentTo reads as plain "Sent." rather than naming nothing.
                return sent.SentTo is { Length: > 0 } to ? "Sent to " + to + "." : "Sent.";
            }
            // A blank Problem falls back to a general line so the card is never left empty.
            return sent.Problem is { Length: > 0 } problem ? problem : "It was not sent.";
        }

        /// <summary>
        /// The words for a failure, drawn from <see cref="ExceptionUserMessageExtensions.ToUserMessage">
        /// ToUserMessage</see>. The one exception is a <b>refusal</b>, whose own message is shown.
        /// </summary>
        public static string Failure(Exception ex) =>
            ex.IsRefusal() ? ex.Message : ex.ToUserMessage();

        /// <summary>
        /// Whether the code on the card is still the open one: their expiry times agree to within
        /// two seconds.
        /// </summary>
        public static bool StillOpen(PhoneSetupCodeCard? shown, PhoneSetupCodeStatusDto? open) =>
            shown is not null && open is not null
            && Math.Abs((open.ExpiresAt - shown.ExpiresAtUtc).TotalSeconds) < 2;
    }

    /// <summary>
    /// The QR code for a phone set-up code, drawn as SVG.
    /// </summary>
    public static class PhoneSetupQr
    {
        /// <summary>Level M.</summary>
        public static string Svg(string text)
        {
            // QRCoder is never asked to encode a blank text; null or whitespace throws here.
            ArgumentException.ThrowIfNullOrWhiteSpace(text);

            using var generator = new QRCoder.QRCodeGenerator();
            using var data = generator.CreateQrCode(text, QRCoder.QRCodeGenerator.ECCLevel.M);
            // Eight is the pixels per module. ViewBoxAttribute lets the SVG scale to its
            // container, and the quiet zone is kept so scanners can find the edges.
            return new QRCoder.SvgQRCode(data).GetGraphic(
                8,
                darkColorHex: "#000000",
                lightColorHex: "#ffffff",
                drawQuietZones: true,
                sizingMode: QRCoder.SvgQRCode.SizingMode.ViewBoxAttribute);
        }
    }

    /// <summary>
    /// What the Phones tab keeps while it is being read, until somebody saves it.
    /// <para>
    /// A value is staged only where it differs from what is saved. Saving sends only the staged
    /// fields.
    /// </para>
    /// </summary>
    public sealed class PhoneSetupSettingsDraft
    {
        private bool? _codesOn;
        private bool? _codeEmail;
        private bool? _codeText;
        private bool? _codeQr;
        private bool? _codeSelf;
        private bool? _passwordOn;
        private int? _codeHours;

        /// <summary>The server's last answer.</summary>
        public PhoneSetupSettingsDto Saved { get; private set; }

        /// <summary>The Phones tab's heading.</summary>
        public const string Title = "Phones";
        public const string Intro =
            "How a person sets up the Raldalio app on their phone. The first time, the phone takes a "
          + "set-up code or their username and password, then they choose a five-digit PIN, which opens "
          + "Raldalio from then on.";

        public const string CodesName = "Set-up codes";
        public const string CodesCaption =
            "A manager makes a one-off code for a person in Admin › Logins, and the phone takes it in place of the"
          + " username and password.";
        public const string HoursName = "A code works for";
        public const string HoursCaption =
            "A code not used by then stops working, and a new one is needed. Codes already made keep the time"
          + " they were made with.";
        public const string EmailName = "Raldalio can email codes";
        public const string EmailCaption =
            "Offers Email it beside a new code, to the email address on the person's record.";
        public const string TextName = "Raldalio can text codes";
        public const string TextCaption =
            "Offers Text it beside a new code, to the New Zealand mobile number on the person's record.";
        public const string QrName = "Show a QR code";
        public const string QrCaption = "Beside a new code, for the phone to scan instead of typing it.";
        public const string SelfName = "People can make a code for their own phone";
        public const string SelfCaption =
            "In Settings on the computer, on Linked accounts under Your phone. Only for people whose phone app"
          + " is switched on.";
        public const string PasswordName = "Phones can also be set up with a username and password";
        public const string PasswordCaption = "The way phones were set up before set-up codes.";

        public const string NoWayInLine =
            "A phone needs a way to be set up: set-up codes, the username and password, or both."
          + " These settings cannot be saved with both off.";

        public const string LockPointer = "How long a phone waits before it locks is on the Screen lock tab.";

        /// <param name="saved">What the server last held. Never null.</param>
        public PhoneSetupSettingsDraft(PhoneSetupSettingsDto saved) =>
            Saved = saved ?? throw new ArgumentNullException(nameof(saved));

        /// <summary>The library's default settings.</summary>
        public static PhoneSetupSettings Seed => PhoneSetupSettings.Seed;

        public bool CodesOn => _codesOn ?? Saved.CodesOn;
        public int CodeHours => _codeHours ?? Saved.CodeHours;
        public bool CodeEmail => _codeEmail ?? Saved.CodeEmail;
        public bool CodeText => _codeText ?? Saved.CodeText;
        public bool CodeQr => _codeQr ?? Saved.CodeQr;
        public bool CodeSelf => _codeSelf ?? Saved.CodeSelf;
        public bool PasswordOn => _passwordOn ?? Saved.PasswordOn;

        public bool CodesOnChanged => _codesOn is not null;
        public bool CodeHoursChanged => _codeHours is not null;
        public bool CodeEmailChanged => _codeEmail is not null;
        public bool CodeTextChanged => _codeText is not null;
        public bool CodeQrChanged => _codeQr is not null;
        public bool CodeSelfChanged => _codeSelf is not null;
        public bool PasswordOnChanged => _passwordOn is not null;

        public IReadOnlyList<int> HourChoices =>
            Saved.HourChoices is { Length: > 0 } choices ? choices : PhoneSetupCodeRules.HourChoices;

        /// <summary>How many fields differ from the server.</summary>
        public int Changes =>
            new object?[] { _codesOn, _codeHours, _codeEmail, _codeText, _codeQr, _codeSelf, _passwordOn }
                .Count(x => x is not null);

        /// <summary>
        /// Neither way in is on. Saving that is refused, so the card says so before the button is
        /// pressed.
        /// </summary>
        public bool NoWayIn => !CodesOn && !PasswordOn;
        /// <summary>
        /// A value equal to the saved one clears the override instead of storing it, so flipping a
        /// switch on and back off leaves Changes at zero.
        /// </summary>
        public void SetCodesOn(bool v) => _codesOn = v == Saved.CodesOn ? null : v;
        public void SetCodeHours(int v) => _codeHours = v == Saved.CodeHours ? null : v;
        public void SetCodeEmail(bool v) => _codeEmail = v == Saved.CodeEmail ? null : v;
        public void SetCodeText(bool v) => _codeText = v == Saved.CodeText ? null : v;
        public void SetCodeQr(bool v) => _codeQr = v == Saved.CodeQr ? null : v;
        public void SetCodeSelf(bool v) => _codeSelf = v == Saved.CodeSelf ? null : v;
        public void SetPasswordOn(bool v) => _passwordOn = v == Saved.PasswordOn ? null : v;

        public void Discard()
        {
            // CodeHours is cleared on its own line because it is int? and cannot share the bool?
            // chained assignment.
            _codesOn = _codeEmail = _codeText = _codeQr = _codeSelf = _passwordOn = null;
            _codeHours = null;
        }

        /// <summary>The save, as the server is asked. Fields not changed are sent as null.</summary>
        public UpdatePhoneSetupSettingsRequest Request() => new(
            _codesOn, _codeHours, _codeEmail, _codeText,
            _codeQr, _codeSelf, _passwordOn);

        public async Task SaveAsync(IRaldalioApiClient api)
        {
            ArgumentNullException.ThrowIfNull(api);
            // With nothing staged, the server is not called at all, so no request is made with
            // every field null.
            if (Changes == 0)
            {
                return;
            }
            // Saved is replaced before Discard so the properties never fall back to the old
            // baseline. If the call throws, neither line runs and the staged fields survive for a
            // retry.
            Saved = await api.SavePhoneSetupSettingsAsync(Request());
            Discard();
        }

        /// <summary>For the "Saved: …" caption.</summary>
        public static string StateWord(bool on) => on ? "On" : "Off";
    }

    /// <summary>
    /// What the Record alerts tab keeps while it is being read, until somebody saves it.
    /// <para>
    /// A value is recorded only where it differs from the server's saved row, so
    /// <see cref="Changes"/> counts the controls the manager has actually moved. Discard puts every
    /// override back to nothing, and the screen is reading the server's values again.
    /// </para>
    /// </summary>
    public sealed partial class PlanAlertSettingsDraft
    {
        private bool? _barriers;
        private bool? _stalled;
        private bool? _noJournals;
        private bool? _riskConcern;
        private bool? _routines;
        private int? _barrierThreshold;
        private int? _stalledWeeks;
        private int? _noJournalsWeeks;

        /// <summary>The server's last answer. Replaced by whatever the server returns, never edited.</summary>
        public PlanAlertSettingsDto Saved { get; private set; }


        /// <param name="saved">What the server last held.</param>
        public PlanAlertSettingsDraft(PlanAlertSettingsDto saved) => Saved = saved;

        /// <summary>How many of the settings the admin has changed and not yet saved.</summary>
        public int Changes => new object?[]
        {
            _barriers, _stalled, _noJournals, _riskConcern, _routines,
            _barrierThreshold, _stalledWeeks, _noJournalsWeeks,
        }.Count(v => v is not null);

        // The effective value of each, for the number fields to read.
        public int BarrierThreshold => _barrierThreshold ?? Saved.BarrierThreshold;
        public int StalledWeeks => _stalledWeeks ?? Saved.StalledWeeks;
        public int NoJournalsWeeks => _noJournalsWeeks ?? Saved.NoJournalsWeeks;

        /// <summary>
        /// Same rule as the switches: setting a number back to its saved value removes it from
        /// Changes.
        /// </summary>
        public void SetBarrierThreshold(int count) => _barrierThreshold = count == Saved.BarrierThreshold ? null : count;
        public void SetStalledWeeks(int weeks) => _stalledWeeks = weeks == Saved.StalledWeeks ? null : weeks;
        public void SetNoJournalsWeeks(int weeks) => _noJournalsWeeks = weeks == Saved.NoJournalsWeeks ? null : weeks;

        // The switches: on while the saved row says since when, unless moved here.
        public bool BarriersOn => _barriers ?? Saved.BarriersOnSince != null;
        public bool StalledOn => _stalled ?? Saved.StalledOnSince != null;
        public bool NoJournalsOn => _noJournals ?? Saved.NoJournalsOnSince != null;
        public bool RiskConcernOn => _riskConcern ?? Saved.RiskConcernOnSince != null;
        public bool RoutinesOn => _routines ?? Saved.RoutinesOnSince != null;

        public void SetBarriers(bool on) => _barriers = on == (Saved.BarriersOnSince != null) ? null : on;
        public void SetStalled(bool on) => _stalled = on == (Saved.StalledOnSince != null) ? null : on;
        public void SetNoJournals(bool on) => _noJournals = on == (Saved.NoJournalsOnSince != null) ? null : on;
        public void SetRiskConcern(bool on) => _riskConcern = on == (Saved.RiskConcernOnSince != null) ? null : on;
        public void SetRoutines(bool on) => _routines = on == (Saved.RoutinesOnSince != null) ? null : on;

        public bool BarriersChanged => _barriers is not null;
        public bool StalledChanged => _stalled is not null;
        public bool NoJournalsChanged => _noJournals is not null;
        public bool RiskConcernChanged => _riskConcern is not null;
        public bool RoutinesChanged => _routines is not null;
        public bool BarrierThresholdChanged => _barrierThreshold is not null;
        public bool StalledWeeksChanged => _stalledWeeks is not null;
        public bool NoJournalsWeeksChanged => _noJournalsWeeks is not null;
        public void Discard()
        {
            _barriers = _stalled = _noJournals = _riskConcern = _routines = null;
            // The number overrides are cleared apart from the bool? ones because a chained
            // assignment needs one type.
            _barrierThreshold = _stalledWeeks = _noJournalsWeeks = null;
        }

        /// <summary>
        /// Save. The server is given every field, not just the ones that were changed, and its
        /// answer becomes the new baseline.
        /// </summary>
        public async Task SaveAsync(IRaldalioApiClient api)
        {
            // Every field is sent at its effective value, so a field nobody touched is still sent
            // and overwrites the server with what this draft last read.
            var answer = await api.UpdatePlanAlertSettingsAsync(new UpdatePlanAlertSettingsRequest
            {
                BarriersOn = BarriersOn,
                BarrierThreshold = BarrierThreshold,
                StalledOn = StalledOn,
                StalledWeeks = StalledWeeks,
                NoJournalsOn = NoJournalsOn,
                NoJournalsWeeks = NoJournalsWeeks,
                RiskConcernOn = RiskConcernOn,
                RoutinesOn = RoutinesOn,
            });
            // The server's answer becomes the baseline before Discard runs, so the effective
            // values read the server's own values from then on, including any the server changed.
            Saved = answer;
            // Runs only after the save returns; if the call throws, the staged values stay and the
            // manager can try again.
            Discard();
        }
    }
}
