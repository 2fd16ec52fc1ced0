/*
 * The request shape for connecting a visitor kiosk.
 */
namespace Raldalio.Application.DTOs.Visitors;

public sealed class VisitorKioskConnectRequest
{
}
