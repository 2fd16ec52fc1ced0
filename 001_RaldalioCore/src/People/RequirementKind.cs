/*
 * What a requirement checks: a field, at least one item, or a credential.
 */
namespace Raldalio.Core.People;

public enum RequirementKind
{
    Field = 1,
    AtLeastOne = 2,
    Credential = 3,
}
