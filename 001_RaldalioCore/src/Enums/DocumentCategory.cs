/*
 * Twelve document categories numbered from zero; General is zero, so an unset value falls under
 * General.
 */
namespace Raldalio.Core.Enums;

public enum DocumentCategory
{
    General = 0,
    Compliance = 1,
    Training = 2,
    HR = 3,
    Medical = 4,
    Legal = 5,
    CurrentCare = 6,
    Photos = 7,
    Financial = 8,
    Reports = 9,
    Correspondence = 10,
    Archived = 11
}
