/*
 * Immutable records for a new-staff form: its fields, candidate person matches with field-by-field
 * comparisons, and request bodies for checking a bank account and applying changes.
 */
namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// Files and Closed default to null, so callers may omit them.
/// </summary>
public sealed record NewStaffFieldDto(
    string Label, string Value, string Note, bool Missing,
    List<FormDocumentDto>? Files = null, List<string>? Closed = null);

public sealed record NewStaffMatchDto(
    int PersonId, string Name, string Why, string Status, List<NewStaffChangeDto> Changes);

public sealed record NewStaffChangeDto(
    string Key, string Label, string OnRecord, string OnForm, bool Same);

public sealed record CheckBankRequest(string Account);

public sealed record ApplyNewStaffRequest(int PersonId, List<string> Keys);
