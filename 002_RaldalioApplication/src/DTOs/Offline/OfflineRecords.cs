/*
 * Declares three offline classes, all empty, so none carries data.
 */
namespace Raldalio.Application.DTOs.Offline;

public sealed class DeviceCheckSession
{
}

public sealed class NameHolderRequest
{
}

public sealed class OfflineNamedHolderDto
{
}
