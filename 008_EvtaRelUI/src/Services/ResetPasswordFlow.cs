using Raldalio.Application.DTOs.Auth;
using Raldalio.Client;

namespace EvtaRel.UI.Services
{
    /// <summary>
    /// Choosing a new password where the old one is unknown: type who you
    /// are, receive a code, type it, type the password twice.
    /// </summary>
    public sealed class ResetPasswordFlow(IRaldalioApiClient api)
    {
        public const string Opening = "Type your sign-in name or the email address your organisation holds for you. A code is sent to you, then you choose a new password.";

        public const string HaveCodeOpening = "Type the code you were sent, then choose a new password. The code works for 15 minutes, once.";

        public const string Foot = "No code? Your coordinator can also reset your password for you.";

        private const string NotAccepted = "That was not accepted";
        private const string CannotReach = "Cannot reach the Raldalio service";

        public enum Step { Ask, Code, Done }

        public Step Now { get; private set; } = Step.Ask;

        public PasswordResetChannel Channel { get; private set; }
        public Guid ResetId { get; private set; }

        public string Name { get; set; } = string.Empty;
        public string Code { get; private set; } = string.Empty;
        public string NewPassword { get; set; } = string.Empty;
        public string Confirm { get; set; } = string.Empty;

        /// <summary>Why the code typed was refused.</summary>
        public string? CodeError { get; private set; }

        public string? DoneName { get; private set; }

        public bool Busy { get; private set; }
        public bool Tried { get; private set; }

        /// <summary>
        /// The note shown with the current step: the opening text, what the
        /// service said, or why it was refused.
        /// </summary>
        public string Why { get; private set; } = Opening;

        public bool WhyIsBad { get; private set; }
        public string WhyTitle { get; private set; } = NotAccepted;

        public string Caption => Now switch
        {
            Step.Code => "Type the code you were sent",
            Step.Done => "Your password is changed",
            _ => "Forgot your password"
        };

        /// <summary>
        /// Whitespace-only names cannot ask.
        /// </summary>
        public bool CanAsk => !Busy && Name.Trim().Length > 0;

        public static readonly IReadOnlyList<Rule> Rules = new[]
        {
            new Rule("At least 8 characters", pw => pw.Length >= 8),
            new Rule("A letter and a number", pw =>
                pw.Any(char.IsLetter) && pw.Any(char.IsDigit))
        };

        /// <summary>
        /// An example: "abcdefg1" meets both rules, while "abcdefgh" fails the letter-and-number
        /// rule.
        /// </summary>
        public sealed record Rule(string Text, Func<string, bool> Met);

        public bool AllRulesMet => Rules.All(r => r.Met(NewPassword));

        /// <summary>
        /// An empty confirmation never matches, even when the new password is empty too.
        /// </summary>
        public bool Matches => Confirm.Length > 0
            && string.Equals(NewPassword, Confirm, StringComparison.Ordinal);

        /// <remarks>
        /// Flagged only once something has been typed that cannot agree -
        /// not while the second box is still empty.
        /// </remarks>
        public bool ConfirmIsBad => Tried && Confirm.Length > 0 && !Matches;

        public bool PasswordIsBad => Tried && !AllRulesMet;

        /// <remarks>Compares on the cleaned code, not the characters typed.</remarks>
        public bool CodeTyped => PasswordResetRules.CleanCode(Code).Length == 6;

        /// <summary>
        /// All four must hold, and Busy blocks a second send while one is in flight.
        /// </summary>
        public bool CanFinish => !Busy && CodeTyped && AllRulesMet && Matches;

        public void Begin(string name)
        {
            // A null name becomes empty, which leaves CanAsk false.
            Name = name?.Trim() ?? string.Empty;
        }

        public void TypeCode(string value)
        {
            Code = value;
            // A refusal of the earlier code no longer applies.
            CodeError = null;
        }

        /// <summary>
        /// The channel other than the one the code was sent by.
        /// </summary>
        public PasswordResetChannel OtherChannel =>
            Channel == PasswordResetChannel.Email
                ? PasswordResetChannel.Text
                : PasswordResetChannel.Email;

        public string OtherChannelLabel => OtherChannel == PasswordResetChannel.Text
            ? "Text me a code instead"
            : "Email me a code instead";

        /// <summary>
        /// Forward to code entry with the code already delivered.
        /// </summary>
        public void HaveCode()
        {
            if (!CanAsk)
            {
                return;
            }

            // An empty ResetId marks a code that arrived outside this flow. FinishAsync then sends
            // the name instead, so the service can find the reset.
            ResetId = Guid.Empty;
            Code = string.Empty;
            CodeError = null;
            Why = HaveCodeOpening;
            WhyIsBad = false;
            Now = Step.Code;
        }

        public async Task AskAsync(PasswordResetChannel channel)
        {
            if (!CanAsk)
            {
                return;
            }

            Busy = true;

            try
            {
                var response = await api.StartPasswordResetAsync(
                    new StartPasswordResetRequest { Name = Name.Trim(), Channel = channel });

                if (!response.Success)
                {
                    WhyTitle = response.IsConnectionError ? CannotReach : "No code was sent";
                    Why = response.Says;
                    WhyIsBad = true;
                    return;
                }

                ResetId = response.ResetId;
                // Channel changes only on success, so OtherChannel always offers the channel the
                // code was not last sent by.
                Channel = channel;
                Code = string.Empty;
                CodeError = null;
                Why = response.Says;
                WhyIsBad = false;
                Now = Step.Code;
            }
            finally
            {
                Busy = false;
            }
        }

        public async Task FinishAsync()
        {
            // Set before the check, so a refused attempt starts flagging password and confirmation
            // problems.
            Tried = true;
            if (!CanFinish)
            {
                return;
            }

            Busy = true;

            try
            {
                var response = await api.FinishPasswordResetAsync(new FinishPasswordResetRequest
                {
                    ResetId = ResetId,
                    Name = ResetId == Guid.Empty ? Name.Trim() : null,
                    Code = PasswordResetRules.CleanCode(Code),
                    NewPassword = NewPassword
                });

                if (!response.Success)
                {
                    if (response.CodeRefused)
                    {
                        // Only a refusal of the code itself marks the code box. Other failures
                        // show only in Why.
                        CodeError = response.Refusal;
                    }
                    WhyTitle = response.IsConnectionError ? CannotReach : NotAccepted;
                    // A failure with no refusal text still gets a note asking for a new code.
                    Why = response.Refusal ?? "That did not work. Ask for a new code.";
                    WhyIsBad = true;

                    // Starting again needs an empty code box.
                    if (response.ErrorCode == "RESET_START_AGAIN")
                    {
                        Code = string.Empty;
                    }

                    return;
                }

                // Cleared once accepted, so the password is held no longer.
                NewPassword = string.Empty;
                Confirm = string.Empty;
                Code = string.Empty;
                DoneName = response.Username;
                WhyIsBad = false;
                // Step.Done is reached only after the service accepted the new password.
                Now = Step.Done;
            }
            finally
            {
                Busy = false;
            }
        }
    }
}
