/*
 * Lets a host answer whether a keyed item is offered for a user, and handles back navigation.
 */
using Raldalio.Application.DTOs.Users;

namespace EvtaRel.UI.Profile;

public interface IProfileHost
{
    bool Offers(UserDetailDto user, string key);
    string BackLabel(string label);
    bool Back();
}
