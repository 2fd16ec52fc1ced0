/*
 * The byte-backed parts a mail group can be built from, from team to person.
 */
namespace Raldalio.Core.Mail;

public enum MailGroupPart : byte
{
    Team = 1,
    Position = 2,
    Office = 3,
    Person = 4,
}
