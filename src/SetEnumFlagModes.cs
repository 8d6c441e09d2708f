/*
 * Enumerates two modes: ModeExclusive gets 0 and ModeCombineFlags gets 1 by default numbering.
 */
namespace LORREVEX
{
  public enum SetEnumFlagModes
  {
    ModeExclusive,
    ModeCombineFlags
  }
}
