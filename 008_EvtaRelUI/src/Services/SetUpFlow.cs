/*
 * Takes someone from an invitation code to a finished account, one step at a time. The code is
 * checked first. Then they choose a sign-in name, email and mobile. The email is proved by a code
 * unless the invitation already proved it. Last, a password is set and the server finishes the
 * set-up, which can also sign them in. Each async step calls IRaldalioApiClient. On success it
 * moves Now forward and writes the next message into Why through Say. On failure it calls Refuse
 * or fills that field's problem property. Code is sent with every later request, so CheckAsync has
 * to succeed before anything else.
 */
using Raldalio.Application.DTOs.Auth;
using Raldalio.Core;
using Raldalio.Core.Comms;
using Raldalio.Client;

namespace EvtaRel.UI.Services
{
    public sealed class SetUpFlow
    {
        private readonly IRaldalioApiClient _api;
        /// <summary>
        /// The trimmed email the invitation arrived with. NextFromDetailsAsync compares against it,
        /// so editing a proved email still forces a new email code.
        /// </summary>
        private string _provedEmail = string.Empty;
        public SetUpFlow(IRaldalioApiClient api)
        {
            _api = api;
            Code = string.Empty;
            Name = string.Empty;
            NameOthers = Array.Empty<string>();
            Email = string.Empty;
            Mobile = string.Empty;
            EmailCode = string.Empty;
            Password = string.Empty;
            Confirm = string.Empty;
            // The flow opens on the code step's instructions. WhyTitle only matters once Refuse
            // sets WhyIsBad.
            Why = CodeOpening;
            WhyTitle = NotAccepted;
            // Defaults to true, and is init-only, so a caller can turn off the sign-in after
            // finishing in an object initialiser.
            SignsIn = true;
        }

        /// <summary>
        /// Steps in the order the flow normally moves. Caption treats Done as its default case.
        /// </summary>
        public enum Step { Code, Details, EmailCode, Password, Done }
        public Step Now { get; private set; } = Step.Code;

        public const string CodeOpening = "Type the code from your invitation. It is eight letters and numbers, like K7MP4XR9.";
        public const string Foot = "No code, or it has run out? Ask whoever invited you to send a new one.";
        private const string NotAccepted = "That was not accepted";
        private const string CannotReach = "Cannot reach the Raldalio service";

        public string Code { get; private set; }
        /// <summary>
        /// Set only by a successful CheckAsync.
        /// </summary>
        public string FirstName { get; private set; }
        public string? Organisation { get; private set; }

        public string Name { get; private set; }
        public string? NameProblem { get; private set; }
        public IReadOnlyList<string> NameOthers { get; private set; }
        public bool NameFree { get; private set; }

        public string Email { get; set; }
        public string Mobile { get; set; }
        public string? EmailProblem { get; private set; }
        public string? MobileProblem { get; private set; }
        /// <summary>The email came with the invitation already proved.</summary>
        public bool EmailProved { get; private set; }

        /// <summary>What the finish answered, <c>null</c> until it is done.</summary>
        public SetUpFinishResponse? Finished { get; private set; }

        public string EmailCode { get; private set; }
        public string? EmailCodeProblem { get; private set; }

        public string Password { get; set; }
        public string Confirm { get; set; }
        public string? PasswordProblem { get; private set; }

        public bool Busy { get; private set; }
        /// <summary>The message under the step they are on.</summary>
        public string Why { get; private set; }
        public bool WhyIsBad { get; private set; }
        public string WhyTitle { get; private set; }

        /// <summary>Whether finishing also signs them in.</summary>
        public bool SignsIn { get; init; }
        public LoginResponse? SignedIn { get; private set; }

