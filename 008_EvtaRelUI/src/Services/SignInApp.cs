/*
 * A fixed set of sign-in apps, each identified by its display name. Record equality compares Name,
 * so a SignInApp built with the same name equals the matching static.
 */
namespace EvtaRel.UI.Services
{
    /// <summary>The apps a person can sign in from.</summary>
    public sealed record SignInApp(string Name)
    {
        public static readonly SignInApp Web = new("Web");
        public static readonly SignInApp Phone = new("Phone");
        public static readonly SignInApp SiteTerminal = new("Site terminal");
        public static readonly SignInApp VisitorLog = new("Visitor log");
        public static readonly SignInApp Pharmacy = new("Pharmacy");
    }
}
