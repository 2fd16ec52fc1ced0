namespace EvtaRel.UI.Settings;

/// <summary>
/// The footnotes and names the settings screens share, in one place so that who decides what is true (this
/// computer, or this person on every computer) is said the same way everywhere.
/// </summary>
/// <remarks>
/// A setting that differs from computer to computer has to say so where the control is; a setting that does not
/// must not say anything at all, or someone is made to wonder why their choices stop where they do.
/// </remarks>
public static class SettingsWords
{
    /// <summary>The page's preferences are this person's, on every computer.</summary>
    public const string PreferencesFoot = "Saved as you change it, and yours on every computer you sign in to.";

    /// <summary>This computer's own look, which is not this person's on every computer.</summary>
    public const string ThisComputerFoot = "Kept on this computer only. Sign in on another and it has its own.";

    /// <summary>Said where what is listed is linked to this person alone.</summary>
    public const string LinkedFoot = "Linked to you alone. Nobody else can use them.";

    /// <summary>Said under Theme while Windows contrast is on.</summary>
    public const string ForcedContrast = "Windows contrast is on, so Raldalio shows High contrast. Your choice comes back when it is off.";

    /// <summary>Said under Theme while Raldalio cannot be reached.</summary>
    public const string OfflineLook = "Raldalio cannot be reached, so the app shows the offline look. Your choice comes back when Raldalio answers.";

    /// <summary>
    /// Written where the Notifications control would be: what a kind is named there, said flat rather than as a
    /// row that cannot be changed.
    /// </summary>
    public const string NotificationLocked = "Always on";

    /// <summary>Where a theme sits in the list: Light, Soft, Dark, Calm, HighContrast; an unknown name comes last.</summary>
    public static int ThemeOrder(string theme) => theme switch
    {
        "Light" => 0,
        "Soft" => 1,
        "Dark" => 2,
        "Calm" => 3,
        "HighContrast" => 4,
        _ => 5,
    };

    /// <summary>The theme as the screen names it (its saved name otherwise).</summary>
    public static string ThemeName(string theme) => theme switch
    {
        "Calm" => "Warm",
        "HighContrast" => "High contrast",
        _ => theme,
    };

    /// <summary>What a theme is for, for anyone weighing one up: who it suits, or what it changes about the page.</summary>
    public static string ThemeWhy(string theme) => theme switch
    {
        "Light" => "Best in a bright office.",
        "Soft" => "Light, with gentler steps between the page and its panels.",
        "Dark" => "Lower light, useful on night shift.",
        "Calm" => "The default. Warm off-whites and softened colour. No pure white, which glares.",
        "HighContrast" => "Maximum separation. Overrides your provider's brand colours.",
        _ => string.Empty,
    };

    /// <summary>The type scale as the screen names it (its saved value otherwise).</summary>
    public static string ScaleName(string scale) => scale switch
    {
        "090" => "Small",
        "100" => "Medium",
        "115" => "Large",
        "130" => "Extra large",
        _ => scale,
    };

    /// <summary>
    /// The keys keep their leading zero and must match those in ScaleName exactly, so "90" finds
    /// nothing here. An unknown scale gets an empty string, and SettingOption.AccessibleName then
    /// speaks the name alone, with no dangling ". ".
    /// </summary>
    public static string ScaleWhy(string scale) => scale switch
    {
        "090" => "More on screen at once.",
        "100" => "The default.",
        "115" => "Easier at arm's length.",
        "130" => "For low vision. Expect more scrolling.",
        _ => string.Empty,
    };

    /// <summary>The typeface as the screen names it (its saved name otherwise).</summary>
    public static string TypefaceName(string typeface) => typeface switch
    {
        "SegoeUI" => "Default",
        "ComicSansMS" => "Comic Sans",
        _ => typeface,
    };

    /// <summary>
    /// Keys are the saved typeface names. Only the names the screen shows differently are listed in
    /// TypefaceName. Verdana, Tahoma and the rest pass through there unchanged, so they need an
    /// entry here only. A typeface missing from this switch still shows, but with no reason beside
    /// it and only its name spoken.
    /// </summary>
    public static string TypefaceWhy(string typeface) => typeface switch
    {
        "SegoeUI" => "The app's own face. Tuned for screens at small sizes.",
        "Verdana" => "The widest letters and the loosest spacing. The usual answer for low vision.",
        "Tahoma" => "Verdana's letters with tighter spacing. More words to a line.",
        "Calibri" => "Softer and rounder — and what most documents in this sector already use.",
        "Arial" => "The plainest option, and the one readability guidance is written against.",
        "ComicSansMS" => "Every letter drawn separately, so b, d, p and q cannot mirror each other. Recommended for dyslexic readers by the British Dyslexia Association.",
        "OpenDyslexic" => "Made for dyslexic readers. Heavier bottoms stop letters flipping.",
        _ => string.Empty,
    };

    /// <summary>What a notification kind is named on the settings screen (its key otherwise).</summary>
    public static string NotificationName(string kind) => kind switch
    {
        "staffAdded" => "Someone joins a team you lead",
        "formFiled" => "A form is filed about someone in your teams",
        "birthday" => "Birthdays",
        "detailsChanged" => "Someone in your teams has their details changed",
        "serviceChanged" => "A client's services change",
        "exitCompleted" => "A client's exit is complete",
        "planSentToNasc" => "A client's agreement is sent to the NASC",
        "journalStraightOn" => "A reviewer's journal entry about a client in your teams is approved on sending",
        "formDecided" => "Your form is approved or declined",
        "formWaiting" => "A form is waiting on you, or a step tells you a form is done",
        "coverAsked" => "Someone asks for an available shift in your teams, or answers your offer",
        "coverOffered" => "You are offered an available shift",
        "coverDecided" => "An available shift you asked for or were offered is decided",
        "shiftChanged" => "A shift is given to you, moves, changes place, is cancelled or removed, or is taken off you",
        "earlyFinish" => "Someone in your teams checks out of a shift early",
        "missedCheckIn" => "Someone in your teams has not checked in to a shift",
        "cannotCome" => "Someone in your teams says they cannot come to a shift",
        "runningLate" => "Someone in your teams is running late for a shift",
        "visitorArrived" => "A visitor at reception is here to see you",
        "visitorStillIn" => "A visitor is still signed in at the end of the day",
        "medicineNotGiven" => "A medicine is not given at a house whose team you lead",
        "pharmacyRequest" => "A pharmacy person asks for a Pharmacy app account",
        "mailMessage" => "Someone writes on a thread you are on, or adds you to a thread",
        "appointmentChanged" => "A shift is booked, changed or cancelled",
        "claimReviewed" => "A claim you entered is reviewed",
        "planChanged" => "Your plan is changed",
        "feedbackAnswered" => "Feedback you sent is answered",
        _ => kind,
    };

    /// <summary>A kind written as a sentence: <c>formDecided</c> has its own, every other kind is its name with a full stop.</summary>
    public static string NotificationToldLine(string kind) => kind == "formDecided"
        ? "A form you filed is approved or declined."
        : NotificationName(kind) + ".";

    /// <summary>What the sentence at the top of Notifications says, and what it adds when the account leads no team.</summary>
    public static string NotificationToldSay(bool leadsATeam) => leadsATeam
        ? "Each one says what changed and opens it."
        : "Each one says what changed and opens it. News about your teams, such as check-ins and people joining, goes to your team leader.";

    /// <summary>The reminder delay as the screen names it: a number of days, or Off.</summary>
    public static string ReminderStaleName(int days) => days > 0 ? days + " days" : "Off";
}
