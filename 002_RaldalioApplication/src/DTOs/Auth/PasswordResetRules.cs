namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// The rules for getting a password set again without one to start from: the code, the
/// number of tries, the limits on asking, and what is said to the person.
/// </summary>
public static class PasswordResetRules
{
    /// <summary>
    /// Six digits, because they are typed off a telephone.
    /// </summary>
    public const int CodeLength = 6;

    /// <summary>
    /// The Sent messages print this as (int)CodeLife.TotalMinutes, which gives "15 minutes" here. A
    /// lifetime that is not a whole number of minutes is cut down in that text, so 90 seconds would
    /// show as 1 minute. Any change here reaches both messages at once. With TriesPerCode at 5, one
    /// code allows five wrong guesses within these 15 minutes before it is thrown away.
    /// StartsPerAccountPerHour at 3 means at most three codes an hour for one account, and so at
    /// most 15 wrong guesses an hour against it.
    /// </summary>
    public static readonly TimeSpan CodeLife = TimeSpan.FromMinutes(15);

    /// <summary>Wrong codes allowed against one code before it is thrown away.</summary>
    public const int TriesPerCode = 5;

    /// <summary>Codes asked for against one account, per rolling hour.</summary>
    public const int StartsPerAccountPerHour = 3;

    /// <summary>Codes asked for from one address, per rolling hour, across all the accounts.</summary>
    public const int StartsPerAddressPerHour = 10;

    /// <summary>What is said when the same details have had too many codes asked for.</summary>
    public const string PausedSays =
        "Too many codes have been asked for from here. Wait an hour, or ask your coordinator "
      + "to reset your password.";

    /// <summary>
    /// What is said when a code typed is not one, whether the cap has been reached or not.
    /// One sentence however many times it is asked for, so that the answer is the same for
    /// somebody still guessing and for a person who has simply typed one wrong.
    /// </summary>
    public const string WrongCodeSays =
        "That code is not right. Check it and try again.";

    /// <summary>
    /// What is said when the code that went with the details ran out, was used, or was
    /// wrong often enough to be thrown away.
    /// </summary>
    public const string StartAgainSays =
        "That code has expired or has been used up. Ask for a new code.";

    /// <summary>
    /// Keeps only the digits typed, so that a labelled or grouped version of the same
    /// six digits still counts.
    /// </summary>
    public static string CleanCode(string? code) =>
        new string((code ?? string.Empty).Where(char.IsAsciiDigit).ToArray());

    /// <summary>
    /// What is said when the code has gone somewhere. Never whether the name or the email
    /// belonged to an account.
    /// </summary>
    public static string Sent(PasswordResetChannel channel) => channel switch
    {
        PasswordResetChannel.Text =>
            $"If that name or email belongs to an account with a mobile number, a code is on its way to it by text. It works for {(int) CodeLife.TotalMinutes} minutes.",
        _ =>
            $"If that name or email belongs to an account, a code is on its way to the email address held for it. It works for {(int) CodeLife.TotalMinutes} minutes. If no email comes, ask for it by text instead.",
    };
}
