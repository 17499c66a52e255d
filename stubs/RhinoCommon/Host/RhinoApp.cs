// Stand-in for the CAD host's API (RhinoCommon): the command line. Lines are written to Out and
// read from In; both can be set, so a test scripts a whole command.
using System;
using System.IO;

namespace Rhino
{
    public static partial class RhinoApp
    {
        public static TextReader In { get; set; } = Console.In;

        public static TextWriter Out { get; set; } = Console.Out;

        public static void WriteLine(string message) => Out.WriteLine(message);

        /// <summary>One line of input, echoed when it comes from a file or pipe; null at the end of input.</summary>
        public static string ReadLine()
        {
            var line = In.ReadLine();
            if (line != null && Console.IsInputRedirected && ReferenceEquals(In, Console.In)) Out.WriteLine("> " + line);
            return line;
        }
    }
}