        /// <summary>What the card is called. The organisation’s name appears only once it is known.</summary>
        public string Caption
        {
            get
            {
                switch (Now)
                {
                    case Step.Code: return "Set up your account";
                    // An empty organisation name counts as unknown, so the plain "Your account" is
                    // shown.
                    case Step.Details: return Organisation is { Length: > 0 } ? $"Your account with {Organisation}" : "Your account";
                    case Step.EmailCode: return "Check your email";
                    case Step.Password: return "Choose a password";
                    default: return "Your account is set up";
                }
            }
        }

        public bool CanCheck => !Busy && AccountSetUpRules.Normalise(Code) != null;
        /// <summary>
        /// The email check is only for an '@'. A refusal from the send comes back in EmailProblem.
        /// </summary>
        public bool CanSendEmail => !Busy && Name.Length > 0 && NameProblem == null
            && AccountSetUpRules.NameProblem(Name) == null && Email.Contains('@');
        public bool CanCheckEmailCode => !Busy && AccountSetUpRules.NormaliseEmailCode(EmailCode) != null;
        /// <summary>
        /// Stays false while Confirm is empty, so no mismatch shows before they start typing the
        /// confirmation.
        /// </summary>
        public bool ConfirmIsBad => Confirm.Length > 0 && Confirm != Password;
        /// <summary>True once every password rule is met and the confirmation matches.</summary>
        public bool CanFinish => !Busy && ResetPasswordFlow.Rules.All(r => r.Met(Password)) && Confirm == Password;

        // The address at most fills the box; the code still has to be checked by the server.
        public void Begin(string? code)
        {
            var normal = AccountSetUpRules.Normalise(code);
            // A code that does not normalise leaves Code as it was.
            if (normal != null) Code = normal;   // already in the box, shown, so sending it again is safe
        }

        public void TypeCode(string value)
        {
            Code = value;
            // Typing after a refusal brings back the opening instructions and clears the bad
            // state.
            if (WhyIsBad) Say(CodeOpening);
        }

        public async Task CheckAsync()
        {
            if (!CanCheck) return;
            // Stores the normalised form, so the same string goes with every later request. The
            // '!' holds because CanCheck has just normalised it with no await in between.
            Code = AccountSetUpRules.Normalise(Code)!;
            Busy = true;
            try
            {
                var checks = await _api.CheckSetUpCodeAsync(new SetUpCodeRequest(Code));
                if (!checks.Ok)
                {
                    // A connection error is titled CannotReach and any other refusal NotAccepted.
                    // The server's own refusal text is preferred over the default.
                    Refuse(checks.IsConnectionError ? CannotReach : NotAccepted, checks.Refusal
                        ?? "That code does not work. Check it against the email or text, or ask your organisation to send a new one. A code works once, for 7 days, and a newer code replaces an older one.");
                    return;
                }
                FirstName = checks.FirstName!;
                Organisation = checks.Organisation;
                Email = checks.Email ?? string.Empty;
                // Proved only when the server says so and there is an email; an empty email never
                // counts as proved.
                EmailProved = checks.EmailProved && Email.Length > 0;
                _provedEmail = Email.Trim();
                Mobile = checks.Mobile ?? string.Empty;
                Name = checks.SuggestedName ?? string.Empty;
                // A suggested name counts as free without asking the server again. With no
                // suggestion, NameFree is false, so the next step checks the name first.
                NameFree = Name.Length > 0;
                Now = Step.Details;
                Say($"Hello {FirstName}. Choose the name you sign in with, and the email and mobile that are yours. Only you can change them later.");
            }
            finally { Busy = false; }
        }

        public void TypeName(string value)
        {
            // Any edit drops the earlier server answer and alternatives. NameProblem is reset to
            // the local rules' verdict, and to none for an empty name, until CheckNameAsync asks
            // the server.
            Name = value.Trim();
            NameOthers = Array.Empty<string>();
            NameFree = false;
            NameProblem = Name.Length == 0 ? null : AccountSetUpRules.NameProblem(Name);
        }

