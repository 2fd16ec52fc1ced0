namespace Raldalio.Core.Mail;

public class MailAlertLine
{
}
