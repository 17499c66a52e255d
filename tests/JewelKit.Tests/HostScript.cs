using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace JewelKit.Tests
{
    /// <summary>
    /// Loads the plug-in into the stand-in host with a new document, as the example program does,
    /// and runs input lines through it: command names, their answers and text-screen lines.
    /// </summary>
    internal sealed class HostScript
    {
        private readonly StringWriter _out = new StringWriter();

        public HostScript()
        {
            RhinoApp.Out = _out;
            RhinoApp.In = new StringReader(string.Empty);
            Doc = Host.Start(typeof(JewelKitPlugin).Assembly);
        }

        public RhinoDoc Doc { get; }

        public string Output => _out.ToString();

        /// <summary>Runs the lines until they end and returns what they printed.</summary>
        public string Run(params string[] lines)
        {
            int start = _out.GetStringBuilder().Length;
            RhinoApp.In = new StringReader(string.Join("\n", lines) + "\n");
            Host.Run();
            return _out.ToString().Substring(start);
        }

        /// <summary>The number of the first text-screen item whose line holds the text.</summary>
        public static string Item(string text)
        {
            var line = TextScreen.Listing().Split('\n').First(l => l.Contains(text) && char.IsDigit(l.Trim()[0]));
            return line.Trim().Split(' ')[0];
        }

        /// <summary>The number of the first text-screen item below the header line that holds the text.</summary>
        public static string ItemAfter(string header)
        {
            var lines = TextScreen.Listing().Split('\n').SkipWhile(l => !l.Contains(header));
            return lines.First(l => l.Trim().Length > 0 && char.IsDigit(l.Trim()[0])).Trim().Split(' ')[0];
        }

        public RhinoObject[] OnLayer(string layer) => Doc.Objects.FindByLayer(layer) ?? Array.Empty<RhinoObject>();

        public RhinoObject Named(string name) => Doc.Objects.GetObjectList(new ObjectEnumeratorSettings()).Last(o => o.Attributes.Name == name);
    }
}
