/*
 * Whether a requirement applies to staff or clients; zero is not a member.
 */
namespace Raldalio.Core.People;

public enum RequirementAppliesTo
{
    Staff = 1,
    Client = 2,
}
