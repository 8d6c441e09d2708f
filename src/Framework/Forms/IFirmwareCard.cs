/*
 * Declares a card contract: one Send call that takes a trace level, message lines, ack options and
 * extra bytes and returns lines, plus read-only line options, a logger and a trace.
 */
using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Forms
{
  /// <summary>
  /// Interface to a firmware card.
  /// </summary>
  public interface IFirmwareCard
  {
    string[] Send(TraceLevel traceLevel, string[] sendMessage, string comment, bool ack, int ackLen, bool clearBeforeSend, bool checkConnectBeforeSend, byte[] addData);

    LineOptions LineOptions { get; }

    LORREVEX.Framework.Logger.Logger Logger { get; }

    Trace Trace { get; }
  }
}
