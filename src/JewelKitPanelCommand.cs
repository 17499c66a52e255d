using System;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace JewelKit
{
    /// <summary>
    /// Opens the JewelKit dockbar panel via Rhino's panel registry.
    ///
    /// PanelId is the single source of truth: it is derived from
    /// JewelKitPanelControl.GUID, so the registration call in
    /// JewelKitPlugin.OnLoad and this command can never disagree.
    /// </summary>
    public class JewelKitPanelCommand : Command
    {
        /// <summary>
        /// This is the name typed at the command line to open the panel.
        /// </summary>
        public override string EnglishName => "JewelKitPanel";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            Guid panelGuid = JewelKitPlugin.PanelId;
            // Type GUIDs are not normally empty, so this guard is a defensive stop before
            // OpenPanel is handed a meaningless id.
            if (panelGuid == Guid.Empty)
            {
                RhinoApp.WriteLine("JewelKit: panel id is empty.");
                return Result.Failure;
            }

            // Registered via Rhino.UI.Panels in JewelKitPlugin.OnLoad; this opens that dockbar.
            Rhino.UI.Panels.OpenPanel(panelGuid);
            return Result.Success;
        }
    }
}
