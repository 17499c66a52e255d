// Stand-in for the CAD host's API (RhinoCommon): command results.
namespace Rhino.Commands
{
    public enum Result
    {
        Success = 0,
        Cancel = 1,
        Nothing = 2,
        Failure = 3,
    }
}
