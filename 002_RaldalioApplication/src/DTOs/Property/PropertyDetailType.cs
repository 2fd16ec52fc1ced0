/*
 * Four kinds of detail value, where Text equals Words and Flag equals YesNo.
 */
namespace Raldalio.Application.DTOs.Property;

public enum PropertyDetailType
{
    Words,
    Date,
    Number,
    YesNo,
    Text = Words,
    Flag = YesNo,
}
