namespace LORREVEX
{
  /// <summary>
  /// Transitions of a binary state.
  /// </summary>
  public enum StateTransitions
  {
    /// <summary>
    /// Both is LowToHigh | HighToLow (1 | 2 = 3). Invalid 0 is the default of an unset value.
    /// </summary>
    Invalid = 0,
    LowToHigh = 1,
    HighToLow = 2,
    Both = 3
  }
}