        public async Task CheckNameAsync()
        {
            // Names the local rules already reject are not sent to the server.
            if (Name.Length == 0 || AccountSetUpRules.NameProblem(Name) != null) return;
            var asked = Name;
            var answer = await _api.CheckSetUpNameAsync(new SetUpNameRequest(Code, asked));
            // Example: "sam" was sent but Name is now "samuel", so the answer about "sam" is
            // discarded instead of marking "samuel" free.
            if (asked != Name) return;   // they typed on while it was being checked
            NameFree = answer.Free;
            NameProblem = answer.Free ? null : answer.Problem;
            NameOthers = answer.Alternatives ?? Array.Empty<string>();
        }

        public void PickName(string name)
        {
            // A suggestion is checked free already, which is the point of offering one.
            Name = name;
            // The suggestion is taken as given, without the trimming TypeName does.
            NameFree = true;
            NameProblem = null;
            NameOthers = Array.Empty<string>();
        }

        /// <summary>After the checks that are the same whether the email is already proved or not.</summary>
        private bool DetailsRead()
        {
            // Mobile is optional: blank passes, and anything else must convert to E.164 through
            // NzMobile.
            MobileProblem = Mobile.Trim().Length > 0 && NzMobile.ToE164(Mobile) == null
                ? "Type a New Zealand mobile number, like 021 123 4567, or leave it empty." : null;
            return MobileProblem == null;
        }

        public async Task NextFromDetailsAsync()
        {
            // The email is not proved yet, so a code is sent to it first.
            if (!EmailProved || Email.Trim() != _provedEmail)
            {
                // SendEmailCodeAsync does its own name and details checks before sending.
                await SendEmailCodeAsync();
                return;
            }
            // A proved, unchanged email needs no code, so the same name and details checks run
            // here and the flow goes straight to Password.
            if (!NameFree) await CheckNameAsync();
            if (!NameFree || !CanSendEmail) return;
            if (!DetailsRead()) return;
            Now = Step.Password;
            Say("Choose a password. Nobody else, your organisation included, ever sees it.");
        }

        public async Task SendEmailCodeAsync()
        {
            // If the server then finds the name taken, NameProblem and NameOthers are set and
            // nothing is sent.
            if (!NameFree) await CheckNameAsync();
            if (!NameFree || !CanSendEmail) return;
            if (!DetailsRead()) return;

            Busy = true;
            try
            {
                var sent = await _api.SendSetUpEmailCodeAsync(new SetUpEmailRequest(Code, Email.Trim()));
                if (!sent.Sent)
                {
                    // A refusal is shown under the email on the Details step. A connection error
                    // instead clears EmailProblem and shows a refusal in Why.
                    EmailProblem = sent.IsConnectionError ? null : sent.Says;
                    if (sent.IsConnectionError) Refuse(CannotReach, sent.Says);
                    return;
                }
                EmailProblem = null;
                // Each new code clears the code typed for the previous one, together with its
                // problem.
                EmailCode = string.Empty;
                EmailCodeProblem = null;
                Now = Step.EmailCode;
                Say(sent.Says);
            }
            finally { Busy = false; }
        }

        public void TypeEmailCode(string value)
        {
            EmailCode = value;
            // Editing the code removes the earlier complaint straight away.
            EmailCodeProblem = null;
        }

        public async Task TakeEmailCodeAsync()
        {
            if (!CanCheckEmailCode) return;
            Busy = true;
            try
            {
                // The guard only checks that the code normalises. EmailCode is sent as typed, with
                // the email trimmed to match what the code was sent to.
                var check = await _api.CheckSetUpEmailCodeAsync(new SetUpEmailCheckRequest(Code, Email.Trim(), EmailCode));
                if (!check.Right)
                {
                    if (check.IsConnectionError)
                    {
                        Refuse(CannotReach, check.Says ?? "Setting up could not finish just now. Nothing was saved. Try again in a minute.");
                        return;
                    }
                    // Stays on this step, with the newest one. Only the last code works.
                    EmailCodeProblem = check.Says ?? "That code is not right. Use the code in the newest email: sending again replaces the code before it.";
                    return;
                }
                EmailCodeProblem = null;
                // This is the same Password entry as the proved-email path, with the same message.
                Now = Step.Password;
                Say("Choose a password. Nobody else, your organisation included, ever sees it.");
            }
            finally { Busy = false; }
        }

