/*
 * Builds a Release from the entry assembly's product attribute, version and file timestamp, and
 * formats it as one line.
 */
using System;
using System.IO;
using System.Reflection;

namespace TORBETOR.Utility
{
    /// <summary>
    /// Product name, version and build date of the running program, read from the entry assembly.
    /// </summary>
    public class Release
    {
        public string ProductName { get; private set; }
        public Version Version { get; private set; }
        public DateTimeOffset Date { get; private set; }

        public static Release GetCurrent()
        {
            // GetEntryAssembly is null when the process was not started from a managed executable;
            // the assembly that called GetCurrent is used instead.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            return new Release
            {
                ProductName = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name,
                Version = assembly.GetName().Version,
                Date = new DateTimeOffset(File.GetLastWriteTimeUtc(assembly.Location), TimeSpan.Zero)
            };
        }

        public override string ToString()
        {
            return $"{ProductName} {Version} ({Date:yyyy-MM-dd HH:mm:ss} UTC)";
        }
    }
}
