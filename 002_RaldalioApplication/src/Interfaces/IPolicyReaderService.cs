using Raldalio.Application.DTOs.Governance;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The read-only handbook (Help → Policy &amp; procedures). Backs onto the ORDINARY
/// Documents list under its resource group (the folder is a per-deployment
/// choice): the published approved version, or the admin's pre-release
/// draft file read
/// through the sandbox's read channel. Every read is audited.
/// </summary>
public interface IPolicyReaderService
{
    /// <summary>
    /// True when this user is a policy READER — the staff Reader group. Mirrors
    /// has_policy_reader(): holders of Manage staff policies already
    /// carry the Reader right, so they read too. Drives the handbook's
    /// visibility on the web. Not audited — a permission probe, not content delivery.
    /// </summary>
    Task<bool> ReadsAnyPolicyAsync();

    /// <summary>
    /// The policy documents a participant may read, title-ordered: the
    /// current version of each current, non-draft Documents row under the configured
    /// resource group, with an optional center go-to or an item from policy
    /// servedDestinations. Optional plain-text filter over all three.
    /// </summary>
    Task<List<PolicyReadRowDto>> ListPoliciesAsync(string? search = null);

    /// <summary>
    /// One policy's whole template — its collapsible chapters and their ORDERED
    /// paragraphs, drafting notes included (the reader surfaces notes to staff).
    /// Returns null when the document is not a policy; NotFound when it doesn't
    /// belong to this tenant (intra-tenant isolation). Audited.
    /// </summary>
    Task<PolicyReadDto?> GetPolicyAsync(int documentId);

    /// <summary>
    /// The protected file of a resource-area document (the published FORM
    /// under the centre view) as prepared bytes — the
    /// GetForFormAsync seam the form engine itself uses; no download path: the file
    /// is shown, opened read-only in a new tab, or printed, never saved.
    /// Null = not a resource-area document / no file reachable; NotFound = another
    /// tenant's id. Audited (a document was opened).
    /// </summary>
    Task<GovFileContentDto?> ResourceFileAsync(int documentId);
}
