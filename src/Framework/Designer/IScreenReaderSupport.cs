namespace LORREVEX.Framework.Designer
{
  /// <summary>
  /// Support for reading a screen.
  /// </summary>
  public interface IScreenReaderSupport
  {
    /// <summary>
    /// The interface pairs BeginRead with EndRead; implementations define what happens between the
    /// two calls.
    /// </summary>
    void BeginRead();

    void EndRead();
  }
}
