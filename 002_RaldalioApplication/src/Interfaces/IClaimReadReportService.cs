using Raldalio.Application.DTOs.Services;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// DSS claim read reports, with their save, check and withdraw steps.
/// </summary>
public interface IClaimReadReportService
{
    /// <summary>True where the caller may read claims.</summary>
    Task<bool> CallerMayReadAsync();

    /// <summary>Every read report.</summary>
    Task<List<ClaimReadReportDto>> GetAllAsync();

    /// <summary>The report behind one id, or null.</summary>
    Task<ClaimReadReportDto?> GetAsync(int id);

    /// <summary>Create a report; returns its id.</summary>
    Task<int> CreateAsync(CreateClaimReadReportRequest request);

    /// <summary>Fill the report's answers from a claim. False where it is not found.</summary>
    Task<bool> SetAnswersFromClaimAsync(int id, ClaimReadAnswersFromClaimRequest request);

    /// <summary>Save only. False where the report is not found.</summary>
    Task<bool> UpdateAsync(int id, UpdateClaimReadReportRequest request);

    /// <summary>Run the check and move the report on.</summary>
    Task<ClaimReadReportDto?> CheckAsync(int id, CheckClaimReadReportRequest request);

    /// <summary>False where the report is not found.</summary>
    Task<bool> WithdrawAsync(int id);
}
