namespace Raldalio.Core.Houses;

/// <summary>What a pharmacy's people may do here, and the words they read.
/// Kept apart from the database and from the way a code is made and sent,
/// so it can be checked without either.</summary>
public static class PharmacyStaffRules
{
    /// <summary>How long too many wrong passwords hold an account.</summary>
    public static readonly TimeSpan LockFor = TimeSpan.FromMinutes(15);
    /// <summary>How long a code sent to a new phone stays good, and so how long someone
    /// has to read it.</summary>
    public static readonly TimeSpan CodeLife = TimeSpan.FromMinutes(10);
    /// <summary>How many wrong passwords lock an account.</summary>
    public const int MaxPasswordAttempts = 5;
    /// <summary>The length of a code texted to prove the person is at their phone.</summary>
    public const int CodeLength = 6;
    /// <summary>
    /// Wrong codes allowed against one kept code before CodeProblem refuses it even when right.
    /// </summary>
    public const int MaxCodeAttempts = 5;
    /// <summary>
    /// Codes one person may ask for in an hour, counted by CanSendCode from the start of its
    /// window.
    /// </summary>
    public const int MaxCodesPerHour = 3;
    /// <summary>
    /// Shared by RequestProblem and NewPasswordProblem so a reset cannot set a shorter password
    /// than a request.
    /// </summary>
    public const int MinPasswordLength = 10;
    /// <summary>How many requests a pharmacy may have waiting on a code at once.</summary>
    public const int MaxUnverifiedPerPharmacy = 10;
    /// <summary>How many codes a pharmacy may be texted in an hour across everyone
    /// asking of it.</summary>
    public const int MaxRequestCodesPerPharmacyPerHour = 20;
    /// <summary>How long a request may sit waiting on its code before it is thrown away,
    /// so the person is asked for a new one instead of waiting on a number.</summary>
    public static readonly TimeSpan UnverifiedLife = TimeSpan.FromHours(1);
    /// <summary>
    /// Returned by both ApproveProblem and DeclineProblem, so a second click on either gets the
    /// same words.
    /// </summary>
    public const string AlreadyDecided = "This request has already been approved or declined.";
    /// <summary>
    /// Texted once a request is approved.
    /// </summary>
    public const string ApprovedText = "Your Raldalio pharmacy account request has been approved. You can now sign in with your username and password.";
    /// <summary>The message when a sign-in fails.</summary>
    public const string SignInRefused = "That username and password do not match.";
    /// <summary>How long a sitting may stand idle before it is asked for its code again.</summary>
    public static readonly TimeSpan SittingIdle = TimeSpan.FromMinutes(20);
    /// <summary>Said whether or not the username is at the pharmacy, so the question
    /// is never answered without the number.</summary>
    public const string ResetAsked = "If that username is at this pharmacy, a code has been texted to the mobile on the account. It works for ten minutes.";
    /// <summary>The words a reset's code is kept under, apart from a sign-in's first
    /// text so one kind of code cannot be asked for in place of another.</summary>
    public const string ResetCodePurpose = "password-reset:";
    /// <summary>
    /// Name, phone, email and address limits are measured after trimming, except the email, which
    /// EmailLooksRight measures as given.
    /// </summary>
    public const int PharmacyNameMax = 255;
    public const int PharmacyPhoneMax = 50;
    public const int PharmacyEmailMax = 255;
    public const int PharmacyAddressMax = 500;
    /// <summary>The message when a test pharmacy is put on a client who is not a test client.</summary>
    public const string TestPharmacyTestClientsOnly = "A test pharmacy can only be given a test client.";

    /// <summary>The role a person holds: the one given when it is a pharmacist or a
    /// technician, otherwise taken from the pharmacist and technician flags.</summary>
    public static int? Role(int? role, bool isPharmacist, bool isTechnician) =>
        role is 1 or 2 ? role : isPharmacist ? 1 : isTechnician ? 2 : null;

    /// <summary>What a role is called, on the page that names it.</summary>
    public static string RoleWord(int? role) => role switch { 1 => "Pharmacist", 2 => "Technician", _ => "Not said" };

