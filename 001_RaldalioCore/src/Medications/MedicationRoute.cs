/*
 * How a medication is given; Other is 11, after the ten named routes.
 */
namespace Raldalio.Core.Medications;

public enum MedicationRoute : byte
{
    Oral = 1,
    Sublingual = 2,
    Topical = 3,
    Inhalation = 4,
    Injection = 5,
    Rectal = 6,
    Transdermal = 7,
    Ophthalmic = 8,
    Otic = 9,
    Nasal = 10,
    Other = 11,
}
