namespace LORREVEX.Framework.Visualization
{
  /// <summary>
  /// Markierungsstil
  /// </summary>
  public enum MarkerStyle
  {
    /// <summary>
    /// Kreuz
    /// </summary>
    Cross,
    /// <summary>
    /// Quadrat
    /// </summary>
    Square,
    /// <summary>
    /// Kreis
    /// </summary>
    Circle,
    /// <summary>
    /// Raute
    /// </summary>
    Diamond,
    /// <summary>
    /// Vertikale Linie
    /// </summary>
    VLine,
    /// <summary>
    /// Horizontale Linie
    /// </summary>
    HLine,
    /// <summary>
    /// Keine Markierung
    /// </summary>
    None
  }
}