    /// <summary>What stops a pending request being approved, or null when nothing
    /// stops it now: someone else may have taken the name or the number between
    /// the form and the tick, and an account is wrongful if it gets through.</summary>
    public static string? ApproveProblem(PharmacyRequestStatus status, bool usernameTaken, bool mobileTaken)
    {
        // Status comes first so a decided request is told it is decided, not that its name has
        // gone.
        if (status != PharmacyRequestStatus.Pending) return AlreadyDecided;
        if (usernameTaken) return "That username has since been taken by another person at this pharmacy. Decline this request and ask them to send it again with a different username.";
        // Checked here as well as when the form was taken: someone else may have
        // asked from the same number since, and two accounts should not be left to
        // fight for what was only ever one person's mobile.
        if (mobileTaken) return "That mobile number has since been taken by another pharmacy person. Decline this request and ask them to send it again with a different number.";
        // Null means approve may go ahead now; the caller still has to take the name and number in
        // the same step.
        return null;
    }

    /// <summary>What stops a pending request being declined, or null when nothing does:
    /// one already decided cannot be declined, and someone might not know why.</summary>
    public static string? DeclineProblem(PharmacyRequestStatus status, string? reason)
    {
        // An already decided request is refused before the reason is looked at, so an empty reason
        // on it still reads as already decided.
        if (status != PharmacyRequestStatus.Pending) return AlreadyDecided;
        // Whitespace alone counts as no reason, since the text sent would be empty.
        if (string.IsNullOrWhiteSpace(reason)) return "Say why it is declined. The person is sent the reason.";
        // The reason shares the address limit, 500 characters after trimming; 500 is allowed, 501
        // is not.
        if (reason.Trim().Length > PharmacyAddressMax) return $"Keep the reason under {PharmacyAddressMax} characters.";
        return null;
    }

    /// <summary>Whether two people, or two people waiting on an answer, may not both
    /// have this number: a mobile takes one text-in-reply at a time, so two accounts
    /// on it are two people asking of the same phone. People and requests are whole lists of
    /// (id, mobile, pending) where pending is people's flag and a request's status.</summary>
    public static bool MobileTaken(string? mobile, IEnumerable<(int Id, string? Mobile, bool Pending)> people,
                                          IEnumerable<(int Id, string Mobile, PharmacyRequestStatus Status)> requests,
                                          int? exceptPerson = null, int? exceptRequest = null)
    {
        // A blank mobile never clashes, so people and requests with no number do not block one
        // another.
        if (string.IsNullOrWhiteSpace(mobile)) return false;
        // Only people with the pending flag count; requests count while awaiting a code or
        // pending, so declined and approved ones free the number. The except ids let a record be
        // checked without matching itself.
        return people.Any(p => p.Pending && p.Id != exceptPerson && p.Mobile == mobile)
            || requests.Any(r => r.Id != exceptRequest && r.Mobile == mobile
                && r.Status is PharmacyRequestStatus.AwaitingPhoneVerification or PharmacyRequestStatus.Pending);
    }

    /// <summary>Where a practising certificate stands: expired once its date has
    /// passed, due inside the month after, current the rest of the time, and not
    /// given when no date was.</summary>
    public static string ApcState(DateTime? expires, DateTime today)
    {
        // Dates are compared by day only, so the time of day on either side makes no difference.
        if (expires is not { } date) return "Not given";
        // A certificate expiring today is still Due, not Expired.
        if (date.Date < today.Date) return "Expired";
        // Thirty days ahead is Due and thirty-one is Current; on 1 March a 31 March expiry is Due.
        return (date.Date - today.Date).TotalDays <= 30 ? "Due" : "Current";
    }

    /// <summary>What a declined person is texted: the whole reason.</summary>
    public static string DeclinedText(string reason) => "Your Raldalio pharmacy account request was declined. Reason: " + reason.Trim();

