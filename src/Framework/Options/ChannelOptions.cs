using System.Windows.Forms;

namespace LORREVEX.Framework.Options
{
  /// <summary>
  /// Enthält die gemeinsamen Optionen aller Ein- und Ausgänge
  /// </summary>
  public interface IChannelOptionsCommonIO
  {
    /// <summary>
    /// Kommentar zum Kanal
    /// </summary>
    string Comment { get; set; }

    /// <summary>
    /// Kanal aktiviert
    /// </summary>
    bool Enabled { get; set; }

    /// <summary>
    /// Standardname des Kanals
    /// </summary>
    string DefaultName { get; set; }

    /// <summary>
    /// Kanalindex
    /// </summary>
    int ChannelIndex { get; set; }
  }

  /// <summary>
  /// Enthält alle Optionen, die für jeden analogen Eingang konfiguriert werden können
  /// </summary>
  public interface IChannelOptionsAnalogInput: IChannelOptionsCommonIO
  {
    /// <summary>
    /// Konstant Stromquelle angeschlossen
    /// </summary>
    /// <remarks>
    /// Für 4…20mA Eingänge
    /// </remarks>
    bool ConstantCurrentMode { get; set; }
    /// <summary>
    /// Nachkommastellen der anzuzeigenden Werte
    /// </summary>
    int DecimalPlaces { get; set; }
    /// <summary>
    /// Kanäle können mit einem anderen Format angezeigt und deren Werte dann in den gewünschten Typ konvertiert werden
    /// </summary>
    /// <remarks>
    /// Bsp.: Es werden 12 Bit Messwerte beim Auslesen vom Instrument erwartet. Allerdings soll der Wert
    /// für den Benutzer als Integer von 0..4095 dargestellt werden.
    /// 
    /// </remarks>
    string Format { get; set; }
    /// <summary>
    /// Verstärkung
    /// </summary>
    double Gain { get;set; }
    /// <summary>
    /// Maximal erreichbarer Wert
    /// </summary>
    double Maximum { get;set; }

    /// <summary>
    /// Minimal erreichbarer Wert
    /// </summary>
    double Minimum { get;set; }

    /// <summary>
    /// Offset das nach der Verstärkung dazu addiert wird
    /// </summary>
    double Offset { get;set; }

    /// <summary>
    /// Einheit, z.B.: V, mV, A, mA, °C oder Prozent
    /// </summary>
    string Unit { get; set; }

    /// <summary>
    /// Breite des Bedienelements mit der Kanaleinheit
    /// </summary>
    int UnitPanelWidth { get; set; }

    /// <summary>
    /// Kanaleinheit anzeigen
    /// </summary>
    bool UnitVisible { get; set; }

    /// <summary>
    /// Höhe des Bedienelements mit dem Kanalwert
    /// </summary>
    int ValueTextBoxHeight { get; set; }
  }
}
