/*
 * Three generation kinds; FormerFamilySupport equals Support, and Weekly equals AdminFee.
 */
namespace Raldalio.Core.Enums;

public enum GenerationKind
{
    AdminFee = 1,
    Support = 2,
    SetupFee = 3,
    FormerFamilySupport = Support,
    Weekly = AdminFee,
}
