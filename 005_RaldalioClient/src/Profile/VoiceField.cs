namespace Raldalio.Client.Profile;

/// <summary>The voice field values its users name.</summary>
public enum VoiceField
{
    OwnWords,
    Reflection,
    SatisfactionWithSupport,
    SatisfactionWithPlan,
    WhatMatters,
}
