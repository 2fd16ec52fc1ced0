using Raldalio.Application.DTOs.Forms;

namespace Raldalio.Application.DTOs.Mail;

/// <summary>
/// <c>Adjust</c> for a draft the person has already written and wants reshaped. <c>Draft</c>
/// for the same question with nothing written yet.
/// </summary>
public enum MailAssistMode : byte { Adjust = 1, Draft = 2 }
