// Stands in for Inv.Support.AssemblyHelper of the Inv framework: reading resources embedded in an assembly.
using System.IO;
using System.Reflection;

namespace Inv.Support
{
    public static class AssemblyHelper
    {
        // The text of the embedded resource whose name is Name or ends with "." + Name.
        public static string ExtractResourceString(Assembly Assembly, string Name)
        {
            var ResourceName = Assembly.GetManifestResourceNames().First(N => N == Name || N.EndsWith("." + Name, StringComparison.Ordinal));
            using var Reader = new StreamReader(Assembly.GetManifestResourceStream(ResourceName));
            return Reader.ReadToEnd();
        }
    }
}
