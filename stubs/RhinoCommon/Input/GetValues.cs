// Stand-in for the CAD host's API (RhinoCommon): command-line gets for a number, a string and an option.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;

namespace Rhino.Input.Custom
{
    /// <summary>Asks for a number, e.g. "Ring inner diameter in mm &lt;16.9&gt;:".</summary>
    public class GetNumber
    {
        private string _prompt = "Number";
        private bool _hasDefault;
        private double _number;
        private double _lower = double.NegativeInfinity, _upper = double.PositiveInfinity;
        private bool _lowerStrict, _upperStrict;
        private Result _result = Result.Cancel;

        public void SetCommandPrompt(string prompt) => _prompt = prompt;

        public void SetDefaultNumber(double defaultNumber)
        {
            _number = defaultNumber;
            _hasDefault = true;
        }

        /// <summary>Numbers below the limit are refused; with strictlyGreaterThan the limit itself is too.</summary>
        public void SetLowerLimit(double lowerLimit, bool strictlyGreaterThan)
        {
            _lower = lowerLimit;
            _lowerStrict = strictlyGreaterThan;
        }

        /// <summary>Numbers above the limit are refused; with strictlyLessThan the limit itself is too.</summary>
        public void SetUpperLimit(double upperLimit, bool strictlyLessThan)
        {
            _upper = upperLimit;
            _upperStrict = strictlyLessThan;
        }

        public GetResult Get()
        {
            _result = CommandLine.AskNumber(_prompt, _hasDefault, false, ref _number, _lower, _lowerStrict, _upper, _upperStrict);
            return _result == Result.Success ? GetResult.Number : GetResult.Cancel;
        }

        public Result CommandResult() => _result;

        public double Number() => _number;
    }

    /// <summary>Asks for a line of free text.</summary>
    public class GetString
    {
        private string _prompt = "String";
        private bool _acceptNothing;
        private string _string;
        private Result _result = Result.Cancel;

        public void SetCommandPrompt(string prompt) => _prompt = prompt;

        /// <summary>With true, an empty answer gives Nothing (CommandResult() is Result.Nothing).</summary>
        public void AcceptNothing(bool enable) => _acceptNothing = enable;

        public GetResult Get()
        {
            _string = null;
            var line = CommandLine.Ask(_prompt);
            if (line == null) _result = Result.Cancel;
            else if (line.Length == 0) _result = CommandLine.Empty(false, _acceptNothing);
            else
            {
                _string = line;
                _result = Result.Success;
            }
            return _result == Result.Success ? GetResult.String : _result == Result.Nothing ? GetResult.Nothing : GetResult.Cancel;
        }

        public Result CommandResult() => _result;

        public string StringResult() => _string;
    }

    /// <summary>One option of a GetOption.</summary>
    public class CommandLineOption
    {
        internal CommandLineOption(int index, string englishName)
        {
            Index = index;
            EnglishName = englishName;
        }

        /// <summary>The value AddOption returned: 0, 1, 2 … in the order added.</summary>
        public int Index { get; }

        public string EnglishName { get; }
    }

    /// <summary>Asks for one of its options by name (any case), e.g. "Choose type ( A  B ):".</summary>
    public class GetOption
    {
        private readonly List<CommandLineOption> _options = new List<CommandLineOption>();
        private string _prompt = "Choose an option";
        private CommandLineOption _option;
        private Result _result = Result.Cancel;

        public void SetCommandPrompt(string prompt) => _prompt = prompt;

        /// <summary>Adds an option; returns its index, the value Option().Index gives when it is chosen.</summary>
        public int AddOption(string englishOption)
        {
            _options.Add(new CommandLineOption(_options.Count, englishOption));
            return _options.Count - 1;
        }

        /// <summary>An empty answer or Cancel cancels; an unknown word is refused and asked again.</summary>
        public GetResult Get()
        {
            _option = null;
            string shown = $"{_prompt} ( {string.Join("  ", _options.Select(o => o.EnglishName))} )";
            while (true)
            {
                var line = CommandLine.Ask(shown);
                if (string.IsNullOrEmpty(line))
                {
                    _result = Result.Cancel;
                    return GetResult.Cancel;
                }
                _option = _options.FirstOrDefault(o => string.Equals(o.EnglishName, line, StringComparison.OrdinalIgnoreCase));
                if (_option != null)
                {
                    _result = Result.Success;
                    return GetResult.Option;
                }
                RhinoApp.WriteLine($"Unknown option: {line}");
            }
        }

        public Result CommandResult() => _result;

        /// <summary>The chosen option, or null.</summary>
        public CommandLineOption Option() => _option;
    }
}
