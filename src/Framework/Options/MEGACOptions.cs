using System.Drawing.Design;
using System.ComponentModel.Design;

namespace LORREVEX.Framework.Options
{
  /// <summary>
  /// Testmodus
  /// </summary>
  [global::System.Runtime.InteropServices.ComVisible( true )]
  public enum TestMode
  {
    /// <summary>
    /// Tester läuft automatisch im Simulationstakt
    /// </summary>
    Automatic,
    /// <summary>
    /// Jeder Testerschritt muss manuell bestätigt werden
    /// </summary>
    StepByStep,
    /// <summary>
    /// Die Testerdatei läuft unabhängig vom Simulationsprozess
    /// </summary>
    None,
  }

  /// <summary>
  /// Signalsteuerung
  /// </summary>
  [global::System.Runtime.InteropServices.ComVisible(true)]
  public enum TraceLevel
  {
    /// <summary>
    /// Verhält sich wie ein Liniendrucker. Ausgabe erfolgt sofort.
    /// </summary>
    Streaming,
    /// <summary>
    /// Es wird gesammelt was zwischen zwei Tastaturabfragen auflaufen dann in Zeilen geschrieben.
    /// </summary>
    /// <remarks>
    /// Die Zeilenlänge, die vor dem Überlauf min. noch verstreichen muss ist einstellbar.
    /// </remarks>
    Cyclic,
    /// <summary>
    /// Es wird gesammelt was am Simulationsende ankommt und dann erst in Zeilen gespeichert.
    /// </summary>
    Normal,
    /// <summary>
    /// Das Signal ist in der Tabelle nicht vorhanden.
    /// </summary>
    None
  }

  /// <summary>
  /// UserLevel wie im Simulator
  /// </summary>
  [global::System.Runtime.InteropServices.ComVisible(true)]
  public enum UserLevel
  {
    /// <summary>
    /// Geringste Benutzerrechte (kaum sichtbare Optionen)
    /// </summary>
    Operator,
    /// <summary>
    /// Geringe Benutzerrechte (eingeschränkt sichtbare Optionen)
    /// </summary>
    Master,
    /// <summary>
    /// Höhere Benutzerrechte (fast alle Optionen)
    /// </summary>
    Service,
    /// <summary>
    /// Höchste Benutzerrechte (alle Optionen, kann nur vom QMMC- User vergeben werden)
    /// </summary>
    Administrator,
    /// <summary>
    /// Selbstermächtigung durch Usereingabe von LORREVEX
    /// </summary>
    /// <remarks>
    /// Zugriff auf alle Funktionen
    /// </remarks>
    LORREVEX,
    /// <summary>
    /// Selbstermächtigung durch Usereingabe vom Softwarehersteller
    /// </summary>
    /// <remarks>
    /// Zugriff auf alle Funktionen + Zugriff auf Softwareoptionen
    /// </remarks>
    Developer
  }
}
