// Stand-in for the CAD host's API: a headless Eto platform, one generic handler for every Eto widget.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Eto;
using Eto.Forms;

namespace Rhino.StandIn
{
    /// <summary>
    /// Starts Eto without a window system. No Eto platform package can be had, so every handler
    /// interface of the Eto assembly is served by <see cref="HeadlessHandler"/>.
    /// </summary>
    public static class HeadlessPlatform
    {
        private static readonly object Gate = new object();

        /// <summary>Creates the Eto application on the headless platform; later calls do nothing.</summary>
        public static void Init()
        {
            lock (Gate)
            {
                if (Application.Instance != null) return;
                var platform = new EtoPlatform();
                Platform.Initialize(platform);
                new Application(platform).UIThreadCheckMode = UIThreadCheckMode.None;
            }
        }

        private sealed class EtoPlatform : Platform
        {
            public EtoPlatform()
            {
                var handlerTypes = typeof(Platform).Assembly.GetExportedTypes()
                    .Where(t => t.IsInterface && t.Name.EndsWith("Handler") && !t.ContainsGenericParameters);
                foreach (var type in handlerTypes)
                {
                    var handlerType = type;
                    Add(handlerType, () => HeadlessHandler.Create(handlerType));
                }
            }

            public override string ID => "Headless";

            public override bool IsDesktop => true;
        }
    }

    /// <summary>
    /// The handler behind every widget. Property values are kept by name; setting SelectedIndex,
    /// Value, Checked or Text to a new value raises the widget's change event through its callback,
    /// as a native control would. Invoke and AsyncInvoke run at once; a dialog's ShowModal and
    /// Close and a message box go to the <see cref="TextScreen"/>.
    /// </summary>
    internal class HeadlessHandler : DispatchProxy
    {
        private static readonly HashSet<string> RaisesChanged = new HashSet<string> { "SelectedIndex", "Value", "Checked", "Text" };

        private static readonly Dictionary<string, object> Defaults = new Dictionary<string, object>
        {
            ["Enabled"] = true,
            ["Visible"] = true,
            ["SelectedIndex"] = -1,
            ["Checked"] = false,
            ["MinValue"] = double.MinValue,
            ["MaxValue"] = double.MaxValue,
            ["Increment"] = 1.0,
        };

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal static object Create(Type handlerType) => Create(handlerType, typeof(HeadlessHandler));

        private Widget Widget => Get("Widget", typeof(Widget)) as Widget;

        protected override object Invoke(MethodInfo method, object[] args)
        {
            string name = method.Name;
            if (name.StartsWith("get_") && args.Length == 0) return Get(name.Substring(4), method.ReturnType);
            if (name.StartsWith("set_") && args.Length == 1)
            {
                Set(name.Substring(4), args[0]);
                return null;
            }
            switch (name)
            {
                case "Invoke":
                case "AsyncInvoke":
                    ((Action)args[0])();
                    return null;
                case "ShowModal":
                    TextScreen.ShowModal((Dialog)Widget);
                    return null;
                case "Close":
                    TextScreen.CloseModal(Widget as Dialog);
                    return null;
                case "ShowDialog":
                    TextScreen.ShowMessage((string)Get("Caption", typeof(string)), (string)Get("Text", typeof(string)));
                    return DialogResult.Ok;
            }
            return DefaultOf(method.ReturnType);
        }

        private object Get(string name, Type type)
        {
            if (values.TryGetValue(name, out var value) && (value == null || type.IsInstanceOfType(value))) return value;
            if (name == "VisualControls") return (Widget as Container)?.Controls ?? Enumerable.Empty<Control>();
            if (Defaults.TryGetValue(name, out var standard) && type.IsInstanceOfType(standard)) return standard;
            return DefaultOf(type);
        }

        private void Set(string name, object value)
        {
            bool had = values.TryGetValue(name, out var old);
            if (!had && Defaults.TryGetValue(name, out var standard)) old = standard;
            values[name] = value;
            if (RaisesChanged.Contains(name) && !Equals(old, value)) RaiseChanged(name);
        }

        /// <summary>Calls On{name}Changed(widget, e) on the widget's callback, as Eto's native handlers do.</summary>
        private void RaiseChanged(string name)
        {
            var widget = Widget;
            if (widget == null) return;
            object callback = ((ICallbackSource)widget).Callback;
            var raise = callback?.GetType().GetMethods().FirstOrDefault(m => m.Name == "On" + name + "Changed"
                && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(widget));
            if (raise == null) return;
            try
            {
                raise.Invoke(callback, new object[] { widget, EventArgs.Empty });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static object DefaultOf(Type type) =>
            type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
