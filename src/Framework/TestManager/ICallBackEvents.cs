using System;
using System.Runtime.InteropServices;

namespace LORREVEX.Framework.TestManager
{
  /// <summary>
  /// Dieser Event Handler ist im LORREVEX erstellt und wird vom TestAsstManager genutzt um abhängig von bestimmten Events im LORREVEX zu reagieren. Der konkrete Typ
  /// und die Instanzen des Event Handlers sind erst im LORREVEX bekannt und müssen hier implementiert werden.
  /// </summary>
  [Guid("6012ceb0-c826-11dc-95ff-0800200c9a66")]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface ICallBackEvents
  {
    /// <summary>
    /// Wird ein Benutzerprogramm im Interpreter ausgeführt, so wird diese Funktion vom Testasstistenten aufgerufen.
    /// </summary>
    /// <param name="text">Anzuzeigender Text</param>
    [DispId(1)]
    void ExecuteInterpreterEvent(string text);

    /// <summary>
    /// Die P-Datei muss eine globale Variable gesetzt haben, entweder mit der Funktion SetVariable oder als Init-Kommando. Im Testassistenten werden globale Variablen vom LORREVEX veranlasst.
    /// </summary>
    /// <param name="name">Name der zu erstellenden Variablen</param>
    /// <param name="value">Neuer Wert</param>
    [DispId(2)]
    void SetGlobalVarEvent(string name, string value);
  }

}
