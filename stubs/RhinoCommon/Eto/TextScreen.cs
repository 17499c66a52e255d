// Stand-in for the CAD host's API: the text screen, a numbered listing of the open panel or modal dialog.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Eto.Forms;

namespace Rhino.StandIn
{
    /// <summary>
    /// Shows the open panel, or the modal dialog while one is open, as numbered lines, and acts on
    /// them: <c>show</c>, <c>click N</c>, <c>set N VALUE</c>. Layout containers are walked through,
    /// group boxes appear as headers, labels are listed without a number, hidden controls are left out.
    /// </summary>
    public static class TextScreen
    {
        private sealed class Modal
        {
            public Dialog Dialog;
            public bool Closed;
        }

        private sealed class Entry
        {
            public Control Control;
            public string Header;
            public int Depth;
            public int Number;
        }

        private static readonly List<Modal> Modals = new List<Modal>();
        private static Control panel;
        private static string panelTitle;

        /// <summary>Runs a <c>show</c>, <c>click N</c> or <c>set N VALUE</c> line; false for any other line.</summary>
        public static bool TryHandle(string line)
        {
            var words = (line ?? "").Split(' ', 3, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (words.Length == 0) return false;
            string verb = words[0].ToLowerInvariant();
            if (verb == "show" && words.Length == 1)
            {
                RhinoApp.WriteLine(Listing());
                return true;
            }
            if (!(verb == "click" && words.Length == 2) && !(verb == "set" && words.Length == 3)) return false;

            if (Root == null)
            {
                RhinoApp.WriteLine("No panel or dialog is open.");
                return true;
            }
            var entries = Entries();
            int last = entries.Count(e => e.Number > 0);
            var entry = int.TryParse(words[1], out int number) ? entries.FirstOrDefault(e => e.Number == number && number > 0) : null;
            if (entry == null)
            {
                RhinoApp.WriteLine($"No item {words[1]}: the items are numbered 1 to {last}.");
                return true;
            }
            if (!entry.Control.Enabled)
            {
                RhinoApp.WriteLine($"Item {number} is disabled.");
                return true;
            }
            if (verb == "click")
                Click(entry);
            else
                Set(entry, words[2]);
            return true;
        }

        /// <summary>The screen as text: a title line, then one line per header or control.</summary>
        public static string Listing()
        {
            var root = Root;
            if (root == null) return "No panel or dialog is open.";
            string title = root == panel ? panelTitle + " (panel)" : ((Dialog)root).Title + " (dialog)";
            var lines = new List<string> { $"=== {title} ===" };
            lines.AddRange(Entries().Select(Format));
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>Makes the panel the screen's content and prints it.</summary>
        internal static void ShowPanel(Control control, string title)
        {
            panel = control;
            panelTitle = title;
            RhinoApp.WriteLine(Listing());
        }

        /// <summary>Shows the dialog and reads screen lines until it closes; the end of input closes it.</summary>
        internal static void ShowModal(Dialog dialog)
        {
            var modal = new Modal { Dialog = dialog };
            Modals.Add(modal);
            try
            {
                RhinoApp.WriteLine(Listing());
                while (!modal.Closed)
                {
                    string line = RhinoApp.ReadLine();
                    if (line == null)
                        dialog.Close();
                    else if (line.Trim().Length > 0 && !TryHandle(line))
                        RhinoApp.WriteLine($"The dialog '{dialog.Title}' is open: type show, click N or set N VALUE.");
                }
            }
            finally
            {
                Modals.Remove(modal);
            }
        }

        internal static void CloseModal(Dialog dialog)
        {
            foreach (var modal in Modals.Where(m => m.Dialog == dialog))
                modal.Closed = true;
        }

        internal static void ShowMessage(string title, string text) =>
            RhinoApp.WriteLine(string.IsNullOrEmpty(title) ? text : $"[{title}] {text}");

        private static Control Root => Modals.Count > 0 ? Modals[Modals.Count - 1].Dialog : panel;

        private static void Click(Entry entry)
        {
            if (entry.Control is Button button)
                button.PerformClick();
            else
                RhinoApp.WriteLine($"Item {entry.Number} is a {Kind(entry.Control)}, not a button.");
        }

        private static void Set(Entry entry, string value)
        {
            switch (entry.Control)
            {
                case ListControl list:
                    int index = FindItem(list, value);
                    if (index < 0)
                    {
                        RhinoApp.WriteLine($"Item {entry.Number} has no entry '{value}'.");
                        return;
                    }
                    list.SelectedIndex = index;
                    break;
                case NumericStepper stepper:
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                    {
                        RhinoApp.WriteLine($"Not a number: {value}");
                        return;
                    }
                    stepper.Value = Math.Clamp(number, stepper.MinValue, stepper.MaxValue);
                    break;
                case CheckBox check:
                    if (!bool.TryParse(value, out bool on))
                    {
                        RhinoApp.WriteLine($"Type true or false, not {value}.");
                        return;
                    }
                    check.Checked = on;
                    break;
                default:
                    RhinoApp.WriteLine($"Item {entry.Number} is a {Kind(entry.Control)}; it cannot be set.");
                    return;
            }
            RhinoApp.WriteLine(Format(entry));
        }

        /// <summary>An item's text (any case), else its index, else the one item that starts with the text.</summary>
        private static int FindItem(ListControl list, string value)
        {
            var texts = list.Items.Select(item => item.Text).ToList();
            int index = texts.FindIndex(t => string.Equals(t, value, StringComparison.OrdinalIgnoreCase));
            if (index >= 0) return index;
            if (int.TryParse(value, out index)) return index >= 0 && index < texts.Count ? index : -1;
            var starts = texts.Where(t => t.StartsWith(value, StringComparison.OrdinalIgnoreCase)).ToList();
            return starts.Count == 1 ? texts.IndexOf(starts[0]) : -1;
        }

        private static List<Entry> Entries()
        {
            var entries = new List<Entry>();
            if (Root is Container root)
            {
                foreach (var child in root.Controls)
                    Walk(child, 0, entries);
            }
            return entries;
        }

        private static void Walk(Control control, int depth, List<Entry> entries)
        {
            if (control == null || !control.Visible) return;
            if (control is GroupBox group)
            {
                entries.Add(new Entry { Header = group.Text?.Replace("&&", "&"), Depth = depth });
                Walk(group.Content, depth + 1, entries);
            }
            else if (control is Container container)
            {
                foreach (var child in container.Controls)
                    Walk(child, depth, entries);
            }
            else
            {
                int number = control is Label ? 0 : entries.Count(e => e.Number > 0) + 1;
                entries.Add(new Entry { Control = control, Depth = depth, Number = number });
            }
        }

        private static string Format(Entry entry)
        {
            string indent = new string(' ', 2 * entry.Depth);
            if (entry.Header != null) return $"     {indent}[{entry.Header}]";
            var control = entry.Control;
            var parts = new List<string>();
            if (control is TextControl text && !string.IsNullOrEmpty(text.Text)) parts.Add(text.Text);
            if (!string.IsNullOrEmpty(control.ToolTip)) parts.Add(control.ToolTip);
            if (control is Button { Image: not null }) parts.Add("[icon]");
            string line = string.Join(" — ", parts);
            string value = Value(control);
            if (value != null) line += (line.Length > 0 ? " " : "") + "= " + value;
            if (!control.Enabled) line += " (disabled)";
            string number = entry.Number > 0 ? entry.Number.ToString() : "";
            return $"{number,3}  {indent}{Kind(control),-9}{line}";
        }

        private static string Value(Control control)
        {
            switch (control)
            {
                case ListControl list:
                    int i = list.SelectedIndex;
                    return i >= 0 && i < list.Items.Count ? $"\"{list.Items[i].Text}\" #{i}" : "(none)";
                case NumericStepper stepper:
                    return stepper.Value.ToString("F" + stepper.DecimalPlaces, CultureInfo.InvariantCulture);
                case CheckBox check:
                    return check.Checked == true ? "true" : "false";
                default:
                    return null;
            }
        }

        private static string Kind(Control control)
        {
            switch (control)
            {
                case Button _: return "button";
                case ComboBox _: return "combo";
                case DropDown _: return "dropdown";
                case NumericStepper _: return "stepper";
                case CheckBox _: return "checkbox";
                case Label _: return "label";
                default: return control.GetType().Name.ToLowerInvariant();
            }
        }
    }
}
