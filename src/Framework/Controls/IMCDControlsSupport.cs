using LORREVEX.Framework.Options;

namespace LORREVEX.Framework.Controls
{
  /// <summary>
  /// Support for controls whose value is persisted.
  /// </summary>
  public interface IMCDControlsPersistValueSupport
  {
    bool Persistent { get; set; }

    /// <summary>
    /// Getter only, while Persistent can also be set.
    /// </summary>
    string PersistentProperty { get; }
  }

  /// <summary>
  /// Support for controls depending on the test mode.
  /// </summary>
  public interface IMCDControlsTestModeSupport
  {
    /// <summary>
    /// Each support interface pairs a current value with an allowed one of the same type.
    /// </summary>
    TestMode TestMode { get; set; }

    TestMode AllowedTestMode { get; set; }
  }

  /// <summary>
  /// Support for controls depending on the user level.
  /// </summary>
  public interface IMCDControlsUserLevelSupport
  {
    UserLevel UserLevel { get; set; }

    UserLevel AllowedUserLevel { get; set; }
  }

  /// <summary>
  /// Support for controls bound to the virtual interface.
  /// </summary>
  public interface IMCDControlsVirtualInterfaceSupport
  {
    /// <summary>
    /// Event has only a getter; the Set members and the two value properties can also be assigned.
    /// </summary>
    string Event { get; }

    string SetEvent { get; set; }

    string SetValue { get; set; }

    string SetString { get; set; }

    double DoubleValue { get; set; }

    string StringValue { get; set; }
  }

  /// <summary>
  /// Same signature as EventHandler but a distinct type, so neither delegate converts to the other
  /// implicitly.
  /// </summary>
  public delegate void LORREVEXButtonBarClickEventHandler(object sender, System.EventArgs e);
}
