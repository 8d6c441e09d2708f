namespace LORREVEX.Framework.IPStepAnalyze
{
  /// <summary>
  /// Delegate called when code should be formated.
  /// </summary>
  public delegate string FormatCodeDelegate(IpStepNode node, string code);
}
