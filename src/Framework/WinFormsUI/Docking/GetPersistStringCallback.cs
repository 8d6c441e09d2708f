namespace LORREVEX.Framework.WinFormsUI.Docking
{
  /// <summary>
  /// GetPersistStringCallback delegate that provides a persist string. 
  /// </summary>
  /// <returns>persist string</returns>
  public delegate string GetPersistStringCallback();
}
