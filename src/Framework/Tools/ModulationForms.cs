namespace LORREVEX.Framework.Tools
{
  /// <summary>
  /// Art der Modulation
  /// </summary>
  public enum ModulationForms
  {
    /// <summary>
    /// Keine Modulation
    /// </summary>
    None,
    /// <summary>
    /// Amplitudenmodulation
    /// </summary>
    Am,
    /// <summary>
    /// Frequenzmodulation
    /// </summary>
    Fm,
    /// <summary>
    /// Phasenmodulation
    /// </summary>
    Pm
  }
}
