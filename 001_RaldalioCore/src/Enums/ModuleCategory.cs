/*
 * Module categories; AlwaysOn, Work and FollowsServiceTypes are second names for Core, WorkType
 * and ServiceType.
 */
namespace Raldalio.Core.Enums;

public enum ModuleCategory
{
    WorkType = 0,
    Feature = 1,
    Core = 2,
    ServiceType = 3,
    AlwaysOn = Core,
    Work = WorkType,
    FollowsServiceTypes = ServiceType,
    Facilitator = 4,
    Reach = 5,
    RequiresServices = 6,
    Shared = 7
}
