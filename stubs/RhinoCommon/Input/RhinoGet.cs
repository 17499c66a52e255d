// Stand-in for the CAD host's API (RhinoCommon): one-call command-line prompts and the get results.
using System;
using Rhino.Commands;

namespace Rhino.Input
{
    public enum GetResult
    {
        NoResult = 0,
        Cancel = 1,
        Nothing = 2,
        Option = 3,
        Number = 4,
        Object = 5,
        String = 6,
    }

    public static class RhinoGet
    {
        /// <summary>Asks for a number; an empty answer keeps the value (or gives Nothing when acceptNothing).</summary>
        public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber) =>
            CommandLine.AskNumber(prompt, true, acceptNothing, ref outputNumber,
                double.NegativeInfinity, false, double.PositiveInfinity, false);

        /// <summary>As above, refusing numbers outside lowerLimit..upperLimit (inclusive).</summary>
        public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber, double lowerLimit, double upperLimit) =>
            CommandLine.AskNumber(prompt, true, acceptNothing, ref outputNumber, lowerLimit, false, upperLimit, false);

        /// <summary>
        /// Asks for the off or on word (any case), e.g. "prompt &lt;No&gt; ( No  Yes ):"; an empty
        /// answer keeps the value (or gives Nothing when acceptNothing).
        /// </summary>
        public static Result GetBool(string prompt, bool acceptNothing, string offPrompt, string onPrompt, ref bool boolValue)
        {
            string shown = $"{prompt} <{(boolValue ? onPrompt : offPrompt)}> ( {offPrompt}  {onPrompt} )";
            while (true)
            {
                var line = CommandLine.Ask(shown);
                if (line == null) return Result.Cancel;
                if (line.Length == 0) return CommandLine.Empty(true, acceptNothing);
                if (string.Equals(line, onPrompt, StringComparison.OrdinalIgnoreCase)) boolValue = true;
                else if (string.Equals(line, offPrompt, StringComparison.OrdinalIgnoreCase)) boolValue = false;
                else
                {
                    RhinoApp.WriteLine($"Please answer {offPrompt} or {onPrompt}.");
                    continue;
                }
                return Result.Success;
            }
        }
    }
}
