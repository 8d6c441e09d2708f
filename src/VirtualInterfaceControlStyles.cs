namespace LORREVEX
{
  /// <summary>
  /// Styles of the controls bound to a virtual interface.
  /// </summary>
  public enum VirtualInterfaceControlStyles
  {
    /// <summary>
    /// Values are explicit, so reordering the members keeps their numbers.
    /// </summary>
    TextBox = 0,
    Button = 1,
    AnalogInput = 2,
    AnalogOutput = 3,
    DigitalInput = 4,
    DigitalOutput = 5
  }
}
