using System.Collections.Generic;

namespace Src.CSharpUtils.Fsm
{
}

/// <summary>
/// Keeps the discount log lines that the debug menu lists.
/// </summary>
public static class DebugMenuDiscounts
{
    private static readonly List<string> lines = new List<string>();

    public static void Log(string message)
    {
        lines.Add(message);
    }
}
