namespace LORREVEX.Framework.WinFormsUI.Docking
{
  /// <summary>
  /// DeserializeDockContent handler that provides an IDockContent instance corressponds to a specified persist string.
  /// </summary>
  /// <param name="persistString">Persist string</param>
  /// <returns>the IDockContent instance for the persist string</returns>
  public delegate IDockContent DeserializeDockContent(string persistString);
}
