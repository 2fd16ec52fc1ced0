namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// The form definition — the field keys in here are the stable contract with
/// <see cref="PublicFormDto.Values"/> and <see cref="PublicSubmitRequest.Values"/>.
/// Changing a key is a breaking change: old submissions are stored under the old key.
/// </summary>
public sealed record PayrollFormValuesDto
{
    /// <summary>
    /// FirstName and LastName default to null! rather than empty, so a payload that omits them
    /// deserializes with null despite the non-nullable type.
    /// </summary>
    public string FirstName { get; init; } = null!;
    public string LastName { get; init; } = null!;
    public string? PreferredName { get; init; }
    /// <summary>
    /// Date of birth is nullable so a partly filled form still round-trips; no value is assumed
    /// when it is left out.
    /// </summary>
    public DateTime? DateOfBirth { get; init; }
    public string? Address { get; init; }
    public string? Email { get; init; }
    public string? Mobile { get; init; }
    public string? Residency { get; init; }
    public string? Languages { get; init; }
    public string? Ethnicity { get; init; }
    /// <summary>
    /// IRD number, tax code and bank account stay plain strings, so leading zeros and separators
    /// are kept as typed.
    /// </summary>
    public string? IrdNumber { get; init; }
    public string? TaxCode { get; init; }
    public string? AccountNumber { get; init; }
    public string? AccountName { get; init; }
    public string? NextOfKinName { get; init; }
    public string? NextOfKinPhone { get; init; }
}

/// <summary>Storeman attaching a submitted form's data to a Person + Staff record.</summary>
public sealed record LinkNewStaffRequest(int PersonId);
