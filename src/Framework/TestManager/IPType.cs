/*
 * Value kinds with explicit codes: none, string, real, and vectors of reals or strings.
 */
using System;
using System.Xml.Serialization;
using LORREVEX.Framework.Tools;

namespace LORREVEX.Framework.TestManager
{
  public enum IPType : int
  {
    Void = 0,
    String = 1,
    Real = 2,
    RealVector = 3,
    StringVector = 4,
  }
}
