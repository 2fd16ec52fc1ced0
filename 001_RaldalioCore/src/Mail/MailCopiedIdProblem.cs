/*
 * Why a copied id was refused; NotLinkable is another name for NotOnOffer, so the two compare
 * equal.
 */
namespace Raldalio.Core.Mail;

public enum MailCopiedIdProblem
{
    None = 0,
    NotShape = 1,
    NotOnOffer = 2,
    NotLinkable = NotOnOffer
}
