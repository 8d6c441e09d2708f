namespace LORREVEX.Framework.Tools
{
  /// <summary>
  /// Berechnungsmodus des Klirrfaktors (Total Harmonic Distortion - THD)
  /// </summary>
  public enum THDMode
  {
    /// <summary>
    /// Alle harmonischen einbeziehen
    /// </summary>
    All,
    /// <summary>
    /// Nur ungerade harmonische berechnen
    /// </summary>
    Odd,
    /// <summary>
    /// Nur gerade harmonische berechnen
    /// </summary>
    Even
  }
}
