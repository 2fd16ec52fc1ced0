using Raldalio.Application.DTOs.Taxis;
using Raldalio.Client.Import;
using Raldalio.Core.Time;

namespace Raldalio.Client.Profile;

/// <summary>
/// The taxi form's calls, over the taxi calls: an account created, a booking created and given back,
/// a standing booking confirmed with the company's confirmation filed once, and a confirmation read.
/// </summary>
public static class ClientTaxiApi
{
    public static Task<TaxiAccountDto> CreateTaxiAccountAsync(this IRaldalioApiClient api, int clientId, SaveTaxiAccountRequest account)
        => api.AddTaxiAccountAsync(clientId, account);

    /// <summary>Records the booking and gives it back as the client's taxis now hold it; null when they do not list it.</summary>
    public static async Task<TaxiBookingDto?> CreateTaxiBookingAsync(this IRaldalioApiClient api, int clientId, SaveTaxiBookingRequest booking)
    {
        var id = await api.AddTaxiBookingAsync(clientId, booking);
        return (await api.GetClientTaxisAsync(clientId)).Bookings.FirstOrDefault(b => b.Id == id);
    }

    /// <summary>
    /// Records the standing booking on <paramref name="account"/>. The confirmation is filed first, as the
    /// client's, unless an earlier try filed it already, so a failed filing records no booking and a save
    /// tried again does not file it twice.
    /// </summary>
    public static async Task<TaxiBookingTrail> ConfirmStandingTaxisAsync(this IRaldalioApiClient api, int clientId,
        TaxiAccountDto account, SaveTaxiBookingRequest booking, TaxiConfirmationUpload? confirmation)
    {
        if (confirmation is { Filed: null })
            confirmation.Filed = await api.UploadDocumentAsync("User", confirmation.ClientId.ToString(), "TaxiConfirmation",
                confirmation.FileName, "application/pdf", confirmation.Bytes);
        booking.AccountId = account.Id;
        booking.ConfirmationDocumentId = confirmation?.Filed;
        return new TaxiBookingTrail(await api.AddTaxiBookingAsync(clientId, booking), confirmation?.Filed);
    }

    /// <summary>
    /// The company's confirmation as the booking form takes it, read against the client's taxis: the account it
    /// matches, the first pick-up from today, and the days of a repeat that lists none.
    /// </summary>
    public static async Task<TaxiConfirmationReading> ReadTaxiConfirmationAsync(this IRaldalioApiClient api, int clientId, string fileName, byte[] bytes)
    {
        TaxiConfirmation? read;
        using (var stream = new MemoryStream(bytes)) read = TaxiConfirmationParser.Parse(ServiceAuthorisationPdfReader.Read(stream));
        if (read is null) throw new ApiException($"No booking table could be read from {fileName}, so the booking is filled in by hand.", isRefusal: true);
        var taxis = await api.GetClientTaxisAsync(clientId);
        var matched = TaxiConfirmationRules.MatchAccount(read, taxis.Accounts).Matched;
        var first = TaxiConfirmationRules.FirstDay(read, NzClock.Now.Date);
        bool repeats = read.Days.Count > 0 || read.EndDate is not null;
        return new TaxiConfirmationReading
        {
            CompanyName = matched?.CompanyName,
            AccountReference = matched?.Reference,
            PickupAt = read.PickupTime is { } at ? first.Add(at) : null,
            IsReturn = read.ReturnPickupTime is not null,
            ReturnPickup = read.ReturnPickupTime is { } back ? TaxiRules.Time(first.Add(back)) : null,
            // The card is used only where the client has one on record.
            UsesTotalMobility = read.MentionsTotalMobility && taxis.HasTotalMobilityCard,
            PickupFrom = read.PickupAddress,
            GoingTo = read.Destination,
            Repeat = TaxiRules.RepeatChoices[repeats ? 1 : 0].Count,
            LastPickupAt = read.EndDate,
            Days = read.Days.Count == 0 && repeats ? [first.DayOfWeek] : read.Days,
            Note = TaxiConfirmationRules.Note(read),
        };
    }
}

/// <summary>The company's confirmation to file with a standing booking, and the document it was filed as.</summary>
public sealed class TaxiConfirmationUpload(int clientId, string fileName, byte[] bytes)
{
    /// <summary>The client whose record the confirmation is filed on.</summary>
    public int ClientId { get; } = clientId;
    public string FileName { get; } = fileName;
    public byte[] Bytes { get; } = bytes;
    public Guid? Filed { get; set; }
}

/// <summary>What a standing booking left: the booking recorded and the confirmation filed with it.</summary>
public sealed record TaxiBookingTrail(int BookingId, Guid? ConfirmationDocumentId);