    /// <summary>Whether a request still waiting on its code is past caring about, taking
    /// the cut-off as a number so the test that uses it is not racing a clock.</summary>
    public static bool RequestStale(PharmacyRequestStatus status, DateTime requestedAt, DateTime now) =>
        status == PharmacyRequestStatus.AwaitingPhoneVerification && now - requestedAt >= UnverifiedLife;
    /// <summary>Whether a pharmacy may be texted another code this hour across everyone
    /// asking of it.</summary>
    public static bool PharmacyMayText(int sentThisHour) => sentThisHour < MaxRequestCodesPerPharmacyPerHour;
    /// <summary>Whether one number may be texted another code this hour, across however
    /// many pharmacies ask of it, so no one phone can be texted all night.</summary>
    public static bool NumberMayText(int sentThisHour) => sentThisHour < 3;
    /// <summary>Whether a pharmacy may take another request while this many wait on codes.</summary>
    public static bool MayStartRequest(int waitingForCode) => waitingForCode < MaxUnverifiedPerPharmacy;

    /// <summary>Whether a sitting has done nothing for long enough to need its code again.</summary>
    public static bool SittingExpired(DateTime lastActivityAt, DateTime now) => now - lastActivityAt >= SittingIdle;

    /// <summary>What stops a new password being set, or null when nothing does: the same
    /// length a request sets one at.</summary>
    public static string? NewPasswordProblem(string? password) => password is not null && password.Length >= MinPasswordLength
        ? null
        : $"Choose a password of at least {MinPasswordLength} characters.";

    /// <summary>The last three digits of a number in E.164, enough for the person asking
    /// to know which phone the code was texted to without the rest of it being shown.</summary>
    public static string MaskedMobile(string? e164) => e164 is { Length: > 3 } digits ? "***" + digits[^3..] : "your phone";

    /// <summary>When an attempt count reaches the limit, the time its lock runs to;
    /// null while the count is still below it.</summary>
    public static DateTime? LockedUntil(int attemptsAfter, DateTime now) =>
        attemptsAfter >= MaxPasswordAttempts ? now + LockFor : null;

    /// <summary>Whether a lock that ran to this time has not run out yet.</summary>
    public static bool IsLocked(DateTime? lockedUntil, DateTime now) => lockedUntil is { } until && until > now;

    /// <summary>Whether a code may be asked for again, against a count and the hour it
    /// was counted from: no count yet, an hour since it began, or a count below the limit.</summary>
    public static bool CanSendCode(int sendCount, DateTime? windowStart, DateTime now) =>
        windowStart is not { } started || now - started >= TimeSpan.FromHours(1) || sendCount < MaxCodesPerHour;

    /// <summary>What a code kept against a request allows: it must exist, not have run
    /// out, still have a try left, and be the code that was kept. The messages name
    /// what happened, so a wrong code and a dead code are not told the same way.</summary>
    public static string? CodeProblem(bool codeMatches, DateTime? expiresAt, int attemptsSoFar, DateTime now)
    {
        // A missing or past expiry is reported first, so a right code that has run out is still
        // told it has run out; expiring exactly now still counts as good.
        if (expiresAt is not { } at || at < now) return "That code has run out. Ask for a new one.";
        // Checked before the match, so after five wrong tries even the right code is refused.
        if (attemptsSoFar >= MaxCodeAttempts) return "Too many wrong codes. Ask for a new one.";
        return codeMatches ? null : "That code is not right.";
    }

