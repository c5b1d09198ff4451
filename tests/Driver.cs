/*
 * Opens a MainForm with the current directory set to the test assembly's folder, reads its private
 * fields by reflection, and runs test actions while a 100 ms WinForms timer answers any other open
 * forms. Click and Select both go through Do, which stores the file answer in a field that the
 * timer's Answer handler reads. That handler fills Open and Save As dialogs and presses their
 * button, and records and closes every other form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace DoaEditor.Tests
{
    /// <summary>
    /// A shown MainForm whose private controls are read by name, and a timer that answers Mono's
    /// file dialogs (with the given file) and records and closes its message boxes while a click's
    /// modal loop runs.
    /// </summary>
    class Driver : IDisposable
    {
        public readonly MainForm Form;
        public readonly List<string> Messages = new List<string>();
        string file;

        public Driver()
        {
            // Lets relative paths, such as TestRom's "revdoaetable.tbl", resolve beside the test
            // assembly.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(Driver).Assembly.Location));
            Form = new MainForm();
            Form.Show();
        }

        public T Get<T>(string field)
        {
            // A field name not found on MainForm gives null here, so GetValue throws; a wrong T
            // throws on the cast.
            return (T)typeof(MainForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
        }

        /// <summary>
        /// Runs the action with the dialogs it opens answered; answer is the file for a file dialog.
        /// </summary>
        public void Do(Action action, string answer = null)
        {
            file = answer;
            // A WinForms timer only ticks while a message loop pumps, so Answer runs inside the
            // modal loop a click opens; disposing it stops ticks once the action returns.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += Answer;
                timer.Start();
                action();
            }
        }

        public void Click(string field, string answer = null)
        {
            var item = Get<object>(field);
            Do(() =>
            {
                // Any field other than a ToolStripItem or Button fails the Button cast.
                if (item is ToolStripItem)
                    ((ToolStripItem)item).PerformClick();
                else
                    ((Button)item).PerformClick();
            }, answer);
        }

        public Officer Select(string name)
        {
            var list = Get<ListBox>("offList");
            // First throws if no listed officer has that name; Do answers any dialog the selection
            // raises.
            Do(() => list.SelectedItem = list.Items.Cast<Officer>().First(o => o.Name == name));
            return (Officer)list.SelectedItem;
        }

        void Answer(object sender, EventArgs e)
        {
            // ToList snapshots the forms because closing one changes OpenForms during the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
            {
                if (f.Text == "Open" || f.Text == "Save As")
                {
                    var controls = All(f).ToList();
                    // The exact-type ComboBox check skips derived combo boxes, leaving the
                    // editable DropDown box as the file name field.
                    controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    controls.OfType<Button>().First(b => b.Text == (f.Text == "Open" ? "Open" : "Save")).PerformClick();
                }
                else
                {
                    // Recorded as "title: text", with the text read from the box's private
                    // msgbox_text field.
                    Messages.Add(f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                    f.Close();
                }
            }
        }

        static IEnumerable<Control> All(Control c)
        {
            // Pre-order and depth-first: each child comes before its own descendants, and c itself
            // is left out.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}
