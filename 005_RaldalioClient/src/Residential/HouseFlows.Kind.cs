using System.Net.Http.Json;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.People;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Residential;

public static partial class HouseFlows
{
    /// <summary>The kinds of field a sheet's form renders.</summary>
    public enum Kind { Text, Area, Date, Time, Money, Number, Pick, Seg, Check, Toggle, Info, Warn, Reason, Person, File, Address,
        /// <summary>Several options ticked, kept as their values joined by commas.</summary>
        Checks,
        // The other names the sheets and the drawer give the same kinds.
        Picked = Person, Ref = Person, Choice = Seg, Radio = Seg, Select = Pick, Menu = Pick, Files = File, Tick = Check,
        Int = Number, Integer = Number, Note = Info, Line = Info, Tag = Info, DateTime = Time, Suggest = Checks }
}
