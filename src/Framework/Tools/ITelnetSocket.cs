using System;
using System.Net.Sockets;

namespace LORREVEX.Framework.Tools
{
  #region Interface

  /// <summary>
  /// Telnet Interface
  /// </summary>
  public interface ITelnetSocket
  {
    /// <summary>
    /// Überprüft ob die Verbindung noch besteht.
    /// </summary>
    bool Connected {get;}

    /// <summary>
    /// Anzahl der zur Verfügung stehenden Bytes an Daten
    /// </summary>
    int BytesAvailable {get;}

    /// <summary>
    /// Verbindung zum TCP/IP Client aufbauen
    /// </summary>
    /// <param name="host">IP Adresse</param>
    /// <param name="portToUse">Port Nummer</param>
    void Connect(string host, string portToUse);
    
    /// <summary>
    /// Telnet Verbindung terminieren
    /// </summary>
    void Close();
    
    /// <summary>
    /// Daten senden
    /// </summary>
    /// <param name="buffer">Buffer</param>
    void Send(byte[] buffer);
    
    /// <summary>
    /// Daten empfangen
    /// </summary>
    /// <param name="buffer">Buffer</param>
    /// <returns></returns>
    int Receive(byte[] buffer);
  }
  #endregion
}
