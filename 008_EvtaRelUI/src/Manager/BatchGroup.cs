/*
 * Holds one keyed, labelled group of personal reminders and whether it is folded.
 */
using System.Collections.Generic;
using Raldalio.Application.DTOs.Manager;

namespace EvtaRel.UI.Manager;

public sealed record BatchGroup(
    string Key,
    string Label,
    IReadOnlyList<PersonalReminderDto> Items,
    bool Folded);
