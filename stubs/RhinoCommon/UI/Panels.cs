// Stand-in for the CAD host's API: dock panels, message boxes and the main window (Rhino.UI).
using System;
using System.Collections.Generic;
using Rhino.PlugIns;
using Rhino.StandIn;

namespace Rhino.UI
{
    /// <summary>Dock panels: a registered panel type is created once, on first open, and shown on the text screen.</summary>
    public static class Panels
    {
        private static readonly Dictionary<Guid, (Type Type, string Caption)> Registered = new Dictionary<Guid, (Type, string)>();
        private static readonly Dictionary<Guid, Eto.Forms.Control> Created = new Dictionary<Guid, Eto.Forms.Control>();

        /// <summary>Records the panel type under its type GUID; the icon is not used.</summary>
        public static void RegisterPanel(PlugIn plugIn, Type panelType, string caption, object icon)
        {
            Registered[panelType.GUID] = (panelType, caption);
        }

        public static void OpenPanel(Guid panelId)
        {
            if (!Registered.TryGetValue(panelId, out var panel))
            {
                RhinoApp.WriteLine($"No panel is registered with id {panelId}.");
                return;
            }
            HeadlessPlatform.Init();
            if (!Created.TryGetValue(panelId, out var control))
                Created[panelId] = control = (Eto.Forms.Control)Activator.CreateInstance(panel.Type);
            TextScreen.ShowPanel(control, panel.Caption);
        }
    }

    public static class Dialogs
    {
        /// <summary>Prints the title and the message.</summary>
        public static void ShowMessage(string message, string title) => TextScreen.ShowMessage(title, message);
    }

    public static class RhinoEtoApp
    {
        private static Eto.Forms.Window mainWindow;

        /// <summary>A window that stands for the host's main window, the owner of modal dialogs.</summary>
        public static Eto.Forms.Window MainWindow
        {
            get
            {
                HeadlessPlatform.Init();
                return mainWindow ??= new Eto.Forms.Form { Title = "Main window" };
            }
        }
    }
}
