/*
 * Holds the nine tab keys as lowercase string constants, so every caller compares against one
 * spelling and a typo cannot slip in.
 */
namespace EvtaRel.UI.Forms.Designs;

public static class FeTabs
{
    public const string Fields = "fields";
    public const string Steps = "steps";
    public const string Outcomes = "outcomes";
    public const string Actions = "actions";
    public const string Links = "links";
    public const string Levels = "levels";
    public const string Sending = "sending";
    public const string Settings = "settings";
    public const string Weeks = "weeks";
}
