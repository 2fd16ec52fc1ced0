using EvtaRel.Hybrid.Offline;
using Microsoft.Extensions.Configuration;

namespace EvtaRel.Hybrid;

internal static class OfflineModeConfigurationExtensions
{
  /// <summary>Registered at the very start of the desktop's provider chain, so it loses to every
  ///  other source, because an explicit switch (for instance an installation setting) is what the
  ///  switch is; this only applies when nothing else said where the mode is (ADR 0146, 0163, 0178).</summary>
  public static IConfigurationBuilder AddOfflineModeRollout(this IConfigurationBuilder builder, string root)
  {
    // A null root is not checked here; it is passed to the source as given.
    ArgumentNullException.ThrowIfNull(builder);
    // Being added first means any later source that sets the same keys overrides what this one
    // supplies.
    return builder.Add(new OfflineModeConfigurationSource(root));
  }
}
