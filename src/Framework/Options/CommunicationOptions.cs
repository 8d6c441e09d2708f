namespace LORREVEX.Framework.Options
{
  /// <summary>
  /// Enthält den ProfiL-Konfigurationstyp
  /// </summary>
  public enum MessageTableConfigEntryType: int
  {
    /// <summary>
    /// The numeric values are implicit, so keep the order stable for stored profiles.
    /// </summary>
    Message,
    Signal,
  }

  /// <summary>
  /// Enthält den Profil-Datentyp
  /// </summary>
  public enum MessageTableConfigEntrySignalType: int
  {
    Undefined,
    Bytes,
    Bits,
  }

  /// <summary>
  /// Nachrichtenrichtung
  /// </summary>
  public enum MessageTableDirectionType:int
  {
    /// <summary>
    /// All is a separate value and not a Write|Read flag combination, so test for it explicitly.
    /// </summary>
    Undefined,
    Write,
    Read,
    All,
    }
}
