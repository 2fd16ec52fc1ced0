/*
 * Answers an add or edit of a medicine: Done sets only Id and Refused sets only Problem, leaving
 * the lists empty; EditMedicineRequest is the add request plus a Reason.
 */
namespace Raldalio.Application.DTOs.Pharmacies;

public sealed class PharmacyMedicineResultDto
{
    public int? Id { get; set; }
    public string? Problem { get; set; }
    public string? Code { get; set; }

    public List<string> Allergens { get; set; } = new();

    public List<string> OverdueMedicines { get; set; } = new();

    public static PharmacyMedicineResultDto Done(int id) => new() { Id = id };

    public static PharmacyMedicineResultDto Refused(string problem) =>
        new() { Problem = problem };
}

public sealed class EditMedicineRequest : AddMedicineRequest
{
    public string? Reason { get; set; }
}
