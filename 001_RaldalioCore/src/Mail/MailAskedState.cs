/*
 * States of a mail request: asked, replied to or left, with Asked as the zero default.
 */
namespace Raldalio.Core.Mail;

public enum MailAskedState
{
    Asked = 0,
    Replied = 1,
    Left = 2,
}
