namespace Raldalio.Core.Mail;

public class MailAlertSeat
{
}
