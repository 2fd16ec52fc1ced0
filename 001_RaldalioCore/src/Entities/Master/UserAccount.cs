/*
 * Declares a class with no members, so its instances carry no state.
 */
namespace Raldalio.Core.Entities.Master;

public class UserAccount
{
}
