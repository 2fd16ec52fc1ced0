namespace Raldalio.Application.DTOs.Plan;

/// <summary>
/// Names the one shape a ladder step is held in, so sorting ladder steps means the
/// same thing wherever it is done.
/// </summary>
public interface IPathLadder { int Order { get; } }