        /// <summary>They said the email is mistyped, so they go back to change it.</summary>
        public void ChangeEmail()
        {
            // EmailProved is left as it is; NextFromDetailsAsync still sees a changed email
            // through _provedEmail and sends a code.
            Now = Step.Details;
            Say("Change the email, then send a new code.");
        }

        public async Task FinishAsync()
        {
            if (!CanFinish) return;
            Busy = true;
            try
            {
                var done = await _api.FinishSetUpAsync(new SetUpFinishRequest(
                    Code, Name, Email.Trim(), EmailCode, Mobile.Trim().Length > 0 ? Mobile.Trim() : null, Password));
                if (!done.Done)
                {
                    /* Each refusal goes back to the step it is about, with that step’s own controls,
                     * so the message appears next to the thing that has to change. */
                    var reason = done.Refusal ?? "Setting up could not finish just now. Nothing was saved. Try again in a minute.";
                    // The refusal's field picks the step to return to. "password" stays on
                    // Password with PasswordProblem. No field, or one not listed, is refused on
                    // the current step.
                    switch (done.Field)
                    {
                        case "emailCode":
                            Now = Step.EmailCode;
                            EmailCodeProblem = reason;
                            Say("Check the code in the email.");
                            return;
                        case "name":
                            Now = Step.Details;
                            // Clearing NameFree makes the next NextFromDetailsAsync or
                            // SendEmailCodeAsync ask the server about the name again.
                            NameFree = false;
                            NameProblem = reason;
                            Say("Choose another sign-in name.");
                            return;
                        case "email":
                            Now = Step.Details;
                            EmailProblem = reason;
                            Say("Choose another email.");
                            return;
                        case "mobile":
                            Now = Step.Details;
                            MobileProblem = reason;
                            Say("Check the mobile number.");
                            return;
                        case "password":
                            PasswordProblem = reason;
                            return;
                        default:
                            Refuse(done.IsConnectionError ? CannotReach : NotAccepted, reason);
                            return;
                    }
                }
                // Finished and Done are set before the sign-in attempt, so a failed sign-in still
                // leaves a finished account on screen.
                Finished = done;
                Now = Step.Done;
                // The name the server reports is preferred over the one typed.
                Say($"Your account is set up. You sign in as “{done.Name ?? Name}”.");
                if (!SignsIn) return;
                try
                {
                    // Signs in with the name and password just chosen. SignedIn is set only if the
                    // login succeeds with an account id and at least one organisation, else it
                    // stays null. Network-style and API exceptions are swallowed; anything else
                    // propagates, and finally still clears Busy.
                    var session = await _api.LoginAsync(new LoginRequest(null, false, Name, Password, null));
                    if (session.Success && session.UserAccountId is { } && session.AvailableTenants is { Count: > 0 })
                        SignedIn = session;
                }
                catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or ApiException)
                {
                    // Still signed out, with a correct account. The sign-in page is one tap away.
                }
            }
            finally { Busy = false; }
        }

        /// <summary>
        /// Say keeps the last WhyTitle, which is only shown while WhyIsBad is true.
        /// </summary>
        private void Say(string words) { Why = words; WhyIsBad = false; }
        /// <summary>
        /// Refuse sets the title, words and bad flag together, so the title always matches the
        /// refusal.
        /// </summary>
        private void Refuse(string title, string words) { WhyTitle = title; Why = words; WhyIsBad = true; }
    }
}
