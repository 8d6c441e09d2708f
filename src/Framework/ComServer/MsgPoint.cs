namespace LORREVEX.Framework.ComServer
{
  /// <summary>
  /// Screen point of a window message (the native POINT structure).
  /// </summary>
  public struct MsgPoint
  {
    public int x;
    public int y;
  }
}
