using System.Text.Json;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Exceptions;

/// <summary>
/// Someone else changed a feedback entry between this person opening it and
/// trying to save.
/// </summary>
public sealed class FeedbackChangedException(string message) : InvalidOperationException(message);