    /// <summary>What stops a pharmacist from asking for a login, or null when nothing does,
    /// in the order someone would want to be told: the name, the username, the password,
    /// the mobile, the role, the registration, the practising certificate.</summary>
    public static string? RequestProblem(string? firstName, string? lastName, string? username, string? password, string? mobile,
                                                int? role, string? registration, DateTime? apcExpires, DateTime today)
    {
        // A name of only spaces counts as not given.
        if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName)) return "Give your first and last name.";
        // Length is taken after trimming, but any whitespace inside or at the ends still fails, so
        // "  ab" fails for the spaces rather than the length.
        if (string.IsNullOrWhiteSpace(username) || username.Trim().Length is < 3 or > 100 || username.Any(char.IsWhiteSpace))
            return "Choose a username of 3 to 100 characters with no spaces.";
        // The password is not trimmed, so spaces count towards the ten characters.
        if (password is null || password.Length < MinPasswordLength) return $"Choose a password of at least {MinPasswordLength} characters.";
        // What counts as a New Zealand mobile is decided by NzMobile alone.
        if (!Comms.NzMobile.IsMobile(mobile)) return "Give a New Zealand mobile number. A code is texted to it.";
        // Nothing is assumed: someone who has not said is made to say either.
        if (role is not (1 or 2)) return "Say whether you are a pharmacist or a technician.";
        // A pharmacist gives their own registration; a technician has none.
        if (role == 1 && string.IsNullOrWhiteSpace(registration))
            return "A pharmacist gives their Pharmacy Council registration number.";
        // A missing date passes here; an expiry today also passes, matching ApcState's Due.
        if (apcExpires is { } expiry && expiry.Date < today.Date) return "Your practising certificate has expired.";
        return null;
    }

    /// <summary>What stops a pharmacy's details being kept, or null when nothing does,
    /// in the order someone would want to be told: blank name, names too long, an
    /// email that will not do, an address too long.</summary>
    public static string? PharmacyProblem(string? name, string? phone, string? email, string? address)
    {
        // Checks run in this order and only the first problem is reported.
        if (string.IsNullOrWhiteSpace(name)) return "Give the pharmacy's name.";
        // The email length limit is checked inside EmailLooksRight and so reports the same words
        // as a bad shape.
        if (name.Trim().Length > PharmacyNameMax) return $"The name is {PharmacyNameMax} characters at most.";
        if (phone is not null && phone.Trim().Length > PharmacyPhoneMax) return $"The phone number is {PharmacyPhoneMax} characters at most.";
        if (!string.IsNullOrWhiteSpace(email) && !EmailLooksRight(email.Trim())) return "Give an email address the pharmacy can be reached at, like name@pharmacy.co.nz.";
        if (address is not null && address.Trim().Length > PharmacyAddressMax) return $"The address is {PharmacyAddressMax} characters at most.";
        return null;
    }

    /// <summary>A check for the shape of an email address, enough to catch one that has
    /// lost its @; delivery is the thing that proves an address works, not this test.</summary>
    public static bool EmailLooksRight(string email)
    {
        // The whole address must fit the stored email limit, and any space rules it out.
        if (email.Length > PharmacyEmailMax || email.Any(char.IsWhiteSpace)) return false;
        var at = email.IndexOf('@');
        // Exactly one @, with something both before and after it.
        if (at <= 0 || at != email.LastIndexOf('@') || at == email.Length - 1) return false;
        var domain = email[(at + 1)..];
        return domain.Contains('.') && !domain.StartsWith('.') && !domain.EndsWith('.');
    }

    /// <summary>A client who is not a test client may not be given a test pharmacy;
    /// null when that is not what is being asked.</summary>
    public static string? AssignTestProblem(bool pharmacyIsTest, bool clientIsTest) => pharmacyIsTest && !clientIsTest ? TestPharmacyTestClientsOnly : null;

    /// <summary>A pharmacy that serves a client who is not a test client cannot be marked
    /// as a test pharmacy; null when it can.</summary>
    public static string? MarkTestProblem(bool isTest, int realClientsServed) =>
        isTest && realClientsServed > 0
            ? "This pharmacy looks after a client who is not a test client, so it cannot be marked as a test pharmacy. Take them off it first."
            : null;

    /// <summary>Whether a shown id stands for a pharmacy, which is shown as a negative number.</summary>
    public static bool IsAppId(int shown) => shown < 0;
    /// <summary>The shown id for a pharmacy's id.</summary>
    public static int ToShownId(int appId) => -appId;
    /// <summary>The pharmacy's id a shown id points at.</summary>
    public static int ToAppId(int shown) => -shown;

    /// <summary>Whether a person may check a prescription: a pharmacist only, by the role
    /// given when the request was made.</summary>
    public static bool MayCheck(int? role) => role == 1;
}
