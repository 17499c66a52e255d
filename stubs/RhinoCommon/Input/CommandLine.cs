// Stand-in for the CAD host's API (RhinoCommon): the prompt-and-answer helper the Get* classes share.
using System;
using System.Globalization;
using Rhino.Commands;

namespace Rhino.Input
{
    /// <summary>Prints a prompt and reads one answer line through RhinoApp.</summary>
    internal static class CommandLine
    {
        /// <summary>
        /// Prints "prompt:" and reads a line, trimmed. Null means cancel: the word Cancel (any
        /// case) or the end of input.
        /// </summary>
        internal static string Ask(string prompt)
        {
            RhinoApp.WriteLine(prompt.TrimEnd(' ', '.', ':') + ":");
            var line = RhinoApp.ReadLine()?.Trim();
            return string.Equals(line, "Cancel", StringComparison.OrdinalIgnoreCase) ? null : line;
        }

        /// <summary>The result of an empty answer: Nothing where accepted, else the default, else Cancel.</summary>
        internal static Result Empty(bool hasDefault, bool acceptNothing) =>
            acceptNothing ? Result.Nothing : hasDefault ? Result.Success : Result.Cancel;

        internal static string Format(double value) => value.ToString("0.######", CultureInfo.InvariantCulture);

        /// <summary>
        /// Asks for a number until one within the limits is given (a strict limit excludes its own
        /// value). On Success the value holds the answer; an empty answer gives Empty(…).
        /// </summary>
        internal static Result AskNumber(string prompt, bool hasDefault, bool acceptNothing, ref double value,
            double lower, bool lowerStrict, double upper, bool upperStrict)
        {
            string shown = hasDefault ? $"{prompt} <{Format(value)}>" : prompt;
            while (true)
            {
                var line = Ask(shown);
                if (line == null) return Result.Cancel;
                if (line.Length == 0) return Empty(hasDefault, acceptNothing);
                if (!double.TryParse(line, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) || !double.IsFinite(number))
                {
                    RhinoApp.WriteLine($"'{line}' is not a number.");
                    continue;
                }
                if (lowerStrict ? number <= lower : number < lower)
                {
                    RhinoApp.WriteLine($"Number must be {(lowerStrict ? "greater than" : "at least")} {Format(lower)}.");
                    continue;
                }
                if (upperStrict ? number >= upper : number > upper)
                {
                    RhinoApp.WriteLine($"Number must be {(upperStrict ? "less than" : "at most")} {Format(upper)}.");
                    continue;
                }
                value = number;
                return Result.Success;
            }
        }
    }
}
