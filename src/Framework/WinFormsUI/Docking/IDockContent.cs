namespace LORREVEX.Framework.WinFormsUI.Docking
{
  /// <summary>
  /// IDockContent interface, let client classes provide their own implementation of main DockContent form.
  /// </summary>
  public interface IDockContent
  {
    #region IDockContent members
    /// <summary>
    /// Return Form object which implements this interface.
    /// </summary>
    DockContentHandler DockHandler { get; }
    #endregion
  }
}
