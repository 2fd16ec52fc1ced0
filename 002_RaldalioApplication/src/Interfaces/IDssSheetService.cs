using Raldalio.Application.DTOs.Residential;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// DSS comment sheets: one per month, with a remark per resident, and the
/// regional sheets built from them.
/// </summary>
public interface IDssSheetService
{
    /// <summary>A sheet with its residents and comments; null where none.</summary>
    Task<DssCommentSheetDetailDto?> GetSheetAsync(int id);

    /// <summary>The residents a sheet covers.</summary>
    Task<List<DssResidentDto>> GetSheetResidentsAsync(int sheetId);

    /// <summary>Creates the month's sheet; returns its id.</summary>
    Task<int> GenerateSheetAsync(GenerateDssCommentSheetRequest request);

    /// <summary>Adds residents not yet on the sheet; returns its id.</summary>
    Task<int> RefreshSheetAsync(int id);

    /// <summary>Saves the sheet's own details.</summary>
    Task UpdateSheetAsync(int id, UpdateDssCommentSheetRequest request);

    /// <summary>Adds a remark to a sheet; returns its id.</summary>
    Task<int> AddItemAsync(int sheetId, AddDssCommentSheetItemRequest request);

    /// <summary>Saves one remark's detail.</summary>
    Task UpdateItemAsync(int itemId, UpdateDssCommentSheetItemRequest request);

    /// <summary>Removes a remark.</summary>
    Task DeleteItemAsync(int itemId);

    /// <summary>The regional sheet for a month.</summary>
    Task<RegionalDssSheetDto> GetRegionalAsync(ResidentialRegion region, int month, int year);

    /// <summary>The residents of a region for a month.</summary>
    Task<List<DssResidentDto>> GetAreaResidentsAsync(ResidentialRegion region, int month, int year);

    /// <summary>Adds a remark to a regional sheet; returns its id.</summary>
    Task<int> AddAreaItemAsync(AddAreaDssItemRequest request);

    /// <summary>Creates a regional sheet for a month.</summary>
    Task<RegionalDssSheetDto> GenerateRegionalAsync(GenerateRegionalDssRequest request);

    /// <summary>Submits a regional sheet; returns the sheet and its report file id.</summary>
    Task<(RegionalDssSheetDto sheet, int reportFileId)> SubmitRegionalAsync(GenerateRegionalDssRequest request);

    /// <summary>
    /// Records a DSS payment.
    /// </summary>
    Task<RecordDssPaymentResult> RecordPaymentAsync(RecordDssPaymentRequest request);

    /// <summary>
    /// Applies the client's own contributions to the DSS.
    /// </summary>
    Task<int> UseContributionsAsync(UseDssContributionsRequest request, IClientContributionService contributions);
}
