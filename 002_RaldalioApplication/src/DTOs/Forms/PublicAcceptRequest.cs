/*
 * Positional record carrying a name, a code and a list of boolean confirmations.
 */
namespace Raldalio.Application.DTOs.Forms;

public sealed record PublicAcceptRequest(string Name, string Code, List<bool> Confirmed);
