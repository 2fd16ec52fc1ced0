namespace Raldalio.Core.Mail;

public class MailAlertOwed
{
}
