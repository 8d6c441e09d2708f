namespace LORREVEX.Framework.Tools
{
  /// <summary>
  /// Kurventyp
  /// </summary>
  public enum WaveOutCurveType
  {
    /// <summary>
    /// Sinus
    /// </summary>
    Sine,
    /// <summary>
    /// Rechteck
    /// </summary>
    Square,
    /// <summary>
    /// Dreieck
    /// </summary>
    Triangle,
    /// <summary>
    /// Positiver Sägezahn
    /// </summary>
    SawPos,
    /// <summary>
    /// Negativer Sägezahn
    /// </summary>
    SawNeg,
    /// <summary>
    /// Rauschen
    /// </summary>
    Noise,
    /// <summary>
    /// Mehrfrequenzkurve
    /// </summary>
    Multisine,
    /// <summary>
    /// Impulsfolge, 3 hohe_niedrige Felder, 1 niedriges
    /// </summary>
    Impuls1,
    /// <summary>
    /// Impulsfolge, 1 hohes_3 niedrige Felder
    /// </summary>
    Impuls2,
    /// <summary>
    /// DC-Signal positiv
    /// </summary>
    DcPos,
    /// <summary>
    /// DC-Signal negativ
    /// </summary>
    DcNeg,
    /// <summary>
    /// PWMPositive Polarität
    /// </summary>
    PWMPos,
    /// <summary>
    /// PWMNeghative Polarität
    /// </summary>
    PWMNeg
  }
}
