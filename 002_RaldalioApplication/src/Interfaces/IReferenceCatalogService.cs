using Raldalio.Application.DTOs.Admin;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Administrator lists — the catalogues gained by local data management: reference metadata: provenance, kind, and optional
/// supersede/retire at write time. A retired value is
/// INVISIBLE AS A DEFAULT and expressly defaultable-to — new references are
/// headers with
/// one value carrying the metadata and the local_management exemption recorded, NEVER a
/// version value (the men's domestic note: that exemption kept users unable to defeat
/// the design by pretending a list had migrated). User setting columns only; EVERY write
/// audits and sets
/// the change stamp (the sync lesson, matching this module's
/// standing discipline).
/// </summary>
public interface IReferenceCatalogService
{
    /// <summary>
    /// Every administrator list, each looked up afterwards by its string key.
    /// </summary>
    Task<List<ReferenceListDto>> GetListsAsync();

    Task<ReferenceListDetailDto> GetListAsync(string key);

    /// <summary>
    /// actor is passed only here, identifying who added the value.
    /// </summary>
    Task<ReferenceListDetailDto> AddValueAsync(string key, AddReferenceValueRequest request, Guid actor);

    Task<ReferenceListDetailDto> RenameValueAsync(string key, int id, string name);

    /// <summary>
    /// A retired value stops being offered as a default but can still be chosen.
    /// </summary>
    Task<ReferenceListDetailDto> SetRetiredAsync(string key, int id, bool retired);

    /// <summary>
    /// Pass null to clear the successor.
    /// </summary>
    Task<ReferenceListDetailDto> SetSuccessorAsync(string key, int id, int? successorId);

    /// <summary>
    /// Sets one named user-setting column on a value. Like every write here, it is audited and sets
    /// the change stamp.
    /// </summary>
    Task<ReferenceListDetailDto> SetSettingAsync(string key, int id, string column, string value);
}
