using Raldalio.Application.DTOs.Manager;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

public partial class ToDoListCentre
{
}
