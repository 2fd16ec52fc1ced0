using Raldalio.Application.DTOs.Auth;
using Raldalio.Core.Access;

namespace EvtaRel.UI.Services;

/// The words the set-up page's confirmation shows.
public static class SetUpDoneWords
{
    public const string AppStoreUrl = "https://apps.apple.com/nz/search?term=Raldalio";
    public const string GooglePlayUrl = "https://play.google.com/store/apps/details?id=com.example.evtarel";

    /// The label of the link to each store.
    public const string GetTheApp = "Get the app";

    /// The line under the store links.
    public const string GetTheAppLine = "For a phone of your own. A work phone from your organisation already has it.";

    /// The phone step's heading.
    public const string SetUpYourPhone = "Set up your phone";

    public const string ScanLine =
        "In the Raldalio app, tap Scan a code on a PC screen. Works for 10 minutes. "
        + "Or sign in in the app with your username and password.";

    /// The name of the code shown as a picture, for scanning rather than typing.
    public const string QrName = "QR code that sets up your phone";

    /// The button that puts the code on the clipboard.
    public const string CopyCode = "Copy code";

    /// The button's text once the code is on the clipboard.
    public const string Copied = "Copied";

    /// The button's text when the browser refuses the clipboard.
    public const string CopyFailed = "Could not copy: type the code instead";

    /// A line for a reader on the phone itself, which cannot scan its own screen.
    public const string OnThisPhoneLine =
        "Reading this on your phone? Tap Copy code, open the Raldalio app, tap Enter your "
        + "code and paste it.";

    /// The email line once the email has already been confirmed.
    public const string ProvedEmailLine = "Already confirmed. Not your email? Ask your manager to correct it on your record.";

    /// <summary>
    /// The name is trimmed only for display; a blank or whitespace name drops the comma too.
    /// </summary>
    public static string Title(string firstName) => string.IsNullOrWhiteSpace(firstName)
        ? "Your account is made"
        : "Your account is made, " + firstName.Trim();

    public static string UsernameLine(string name) => $"Your username is {name}.";

    /// <summary>
    /// A null AppTicks gives no line at all, unlike an empty one, which asks the reader to see
    /// their manager.
    /// </summary>
    public static string? AppsLine(AppTicks? apps) => apps switch
    {
        null => null,
        { Any: false } => "Your organisation has not switched any app on for you yet. Ask your manager.",
        _ => "Apps you can use: " + apps.Sentence() + ".",
    };

    /// Whether to offer the phone app: yes unless the finished set-up says the phone app is off.
    public static bool OffersTheApp(SetUpFinishResponse? finished)
        => finished?.Apps?.Phone != false;

    /// The code as copied: letters and digits only, so the pasted text is the code itself.
    public static string CopyText(string code)
        => new(code.Where(char.IsAsciiLetterOrDigit).ToArray());

    /// The script the copy button runs: it writes the code to the clipboard and shows Copied,
    /// or CopyFailed when the browser refuses.
    public static string CopyScript(string code) =>
        $"navigator.clipboard.writeText('{CopyText(code)}')"
        + $".then(() => this.textContent = '{Copied}', () => this.textContent = '{CopyFailed}')";
}
