using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;

namespace Raldalio.Client.Offline;

/// <summary>What its users ask of NoOfflineAnswers and the other implementations.</summary>
public interface IOfflineAnswers
{
    bool TryAnswer(HttpRequestMessage request, [NotNullWhen(true)] out Task<HttpResponseMessage?>? answer);
}
