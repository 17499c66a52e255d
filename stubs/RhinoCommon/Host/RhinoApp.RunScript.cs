// Stand-in for the CAD host's API (RhinoCommon): running a command by name from a script or the command line.
using Rhino.Commands;

namespace Rhino
{
    public static partial class RhinoApp
    {
        /// <summary>
        /// Runs the command named by the script (its English name, with or without a leading "_")
        /// in the active document. False, with a message, when no such command is registered.
        /// </summary>
        public static bool RunScript(string script, bool echo)
        {
            if (echo) WriteLine(script);
            if (TryRunCommand(script, out _)) return true;
            WriteLine($"Unknown command: {script?.Trim()}");
            return false;
        }

        /// <summary>Runs the named command if one is registered; false otherwise.</summary>
        internal static bool TryRunCommand(string line, out Result result)
        {
            result = Result.Nothing;
            string name = line?.Trim() ?? string.Empty;
            if (name.StartsWith("_")) name = name.Substring(1);
            var command = name.Length > 0 ? Command.Find(name) : null;
            if (command == null) return false;
            result = command.Run(RhinoDoc.ActiveDoc, RunMode.Interactive);
            return true;
        }
    }
}
