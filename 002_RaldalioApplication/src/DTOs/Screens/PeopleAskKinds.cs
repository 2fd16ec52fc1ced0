/*
 * Three lowercase string constants: list, facets and groups.
 */
namespace Raldalio.Application.DTOs.Screens;

public static class PeopleAskKinds
{
    public const string List = "list";
    public const string Facets = "facets";
    public const string Groups = "groups";
}
