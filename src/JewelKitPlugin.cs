/*
 * Plugin entry class that keeps a static reference to itself and, on load, registers the JewelKit
 * panel under PanelId, the same id that JewelKitPanelCommand later passes to OpenPanel.
 */
using System;
using JewelKit.Commands;
using Rhino.Commands;
using Rhino;
using Rhino.PlugIns;
using Rhino.UI;

namespace JewelKit
{
    public class JewelKitPlugin : Rhino.PlugIns.PlugIn
    {
        public JewelKitPlugin()
        {
            // Instance is assigned in the constructor, before OnLoad runs, so it is already set by
            // the time the panel is registered.
            Instance = this;
        }

        public static JewelKitPlugin Instance { get; private set; }

        /// <summary>The stable panel id, derived from JewelKitPanelControl.</summary>
        public static Guid PanelId => typeof(JewelKitPanelControl).GUID;

        protected override LoadReturnCode OnLoad(ref string errorMessage)
        {
            Rhino.UI.Panels.RegisterPanel(this, typeof(JewelKitPanelControl), "JewelKit", null);
            RhinoApp.WriteLine($"JewelKit loaded. PanelId = {PanelId}");
            return LoadReturnCode.Success;
        }
    }
}
