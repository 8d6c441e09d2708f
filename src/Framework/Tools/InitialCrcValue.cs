namespace LORREVEX.Framework.Tools
{
  /// <summary>
  /// InitialCrcValue contains the initial value for the CRC calculation
  /// </summary>
  public enum InitialCrcValue { Zeros, NonZero1 = 0xffff, NonZero2 = 0x1D0F }
}
