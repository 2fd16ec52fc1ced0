/*
 * The kinds of job a module does, with Surface as the zero default.
 */
namespace Raldalio.Core.Modules;

public enum ModuleJobKind
{
    Surface = 0,
    State = 1,
    Upkeep = 2,
    Host = 3,
}
