// The example program does the host's part: it starts the stand-in host with the JewelKit plug-in
// (headless UI, a new millimetre document, the plug-in and its commands) and runs each line read
// from standard input, until the input ends.
using Rhino.StandIn;

internal static class Program
{
    private static void Main()
    {
        Host.Start(typeof(JewelKit.JewelKitPlugin).Assembly);
        Host.Run();
    }
}
