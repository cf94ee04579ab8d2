// Stand-in for the accounting host's API (Sage.Common.Amendability, Sage.Common.UI): the form and
// control wrappers that the host hands to a screen amendment. They wrap real Windows Forms controls,
// so an amendment really adds and wires buttons. Not the host's code.
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;

namespace Sage.Common.Amendability
{
    public delegate void EndSaveHandler(bool saved);

    /// <summary>A screen as an amendment sees it: its named controls, bound objects and events.</summary>
    public class AmendableForm
    {
        private readonly Form form;

        /// <summary>Wraps the host's form; boundObjects are what the screen edits or shows.</summary>
        public AmendableForm(Form form, params object[] boundObjects)
        {
            this.form = form;
            BoundObjects = new ArrayList(boundObjects);
        }

        public ArrayList BoundObjects { get; private set; }

        public event EndSaveHandler EndSave;
        public event Sage.Common.UI.NewBusinessObjectSelectedHandler NewBusinessObjectSelected;

        /// <summary>The control of that name anywhere on the form, or null.</summary>
        public AmendableControl FindControlByName(string name)
        {
            Control c = form.Controls.Find(name, true).FirstOrDefault();
            return c == null ? null : new AmendableControl(c);
        }

        /// <summary>Raised by the host after the screen has saved.</summary>
        public void RaiseEndSave(bool saved)
        {
            if (EndSave != null) EndSave(saved);
        }

        /// <summary>Raised by the host when the screen shows another record; it becomes the first bound object.</summary>
        public void RaiseNewBusinessObjectSelected(object businessObject)
        {
            BoundObjects[0] = businessObject;
            if (NewBusinessObjectSelected != null) NewBusinessObjectSelected(new Sage.Common.UI.NewBusinessObjectSelectedEventArgs(businessObject));
        }
    }

    /// <summary>One control of a screen; Controls adds new controls into it by type name.</summary>
    public class AmendableControl
    {
        internal AmendableControl(Control control) { UnderlyingControl = control; Controls = new AmendableControls(control); }

        public Control UnderlyingControl { get; private set; }
        public AmendableControls Controls { get; private set; }

        public event EventHandler Click
        {
            add { UnderlyingControl.Click += value; }
            remove { UnderlyingControl.Click -= value; }
        }
    }

    public class AmendableControls
    {
        private readonly Control owner;
        internal AmendableControls(Control owner) { this.owner = owner; }

        public int Count { get { return owner.Controls.Count; } }
        public AmendableControl this[int index] { get { return new AmendableControl(owner.Controls[index]); } }

        /// <summary>Creates a control of the named stand-in type (e.g. "Sage.Common.Controls.Button") and returns its index.</summary>
        public int Add(string typeName, string name)
        {
            Type type = typeof(AmendableControls).Assembly.GetType(typeName, true);
            var control = (Control)Activator.CreateInstance(type);
            control.Name = name;
            owner.Controls.Add(control);
            return owner.Controls.GetChildIndex(control);
        }
    }
}

namespace Sage.Common.UI
{
    public delegate void NewBusinessObjectSelectedHandler(NewBusinessObjectSelectedEventArgs e);

    public class NewBusinessObjectSelectedEventArgs : EventArgs
    {
        public NewBusinessObjectSelectedEventArgs(object businessObject) { BusinessObject = businessObject; }
        public object BusinessObject { get; private set; }
    }
}
