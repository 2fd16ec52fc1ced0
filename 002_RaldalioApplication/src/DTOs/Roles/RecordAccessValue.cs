/*
 * Three record access values, where None is zero, the same value as Open.
 */
namespace Raldalio.Application.DTOs.Roles;

public enum RecordAccessValue
{
    Open,
    Reason,
    Request,
    None = Open,
}
