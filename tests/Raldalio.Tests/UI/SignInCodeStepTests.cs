/*
 * Tests SignInCodeStep. It covers how a typed code is cut down to six digits and which later
 * answers keep or clear the code. It also covers switching the sending channel and which answer
 * codes make a code step. Answer builds a SelectTenantResponse in which only the code and the
 * sent-to text vary.
 */
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Auth;

namespace Raldalio.Tests.UI;

public class SignInCodeStepTests
{
    private static SelectTenantResponse Answer(string? code, string? sentTo = null)
        => new(false, null, null, null, null, null, false, code, false, sentTo, null, null, null);

    /// <summary>
    /// By default the step starts from a code-needed answer whose sent-to text describes a texted
    /// code.
    /// </summary>
    private static SignInCodeStep Step(string code = "CODE_NEEDED", string? sentTo = "texted to ...21")
        => new(new TenantDto(Guid.NewGuid(), "Kowhai", "Provider", "Coordinator"), Answer(code, sentTo));

    [Fact]
    public void A_typed_code_keeps_six_digits_and_then_can_be_sent()
    {
        var step = Step();
        // Trace: "code 123-4567" loses its letters, spaces and dash to give 1234567, and only the
        // first six digits, 123456, are kept.
        step.TypeCode("code 123-4567");
        Assert.Equal("123456", step.Code);
        Assert.True(step.CanContinue);
        // WithCode with null carries the typed code along.
        Assert.Equal("123456", step.WithCode(null).Code);
    }

    [Fact]
    public void A_wrong_code_is_kept_to_correct_and_any_other_answer_clears_it()
    {
        var step = Step();
        step.TypeCode("111111");
        // A wrong-code answer keeps what was typed so it can be corrected. A paused answer clears
        // it and ends the step.
        step.Take(Answer("CODE_WRONG"));
        Assert.Equal("111111", step.Code);
        step.Take(Answer("CODE_PAUSED"));
        Assert.Equal("", step.Code);
        Assert.True(step.Ended);
    }

    [Fact]
    public void The_other_channel_is_the_one_not_used_and_a_new_send_drops_the_old_code()
    {
        var step = Step();
        step.TypeCode("222222");
        // The code was texted, so the other channel is Email.
        Assert.Equal(PasswordResetChannel.Email, step.OtherChannel);
        // Sending again by the other channel must return a step set to that channel and drop the
        // typed code.
        Assert.Equal(PasswordResetChannel.Email, step.SendBy(step.OtherChannel, null).SendBy);
        Assert.Equal("", step.Code);
    }

    [Theory]
    [InlineData("CODE_NEEDED", true)]
    [InlineData("CODE_START_AGAIN", true)]
    [InlineData("NO_ACCESS", false)]
    [InlineData(null, false)]
    public void Only_code_answers_are_a_code_step(string? code, bool step)
        => Assert.Equal(step, SignInCodeStep.IsStep(Answer(code)));
}
