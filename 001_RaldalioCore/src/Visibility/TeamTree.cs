namespace Raldalio.Core.Visibility;

public class TeamTree
{
}
