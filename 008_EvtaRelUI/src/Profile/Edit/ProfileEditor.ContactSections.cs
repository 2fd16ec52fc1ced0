using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>Applies a queued page once it is called.</summary>
    private Action ApplyLater(PageQueue queue) => () => ApplyPage(queue);

    /// <summary>The service lines that belong to one service type.</summary>
    private static List<ServiceLineListDto> LinesOfType(IEnumerable<ServiceLineListDto> lines, int typeId) =>
        lines.Where(l => l.ServiceTypeId == typeId).ToList();

    /// <summary>The service type with the given id, if there is one.</summary>
    private static ServiceTypeDto TypeById(IEnumerable<ServiceTypeDto> types, int typeId) =>
        types.FirstOrDefault(t => t.Id == typeId);

    /// <summary>
    /// Reads the communication preferences into the request. The client-only
    /// answers are sent only for a client.
    /// </summary>
    private static Func<UpdateUserRequest, string> CommunicationRequest(SelectField mailMerges, SelectField channel,
        PreferredCommunicationType?[] channelValues, bool isClient, SelectField viaOnly, SelectField interpreter,
        SelectField noCalls, SelectField nonVerbal)
    {
        return request =>
        {
            if (mailMerges != null)
            {
                request.MailMerges = mailMerges.Selected;
            }

            // A negative SelectedIndex means no channel was picked, so the preference is sent as
            // null rather than indexing the array.
            request.PreferredCommunication = channel.SelectedIndex < 0 ? null : channelValues[channel.SelectedIndex];

            // For anyone other than a client these four answers are left untouched on the request.
            if (isClient)
            {
                request.ContactViaPrimaryContactOnly = viaOnly.IsChecked;
                request.RequiresInterpreter = interpreter.IsChecked;
                request.CannotReceiveCalls = noCalls.IsChecked;
                request.IsNonVerbal = nonVerbal.IsChecked;
            }
            // Null means no error; this step never rejects the input.
            return null;
        };
    }

    /// <summary>
    /// Lays out a section that holds any number of entries: a heading with a remove
    /// for each, the entry's fields, and an add at the end.
    /// </summary>
    private void ContactSection(List<ContactEntry> entries, string groupNoun, string noun, Func<ContactEntry> makeEmpty)
    {
        void layout()
        {
            Items.Clear();

            for (var shown = 0; shown < entries.Count; shown++)
            {
                var entry = entries[shown];

                // Every field of the entry is stamped with its id, or "new" when the entry has not
                // been saved yet, so fields of different entries stay apart.
                foreach (var f in new EditField[] { entry.Value, entry.Type, entry.Primary, entry.Label })
                {
                    f.Entry = entry.Id?.ToString(CultureInfo.InvariantCulture) ?? "new";
                }

                // The remove captures this entry, not its position, so removing one entry never
                // takes out a neighbour whose index has shifted.
                Items.Add(new GroupHead($"{groupNoun} {shown + 1}", () =>
                {
                    entries.Remove(entry);
                    // Layout is rebuilt from scratch after each change so the numbering in the
                    // headings stays 1, 2, 3 with no gaps.
                    layout();
                    Edited();
                }));
                Items.Add(new FieldRow(entry.Value, null));
                Items.Add(new FieldRow(entry.Type, entry.Primary));
                Items.Add(new FieldRow(entry.Label, null));
            }

            Items.Add(new AddButton("Add another " + noun, addEntry));
            WireFields();
        }

        void addEntry()
        {
            entries.Add(makeEmpty());
            layout();
            Edited();
        }

        layout();
    }

    /// <summary>Reads the phone numbers into the request; exactly one of them must be primary.</summary>
    private static Func<UpdateUserRequest, string> PhoneNumbersRequest(List<ContactEntry> entries)
    {
        return request =>
        {
            // Zero primaries and two or more are both rejected; an empty list fails too, since its
            // count of primaries is zero.
            if (entries.Count(IsPrimaryEntry) != 1)
            {
                return "Exactly one number must be primary.";
            }

            // The whole list is sent, so an entry removed in the editor is absent from the
            // request.
            request.PhoneNumbers = entries.Select(PhoneUpdate).ToList();
            return null;
        };
    }
}
