// Stand-in for the accounting host's API (Sage.Common.Controls, Sage.ObjectStore.Controls): the
// host's screen controls, here thin subclasses of the Windows Forms controls. Lists and grids carry
// the business object of each row as its DataSource. Not the host's code.
using System;
using System.Windows.Forms;

namespace Sage.StandIn
{
    /// <summary>A list of rows, each showing one business object (its DataSource).</summary>
    public class RowList : ListView
    {
        private RowItem focused;

        public RowList()
        {
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
            MultiSelect = false;
            Items = new RowItems(this);
        }

        public new RowItems Items { get; private set; }

        /// <summary>The row last chosen; before any, the first row (null when there are none).</summary>
        public new RowItem FocusedItem { get { return focused != null && focused.ListView == this ? focused : Items.Count > 0 ? Items[0] : null; } }

        /// <summary>What a user's click on a row does: the row gets the focus, then Click is raised.</summary>
        public void ClickRow(int index)
        {
            RowItem item = Items[index];
            item.Selected = true;
            focused = item;
            OnClick(EventArgs.Empty);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedItems.Count > 0) focused = SelectedItems[0] as RowItem;
            base.OnSelectedIndexChanged(e);
        }
    }

    public class RowItem : ListViewItem
    {
        public RowItem(object dataSource, string[] cells) : base(cells) { DataSource = dataSource; }
        public object DataSource { get; private set; }
    }

    public class RowItems
    {
        private readonly ListView list;
        internal RowItems(ListView list) { this.list = list; }

        public int Count { get { return list.Items.Count; } }
        public RowItem this[int index] { get { return (RowItem)list.Items[index]; } }

        /// <summary>Adds a row for dataSource showing the given cells.</summary>
        public RowItem Add(object dataSource, params string[] cells)
        {
            return (RowItem)list.Items.Add(new RowItem(dataSource, cells));
        }
    }
}

namespace Sage.Common.Controls
{
    public class Button : System.Windows.Forms.Button
    {
        public Button() { AutoSize = true; }
    }

    public class List : Sage.StandIn.RowList { }

    public class TabControl : System.Windows.Forms.TabControl { }

    public class TabPage : System.Windows.Forms.TabPage
    {
        public TabPage() { }
        public TabPage(string text) : base(text) { }
    }

    public class MaskedTextBox : System.Windows.Forms.MaskedTextBox { }
}

namespace Sage.ObjectStore.Controls
{
    public class List : Sage.StandIn.RowList { }

    public class Grid : Sage.StandIn.RowList { }

    public class DatePicker : DateTimePicker
    {
        public event EventHandler DateChanged;

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            if (DateChanged != null) DateChanged(this, e);
        }
    }
}
