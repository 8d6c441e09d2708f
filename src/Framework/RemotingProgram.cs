/*
 * Holds one process-wide Program reference in a static field that any code can read or replace.
 */
namespace LORREVEX.Framework
{
  public static class RemotingProgram
  {
    public static Program Program;

  }
}
