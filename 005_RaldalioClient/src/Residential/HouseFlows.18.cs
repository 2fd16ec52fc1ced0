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
    public enum Kind { Text, Area, Date, Time, Money, Number, Pick, Seg, Check, Toggle, Info, Warn, Reason, Person, File, Address }
}
