/*
 * Reads the embedded PathosVersion.txt resource once, trimmed, as the engine version text.
 */
using System;
using System.Reflection;

namespace Pathos
{
  public static class EngineVersion
  {
    static EngineVersion()
    {
      Text = Inv.Support.AssemblyHelper.ExtractResourceString(Assembly.GetExecutingAssembly(), "PathosVersion.txt").Trim();
    }

    public static string Text { get; }
  }
}
