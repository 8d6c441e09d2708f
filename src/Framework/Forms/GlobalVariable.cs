namespace LORREVEX.Framework.Forms
{
  public delegate void GlobalVariableChangedEventHandler(object sender, GlobalVariableChangedEventArgs e);

  /// <summary>
  /// Types of a global variable.
  /// </summary>
  public enum GlobalVariableType
  {
    /// <summary>
    /// Unknown is 0, the value held by a variable whose type has not been set.
    /// </summary>
    Unknown = 0,
    Real = 1,
    String = 2,
    Vector = 3,
    StringVector = 4
  }
}
