using System.ComponentModel;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace LORREVEX.Framework.Options
{
  /// <summary>
  /// Interface für IO-Kartenoptionen
  /// </summary>
  /// <typeparam name="T">Optionen einer einzelnen Verbindung auf der E/A-Karte</typeparam>
  public interface IInOutCardBaseOptions<T>:INotifyPropertyChanged where T: IChannelOptionsCommonIO
  {
    /// <summary>
    /// Anzahl der Zeilen
    /// </summary>
    int RowsCount { get; set; }

    /// <summary>
    /// Anzahl der Bedienelemente in einem Block
    /// </summary>
    int BlockSize { get; set; }

    /// <summary>
    /// Abstand zwischen zwei Bedienelementen in einem Block
    /// </summary>
    int BlockSpace { get; set; }

    /// <summary>
    /// Zeigt Kanalindex im Bedienelement an
    /// </summary>
    /// <remarks>
    /// Falls die tatsächliche Kanalnummer aufgrund einer Initialisierung abweicht,
    /// so wird hier die ursprüngliche Nummer ausgegeben.
    /// </remarks>
    bool IndexVisible { get; set; }
    
    /// <summary>
    /// Auswahlfeld mit Kommentar anzeigen
    /// </summary>
    bool CommentVisible { get; set; }

    /// <summary>
    /// Kanal-Modus anzeigen
    /// </summary>
    bool ModeVisible { get; set; }

    /// <summary>
    /// Konfigurationsdaten für die einzelnen Kanäle
    /// </summary>
    T[] ChannelOptions { get; set; }

    /// <summary>
    /// Karte wird bei Modulstart ausgelesen
    /// </summary>
    bool AutoUpdateOnStartup { get; set; }
  }

  /// <summary>
  /// Optionen eines digitalen Eingangs
  /// </summary>
  public interface IChannelOptionsDigitalInput:IChannelOptionsCommonIO
  {
    /// <summary>
    /// Kanal-Inversion für die Eingabe
    /// </summary>
    bool InputInverted { get; set; }
  }

  /// <summary>
  /// Optionen eines digitalen Ausgangs
  /// </summary>
  public interface IChannelOptionsDigitalOutput:IChannelOptionsCommonIO
  {
    /// <summary>
    /// Kanal-Inversion für die Ausgabe
    /// </summary>
    bool Inverted { get; set; }
  }

  /// <summary>
  /// Optionen einer I2C-Verbindung
  /// </summary>
  public interface IChannelOptionsI2C:IChannelOptionsDigitalOutput,IChannelOptionsCommonIO,IChannelOptionsDigitalInput
  {
    /// <summary>
    /// Betriebsmodus der Verbindung
    /// </summary>
    int Mode { get; set; }
  }

  /// <summary>
  /// Optionen eines digitalen Ausgangs mit Sperr- und Inversionsfunktionen
  /// </summary>
  public interface IChannelOptionsLockableDigitalOutput:IChannelOptionsDigitalOutput,IChannelOptionsCommonIO
  {
    /// <summary>
    /// Bedingung für den Wechsel des Ausgangs von low nach high
    /// </summary>
    string LowToHighCondition { get; set; }

    /// <summary>
    /// Bedingung für den Wechsel des Ausgangs von high nach low
    /// </summary>
    string HighToLowCondition { get; set; }

    /// <summary>
    /// High2Low-Regelung aktiv
    /// </summary>
    bool HighToLowRuleEnabled { get; set; }

    /// <summary>
    /// Low2High-Regelung aktiv
    /// </summary>
    bool LowToHighRuleEnabled { get; set; }
  }

  /// <summary>
  /// Kartenparameter
  /// </summary>
  public interface ICardParameter
  {
    /// <summary>
    /// Name der Kanäle im Testrechner
    /// </summary>
    string DefaultName { get; set; }

    /// <summary>
    /// Name für die Kartenbeschreibung
    /// </summary>
    string CardName { get; set; }
  }
}
