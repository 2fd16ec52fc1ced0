using Raldalio.Application.DTOs.Visitors;
using Raldalio.Core.Visitors;

namespace Raldalio.Client.Visitors;

/// <summary>
/// The visiting side's own form: what the <c>Sign In</c> page collects.
/// </summary>
/// <remarks>
/// Here and not on the page, so the rules that say when a sign-in is complete
/// can be run and tested without rendering anything. It fills in a
/// <see cref="VisitorSignInRequest"/>.
/// </remarks>
public sealed class VisitorSignInForm
{
    public const string OfficeMissing = "Pick the office they are at.";
    public const string NameMissing = "Type the visitor's full name.";
    public const string HostMissing = "Pick the person they are here to see.";
    public const string NobodyHere = "Nobody can be visited at this office yet. Set who can in the Offices tab.";

    /// <summary>
    /// The office's id.
    /// </summary>
    public int? OfficeId { get; set; }

    public string FullName { get; set; } = string.Empty;

    public string Company { get; set; } = string.Empty;

    /// <summary>
    /// Their mobile, raw as typed. It is read when the form is checked and when
    /// the request is built.
    /// </summary>
    public string Mobile { get; set; } = string.Empty;

    /// <summary>
    /// The chosen person, picked from the office's own list.
    /// </summary>
    /// <remarks>
    /// Taken with their <see cref="Application.DTOs.Visitors.VisitorHostDto.CanAlert"/>,
    /// which decides whether that person can be told in Raldalio at all.
    /// </remarks>
    public VisitorHostDto? Host { get; set; }

    public bool NeedsHelp { get; set; }

    /// <summary>
    /// Whether anything has been typed, which is what keeps a half-finished
    /// form from being thrown away by a timer.
    /// </summary>
    public bool Started
        => FullName.Trim().Length > 0 || Company.Trim().Length > 0 || Host is not null;

    /// <summary>
    /// Why this form is not ready to be saved, in the order to fix it in, and
    /// nothing when it is.
    /// </summary>
    public IReadOnlyList<string> Problems()
    {
        // The order of the checks is the order they are shown and meant to be fixed in: office,
        // name, host, then mobile.
        var missing = new List<string>();

        if (OfficeId is null)
        {
            missing.Add(OfficeMissing);
        }
        if (FullName.Trim().Length == 0)
        {
            missing.Add(NameMissing);
        }
        if (Host is null)
        {
            missing.Add(HostMissing);
        }

        // A mobile that cannot be read is a problem too.
        VisitorKioskRules.ReadMobile(Mobile, out var mobileProblem);
        if (mobileProblem is not null)
        {
            missing.Add(mobileProblem);
        }

        return missing;
    }

    /// <summary>
    /// The line telling reception to let the host know themselves, when the
    /// host cannot be told in Raldalio; null when they can.
    /// </summary>
    public static string? CannotTellLine(VisitorHostDto host)
        => host.CanAlert
            ? null
            : $"{host.FullName} cannot be told in Raldalio. "
                + "Let them know their visitor is here.";

    /// <summary>
    /// Builds the request without checking Problems(). Callers should check first, or a missing
    /// host is sent as id 0 and a missing office as null.
    /// </summary>
    public VisitorSignInRequest ToRequest()
    {
        // The name is trimmed, matching the trimmed check in Problems(), so "  Ana " goes as
        // "Ana".
        var request = new VisitorSignInRequest
        {
            OfficeId = OfficeId,
            FullName = FullName.Trim(),
        };
        var company = Company.Trim();
        // A blank or all-space company is sent as null, not as an empty string.
        request.Company = company.Length > 0 ? company : null;
        // 0 stands for no host. Problems() reports a missing host before this runs.
        request.HostUserId = Host?.Id ?? 0;
        request.NeedsAssistance = NeedsHelp;
        // The host is always alerted.
        request.AlertHost = true;
        // The mobile problem is dropped here because Problems() already reports it. The request
        // carries whatever ReadMobile hands back.
        request.Mobile = VisitorKioskRules.ReadMobile(Mobile, out _);
        return request;
    }
}
