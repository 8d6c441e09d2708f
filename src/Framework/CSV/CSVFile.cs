using System;
using System.Windows.Forms;

namespace LORREVEX.Framework.CSV
{
  /// <summary>
  /// Action if a field is missing during parsing.
  /// </summary>
  public enum MissingFieldAction
  {
    /// <summary>
    /// Throw error.
    /// </summary>
    ParseError,
    /// <summary>
    /// Replace data by empty string.
    /// </summary>
    ReplaceByEmpty,
    /// <summary>
    /// Replace data by null.
    /// </summary>
    ReplaceByNull
  }

  /// <summary>
  /// Action if a parsing error occurs.
  /// </summary>
  public enum ParseErrorAction
  {
    /// <summary>
    /// Raise the MalformedLine-event.
    /// </summary>
    RaiseEvent,
    /// <summary>
    /// Continue reading at next line.
    /// </summary>
    AdvanceToNextLine,
    /// <summary>
    /// Throw exception.
    /// </summary>
    ThrowException
  }

  /// <summary>
  /// Trim operations on read values.
  /// </summary>
  [Flags]
  public enum ValueTrimmingOptions
  {
    /// <summary>
    /// None trims nothing and is the default. All is UnquotedOnly | QuotedOnly (1 | 2 = 3), so a
    /// check for either bit also matches All.
    /// </summary>
    None = 0,
    UnquotedOnly = 1,
    QuotedOnly = 2,
    All = 3
  }
}
