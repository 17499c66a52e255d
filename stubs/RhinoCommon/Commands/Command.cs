// Stand-in for the CAD host's API (RhinoCommon): the command base class, its style attribute and the command registry.
using System;
using System.Collections.Generic;

namespace Rhino.Commands
{
    [Flags]
    public enum Style
    {
        None = 0,
        ScriptRunner = 2,
    }

    public enum RunMode
    {
        Interactive = 0,
        Scripted = 1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CommandStyleAttribute : Attribute
    {
        public CommandStyleAttribute(Style styles) { Styles = styles; }

        public Style Styles { get; }
    }

    /// <summary>A command typed by its English name; the host registers one instance per class.</summary>
    public abstract class Command
    {
        private static readonly Dictionary<string, Command> Registry =
            new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

        public abstract string EnglishName { get; }

        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);

        /// <summary>Registers the command under its English name, replacing any earlier one.</summary>
        internal static void Register(Command command) => Registry[command.EnglishName] = command;

        /// <summary>The command with this English name (any case), or null.</summary>
        internal static Command Find(string englishName) =>
            Registry.TryGetValue(englishName, out var command) ? command : null;

        internal Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}
