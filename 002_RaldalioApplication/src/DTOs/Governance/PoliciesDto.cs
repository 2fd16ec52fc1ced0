/*
 * Two byte-backed enums, one naming a policy edit action and one naming what gets written.
 */
namespace Raldalio.Application.DTOs.Governance;

public enum GovPolicyEditAction : byte
{
    Replace = 1,
    InsertAfter = 2,
    Delete = 3
}

public enum GovPolicyWriteWhat : byte
{
    InShort = 1,
    WhatChanged = 2
}
