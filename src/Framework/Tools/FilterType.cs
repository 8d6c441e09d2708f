namespace LORREVEX.Framework.Tools
{
  /// <summary>
  /// Filtertyp
  /// </summary>
  public enum FilterType
  {
    /// <summary>
    /// Tiefpass
    /// </summary>
    Lowpass,
    /// <summary>
    /// Hochpass
    /// </summary>
    Highpass,
    /// <summary>
    /// Bandpass
    /// </summary>
    Bandpass,
    /// <summary>
    /// Bandsperre
    /// </summary>
    Bandstop,
    /// <summary>
    /// Rechteckiges Smoothing
    /// </summary>
    SmoothRectangle,
    /// <summary>
    /// Dreieckiges Smoothing
    /// </summary>
    SmoothTriangle
  }
}
