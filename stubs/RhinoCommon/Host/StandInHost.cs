// Stand-in for the CAD host's API (RhinoCommon): the host's own part, which the example program and the tests drive.
using System;
using System.Linq;
using System.Reflection;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino.StandIn
{
    /// <summary>Starts a session (headless UI, a new millimetre document, the plug-in) and reads command lines.</summary>
    public static class Host
    {
        /// <summary>
        /// Sets up the headless Eto platform, makes a new document the active one, loads the
        /// plug-in class of the assembly (creates it and calls OnLoad) and registers every command
        /// class of the assembly by its English name. Each call gives a fresh document; the
        /// registry is shared, and a command of the same name replaces the earlier one.
        /// </summary>
        public static RhinoDoc Start(Assembly plugInAssembly)
        {
            HeadlessPlatform.Init();
            var doc = new RhinoDoc();
            RhinoDoc.ActiveDoc = doc;

            var types = plugInAssembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToArray();
            var plugInType = types.FirstOrDefault(t => typeof(PlugIn).IsAssignableFrom(t));
            if (plugInType != null)
            {
                var plugIn = (PlugIn)Activator.CreateInstance(plugInType);
                string error = string.Empty;
                if (plugIn.Load(ref error) != LoadReturnCode.Success)
                {
                    RhinoApp.WriteLine($"{plugInType.Name} did not load: {error}");
                    return doc;
                }
            }

            foreach (var type in types.Where(t => typeof(Command).IsAssignableFrom(t)))
            {
                Command.Register((Command)Activator.CreateInstance(type));
            }
            return doc;
        }

        /// <summary>
        /// One input line: a command name (with or without "_") runs the command; anything else
        /// goes to the text screen (show, click N, set N VALUE); otherwise "Unknown command: …".
        /// </summary>
        public static void Execute(string line)
        {
            if (string.IsNullOrWhiteSpace(line) || RhinoApp.TryRunCommand(line, out _)) return;
            if (!TextScreen.TryHandle(line)) RhinoApp.WriteLine($"Unknown command: {line.Trim()}");
        }

        /// <summary>Executes every non-empty input line until the input ends.</summary>
        public static void Run()
        {
            string line;
            while ((line = RhinoApp.ReadLine()) != null)
            {
                if (line.Trim().Length > 0) Execute(line);
            }
        }
    }
}
