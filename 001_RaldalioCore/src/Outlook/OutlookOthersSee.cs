/*
 * What others see of an entry: just busy, which is zero, or what it says.
 */
namespace Raldalio.Core.Outlook;

public enum OutlookOthersSee : byte
{
    Busy = 0,
    WhatItSays = 1,
}
