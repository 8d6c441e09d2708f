using System.Windows.Forms;
using System;

namespace LORREVEX.Framework.DebuggerInterface
{
  /// <summary>
  /// Every member returns void, so a caller learns of failure only through exceptions. Attach takes
  /// the numeric id of the process.
  /// </summary>
  public interface IDebuggerRemoteHandler
  {
    /// <summary>
    /// Beendet den aktuell laufenden Debugger
    /// </summary>
    void EndDebugger();

    /// <summary>
    /// Zeigt den Debugger an
    /// </summary>
    void Show();

    /// <summary>
    /// Versteckt den Debugger
    /// </summary>
    void Hide();

    /// <summary>
    /// Gibt eine Nachricht im Debugger aus
    /// </summary>
    /// <param name="message">Die auszugebende Nachricht</param>
    void PrintDebugMessage(String message);

    /// <summary>
    /// Setzt den Code, der aktuell im Debugger benutzt werden soll
    /// </summary>
    /// <param name="code">Der neue Code</param>
    void SetCode(String code);

    /// <summary>
    /// Attachen des Debuggers an das Parent-Prozess
    /// </summary>
    /// <param name="processIdentifier">Die Id des Parent-Prozesses</param>
    void Attach(Int32 processIdentifier);
  }
}
