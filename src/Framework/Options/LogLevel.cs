/*
 * Logging levels in declaration order, numbered from zero at ExtendedDebug.
 */
namespace LORREVEX.Framework.Options
{
  public enum LogLevel
  {
    ExtendedDebug,
    Debug,
    Trace,
    Info,
    Warning,
    ErrorTrace,
    CriticalWarning,
    Error
  }
}
