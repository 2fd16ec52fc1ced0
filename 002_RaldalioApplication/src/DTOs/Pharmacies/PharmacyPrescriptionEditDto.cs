namespace Raldalio.Application.DTOs.Pharmacies;

/// <summary>
/// What the edit screen needs: the prescription, or the problem that stopped it being read.
/// </summary>
public sealed class PharmacyPrescriptionEditDto
{
    /// <summary>
    /// Set when the prescription could be read, otherwise Problem says why it could not.
    /// </summary>
    public AddPrescriptionRequest? Prescription { get; set; }
    public string? Problem { get; set; }
}

public sealed class EndPrescriptionRequest
{
    public string? Reason { get; set; }
}

/// <summary>
/// An answer is given only once, so entering the answer twice is one answer, not two.
/// </summary>
public sealed class CheckPrescriptionRequest
{
    public bool Compared { get; set; }
    /// <summary>
    /// Lets a repeated send of the same answer be recognised as the one already given.
    /// </summary>
    public string? ClientRequestId { get; set; }
}
