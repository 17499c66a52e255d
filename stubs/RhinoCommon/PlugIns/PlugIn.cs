// Stand-in for the CAD host's API (RhinoCommon): the plug-in base class and its load result.
namespace Rhino.PlugIns
{
    public enum LoadReturnCode
    {
        Success = 1,
        ErrorShowDialog = 0,
        ErrorNoDialog = -1,
    }

    /// <summary>The plug-in's entry class; the host creates one and calls OnLoad.</summary>
    public abstract class PlugIn
    {
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        /// <summary>The host's hook into OnLoad.</summary>
        internal LoadReturnCode Load(ref string errorMessage) => OnLoad(ref errorMessage);
    }
}
