/*
 * Builds the wording and checks for a screen that switches one module on or off for one
 * organisation. Most members take the on/off direction and pick between two phrasings. The methods
 * that take a preview DTO turn the server's preview into display lines, each with its own fallback
 * text. The methods that take a result DTO compose the failure and warning messages. CanCommit
 * allows the commit only when a preview exists, the preview carries no refusal, and a non-blank
 * reason has been given.
 */
using System.Linq;

namespace Raldalio.Client.ValraNix;

/// <summary>
/// Wording and rules for switching one part of Raldalio on or off for one organisation; every
/// method takes the on/off direction so the same screen reads both ways.
/// </summary>
public static class OrganisationSwitchRules
{
    public const string Kicker      = "Modules";
    public const string ReasonLabel = "Why";
    public const string Busy        = "Switching…";

    public const int ReasonLength   = 500;
    public static string Title(string module, bool on, string organisation) => $"Switch {module} {Way(on)} for {organisation}";

    /// <summary>
    /// The organisation appears only in the switching-on wording; the switching-off sentence does
    /// not use it.
    /// </summary>
    public static string Lead(string module, bool on, string organisation) => on
        ? $"Switching {module} on brings it back for everyone at {organisation}, administrators included, as it was when it was switched off."
        : $"Switching {module} off hides it from everyone, administrators included. Nothing is deleted.";

    public static readonly (string Heading, string Caps) OlderGroup   = ("Older versions", "Until they update");
    public static readonly (string Heading, string Caps) SetsUpGroup  = ("What it sets up", "The first time only");

    public static (string Heading, string Caps) WhatGroup(string module, bool on, string organisation)
        => (on ? "What comes back" : "What it hides", $"For everyone at {organisation}");

    /// <summary>
    /// The heading and caption both flip with the direction, and both name the module in the
    /// caption.
    /// </summary>
    public static (string Heading, string Caps) OpenGroup(string module, bool on)
        => on ? ("Held while it was off", $"When {module} is back on") : ("Open now", $"While {module} is off");

    public static string ReasonBeside(string organisation) => $"Required · shown in {organisation}'s Admin › History";
    public static string ReasonAria(string module, bool on)  => $"Why {module} is being switched {Way(on)}";

    /// <summary>
    /// Uses the opposite direction, so when switching a module on the button reads "Keep … off".
    /// </summary>
    public static string Keep(string module, bool on)   => $"Keep {module} {Way(!on)}";
    public static string Commit(string module, bool on) => $"Switch {module} {Way(on)}";
    public static string Done(string module, bool on, string organisation) => $"{module} is {Way(on)} for {organisation}. Staff see the change within two minutes.";

    /// <summary>
    /// A blank or whitespace refusal counts as none, but the reason must have visible text.
    /// </summary>
    public static bool CanCommit(Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchPreviewDto? p, string reason)
        => p is not null && string.IsNullOrWhiteSpace(p.Refusal) && !string.IsNullOrWhiteSpace(reason);

    // Always name something.
    public static string NotSaved(Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchResultDto result)
    {
        // The message comes first. Each non-blank refusal is then trimmed and added, unless an
        // earlier part already contains it by ordinal comparison. For example, message "Blocked:
        // rota open." with refusal "rota open." yields only the message.
        var parts = new System.Collections.Generic.List<string>();
        if (!string.IsNullOrWhiteSpace(result.Message)) parts.Add(result.Message.Trim());
        foreach (var refusal in result.Refusals)
        {
            if (string.IsNullOrWhiteSpace(refusal)) continue;
            var r = refusal.Trim();
            if (!parts.Any(l => l.Contains(r, System.StringComparison.Ordinal))) parts.Add(r);
        }
        return parts.Count > 0 ? string.Join(" ", parts) : "The part of Raldalio could not be switched.";
    }

    /// <summary>
    /// The sentence always names the switch-off button, whatever the direction of the original
    /// attempt.
    /// </summary>
    public static string OlderAgain(Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchResultDto result, string module)
        => $"{NotSaved(result)} Choose {Commit(module, on: false)} again to switch it off anyway.";

    public static string? Warnings(Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchResultDto result)
    {
        // Blank warnings are dropped. With none left this returns null rather than an empty
        // string.
        var lines = result.Warnings.Where(w => !string.IsNullOrWhiteSpace(w)).Select(w => w.Trim()).ToList();
        return lines.Count > 0 ? string.Join(" ", lines) : null;
    }

    public static string? PermissionsLine(Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchPreviewDto p)
    {
        // With no position list, the preview's own note is shown instead. With zero or fewer
        // permissions there is no line at all.
        if (p.Positions is null) return p.PositionsNote;
        if (p.Permissions <= 0)  return null;

        var permission = p.Permissions == 1 ? "1 permission" : $"{p.Permissions} permissions";
        var count      = p.Positions.Count;

        if (count == 0) return p.On
            ? $"{permission}, which no position holds."
            : $"{permission}, which no position holds now.";

        var who     = count == 1 ? "1 position" : $"{count} positions";
        // For example, 3 permissions on 1 position reads "3 permissions, on the 1 position that
        // held them."
        if (p.On) return $"{permission}, on the {who} that held {(p.Permissions == 1 ? "it" : "them")}.";

        var the = count == 1 ? "the position" : "the positions";
        // For example, 1 permission on 2 positions reads "1 permission, held by 2 positions. It
        // stays on the positions and comes back with" followed by the module name.
        return p.Permissions == 1
            ? $"{permission}, held by {who}. It stays on {the} and comes back with {p.Name}."
            : $"{permission}, held by {who}. They stay on {the} and come back with {p.Name}.";
    }

    /// <summary>
    /// A non-blank figures note wins over the open-now text. A fixed sentence is used when both are
    /// blank.
    /// </summary>
    public static string OpenNow(Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchPreviewDto p)
        => string.IsNullOrWhiteSpace(p.FiguresNote)
            ? (string.IsNullOrWhiteSpace(p.OpenNow) ? "Nothing to show yet." : p.OpenNow)
            : p.FiguresNote;

    public static string Older(Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchPreviewDto p)
        => string.IsNullOrWhiteSpace(p.OlderInstalls.Words)
            ? "Nobody is signed in on a version of Raldalio too old to know that a part is switched off."
            : p.OlderInstalls.Words;

    public static bool OlderWarns(Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchPreviewDto p) => p.OlderInstalls.Count > 0;

    /// <summary>
    /// When the preview lists nothing, this returns a one-item list holding the figures note or a
    /// fixed sentence, so the group is never empty.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<string> SetsUp(Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchPreviewDto p)
        => p.SetsUp.Count > 0 ? p.SetsUp : [string.IsNullOrWhiteSpace(p.FiguresNote) ? "Nothing to set up." : p.FiguresNote];

    /// <summary>
    /// The shared helper for every "on"/"off" word in the titles and buttons above.
    /// </summary>
    private static string Way(bool on) => on ? "on" : "off";
}
