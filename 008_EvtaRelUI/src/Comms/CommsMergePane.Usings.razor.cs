using Raldalio.Application.Common;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Comms;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using System.Collections.Concurrent;

namespace EvtaRel.UI.Comms
{
    public partial class CommsMergePane : ComponentBase, IDisposable
    {
    }
}
