using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Sage.Common.Amendability;

namespace ScreenHost
{
    /// <summary>
    /// One screen as the host builds it: a form with a button panel holding the save button, the
    /// named lists, grids and other controls an amendment looks up, and the objects bound to it.
    /// </summary>
    public class Screen
    {
        public readonly Form Form;
        public readonly FlowLayoutPanel Panel;
        private readonly FlowLayoutPanel body;
        public AmendableForm Amendable;
        public object Amendment;

        /// <summary>What the screen does once the amendment is on it: shows its record in its fields.</summary>
        public Action Load = () => { };

        /// <summary>What the screen does on save; by default it saves each bound object.</summary>
        public Action Save;

        public Screen(string title)
        {
            Form = new Form { Text = title, Width = 760, Height = 420 };
            body = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            Panel = new FlowLayoutPanel { Name = "buttonPanel", Dock = DockStyle.Bottom, Height = 40 };
            Form.Controls.Add(body);
            Form.Controls.Add(Panel);
            Amendable = new AmendableForm(Form);
            Save = () => { foreach (var o in Amendable.BoundObjects.OfType<Sage.ObjectStore.PersistentObject>()) o.Update(); };
            SaveButton("saveButton", "Save");
        }

        /// <summary>A button that saves the screen, then raises EndSave.</summary>
        public void SaveButton(string name, string text)
        {
            Add<Button>(Panel, name, text).Click += (s, e) => { Save(); Amendable.RaiseEndSave(true); };
        }

        /// <summary>Binds the screen's objects; the first is its record.</summary>
        public void Bind(params object[] objects)
        {
            Amendable.BoundObjects.Clear();
            Amendable.BoundObjects.AddRange(objects);
        }

        public T Add<T>(Control parent, string name, string text = "") where T : Control, new()
        {
            var c = new T { Name = name, Text = text };
            (parent ?? body).Controls.Add(c);
            return c;
        }

        /// <summary>A list or grid of the rows, showing the named properties of each.</summary>
        public T Rows<T>(Control parent, string name, IEnumerable rows, params string[] columns) where T : Sage.StandIn.RowList, new()
        {
            T list = Add<T>(parent, name);
            list.Width = 720;
            list.Height = 140;
            foreach (string c in columns) list.Columns.Add(c, 130);
            Fill(list, rows);
            return list;
        }

        /// <summary>Shows the rows in a list in place of those it had.</summary>
        public void Fill(Sage.StandIn.RowList list, IEnumerable rows)
        {
            ((ListView)list).Items.Clear();
            foreach (object row in rows)
                list.Items.Add(row, list.Columns.Cast<ColumnHeader>().Select(c => Convert.ToString(row.GetType().GetProperty(c.Text).GetValue(row, null))).ToArray());
        }

        public TabControl Tabs(string name, params string[] pages)
        {
            var tabs = Add<Sage.Common.Controls.TabControl>(null, name);
            tabs.Width = 730;
            tabs.Height = 180;
            foreach (string p in pages) tabs.TabPages.Add(new Sage.Common.Controls.TabPage(p));
            return tabs;
        }

        public T Find<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).First();
        }
    }
}
