// Stand-in for the TreeListView control and its TreeListViewEx editing extension, written from their callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace System.Windows.Forms
{
    public enum TreeListViewExpandMethod { EntireItemDbleClic, ItemOnlyDbleClic, None }

    public delegate void TreeListViewSubItemEventHandler(object sender, TreeListViewSubItemEventArgs e);

    public class TreeListViewSubItemEventArgs : EventArgs
    {
        public TreeListViewSubItemEventArgs(TreeListViewItem item, ListViewItem.ListViewSubItem subItem, int columnIndex)
        {
            Item = item;
            SubItem = subItem;
            ColumnIndex = columnIndex;
        }

        public TreeListViewItem Item { get; private set; }
        public ListViewItem.ListViewSubItem SubItem { get; private set; }
        public int ColumnIndex { get; private set; }
    }

    /// <summary>A row of the tree; its children are in Items.</summary>
    public class TreeListViewItem : ListViewItem
    {
        internal TreeListView Tree; // set on root rows only

        public TreeListViewItem(string text) : base(text)
        {
            Items = new TreeListViewItemCollection(null, this);
        }

        public TreeListViewItemCollection Items { get; private set; }
        public TreeListViewItem Parent { get; internal set; }
        public bool IsExpanded { get; internal set; }

        internal TreeListView OwnerTree
        {
            get { return Parent != null ? Parent.OwnerTree : Tree; }
        }

        public void Expand() { SetExpanded(true); }

        public void Collapse() { SetExpanded(false); }

        private void SetExpanded(bool value)
        {
            if (IsExpanded == value) return;
            IsExpanded = value;
            OwnerTree?.Rebuild();
        }
    }

    /// <summary>Children of a row, or the root rows of a tree.</summary>
    public class TreeListViewItemCollection : IEnumerable<TreeListViewItem>
    {
        private readonly List<TreeListViewItem> list = new List<TreeListViewItem>();
        private readonly TreeListView tree;
        private readonly TreeListViewItem parent;

        internal TreeListViewItemCollection(TreeListView tree, TreeListViewItem parent)
        {
            this.tree = tree;
            this.parent = parent;
        }

        public int Count { get { return list.Count; } }

        public TreeListViewItem this[int index] { get { return list[index]; } }

        public TreeListViewItem Add(TreeListViewItem item)
        {
            item.Parent = parent;
            item.Tree = tree;
            list.Add(item);
            (tree ?? parent.OwnerTree)?.Rebuild();
            return item;
        }

        public IEnumerator<TreeListViewItem> GetEnumerator() { return list.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }

        /// <summary>Orders siblings by the text of one column; SortOrder.None keeps insertion order.</summary>
        public class TreeListViewItemCollectionComparer : IComparer
        {
            public int Column { get; set; }
            public SortOrder SortOrder { get; set; }

            public int Compare(object x, object y)
            {
                if (SortOrder == SortOrder.None) return 0;
                int result = string.Compare(CellText(x as ListViewItem), CellText(y as ListViewItem), StringComparison.CurrentCulture);
                return SortOrder == SortOrder.Descending ? -result : result;
            }

            private string CellText(ListViewItem item)
            {
                return item != null && Column >= 0 && Column < item.SubItems.Count ? item.SubItems[Column].Text : "";
            }
        }
    }

    /// <summary>Snapshot of the selected rows.</summary>
    public class TreeListViewSelectedItemCollection : IEnumerable<TreeListViewItem>
    {
        private readonly List<TreeListViewItem> list;

        internal TreeListViewSelectedItemCollection(List<TreeListViewItem> list) { this.list = list; }

        public int Count { get { return list.Count; } }

        public TreeListViewItem this[int index] { get { return list[index]; } }

        public IEnumerator<TreeListViewItem> GetEnumerator() { return list.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }

    /// <summary>
    /// A details ListView whose rows form a tree. The base Items always hold exactly the visible
    /// rows in depth-first order; they are rebuilt whenever the tree changes.
    /// </summary>
    public class TreeListView : ListView
    {
        private readonly TreeListViewItemCollection items;

        public TreeListView()
        {
            items = new TreeListViewItemCollection(this, null);
            Comparer = new TreeListViewItemCollection.TreeListViewItemCollectionComparer();
            ExpandMethod = TreeListViewExpandMethod.EntireItemDbleClic;
            View = View.Details;
            FullRowSelect = true;
        }

        public new TreeListViewItemCollection Items { get { return items; } }
        public TreeListViewItemCollection.TreeListViewItemCollectionComparer Comparer { get; set; }
        public TreeListViewExpandMethod ExpandMethod { get; set; }

        public new TreeListViewSelectedItemCollection SelectedItems
        {
            get { return new TreeListViewSelectedItemCollection(Selected().OfType<TreeListViewItem>().ToList()); }
        }

        public void ExpandAll()
        {
            ExpandAll(items);
            Rebuild();
        }

        private static void ExpandAll(TreeListViewItemCollection children)
        {
            foreach (TreeListViewItem item in children)
            {
                item.IsExpanded = true;
                ExpandAll(item.Items);
            }
        }

        /// <summary>Refills the base Items with the visible rows, keeping selection and scroll.</summary>
        internal virtual void Rebuild()
        {
            var selected = Selected().ToList();
            ListViewItem top = base.Items.Count > 0 && IsHandleCreated ? TopItem : null;
            var rows = new List<ListViewItem>();
            AddVisible(items, 0, rows);
            BeginUpdate();
            base.Items.Clear();
            base.Items.AddRange(rows.ToArray());
            foreach (ListViewItem item in selected)
                if (rows.Contains(item)) item.Selected = true;
            EndUpdate();
            if (top != null && rows.Contains(top)) TopItem = top;
        }

        // Read from the rows: Mono's SelectedItems stays empty until the handle exists.
        private IEnumerable<ListViewItem> Selected()
        {
            return base.Items.Cast<ListViewItem>().Where(i => i.Selected);
        }

        private void AddVisible(TreeListViewItemCollection children, int depth, List<ListViewItem> rows)
        {
            IEnumerable<TreeListViewItem> ordered = children;
            if (Comparer != null && Comparer.SortOrder != SortOrder.None)
                ordered = children.OrderBy(i => i, Collections.Generic.Comparer<TreeListViewItem>.Create(Comparer.Compare));
            foreach (TreeListViewItem item in ordered)
            {
                item.IndentCount = depth;
                rows.Add(item);
                if (item.IsExpanded) AddVisible(item.Items, depth + 1, rows);
            }
        }

        /// <summary>
        /// Double-clicking is the only way to expand or collapse a row in this stub, since no
        /// plus/minus glyphs are drawn; TreeListView draws plus/minus boxes beside rows that have
        /// children.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var item = GetItemAt(e.X, e.Y) as TreeListViewItem;
            if (item == null || e.Button != MouseButtons.Left || ExpandMethod == TreeListViewExpandMethod.None) return;
            if (ExpandMethod == TreeListViewExpandMethod.ItemOnlyDbleClic && item.GetSubItemAt(e.X, e.Y) != item.SubItems[0]) return;
            if (item.IsExpanded) item.Collapse(); else item.Expand();
        }
    }
}

namespace TORTAVIA.NetView.Controls
{
    /// <summary>TreeListView that reports cell clicks and edits a cell with an outside editor control.</summary>
    public class TreeListViewEx : TreeListView
    {
        private Control editor;
        private ListViewItem.ListViewSubItem editSubItem;

        public event TreeListViewSubItemEventHandler SubItemClicked;

        /// <summary>Raises SubItemClicked for a left click on a cell, once the row is selected.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var item = GetItemAt(e.X, e.Y) as TreeListViewItem;
            ListViewItem.ListViewSubItem subItem = item == null ? null : item.GetSubItemAt(e.X, e.Y);
            if (e.Button != MouseButtons.Left || subItem == null) return;
            if (!item.Selected) item.Selected = true;
            SubItemClicked?.Invoke(this, new TreeListViewSubItemEventArgs(item, subItem, item.SubItems.IndexOf(subItem)));
        }

        /// <summary>
        /// Places editor (a control beside the list) over the cell and shows it; its text is
        /// written back on commit (selection committed, Enter, leaving it), Escape cancels.
        /// </summary>
        public void StartEditing(Control editor, TreeListViewItem item, ListViewItem.ListViewSubItem subItem)
        {
            EndEditing(true);
            int column = item.SubItems.IndexOf(subItem);
            if (column < 0 || column >= Columns.Count) return;
            Rectangle row = item.Bounds;
            int left = row.Left;
            foreach (ColumnHeader header in Columns)
                if (header.DisplayIndex < Columns[column].DisplayIndex) left += header.Width;
            Rectangle cell = new Rectangle(left, row.Top, Columns[column].Width, row.Height);
            if (editor.Parent != null && editor.Parent != this)
                cell.Location = editor.Parent.PointToClient(PointToScreen(cell.Location));
            editor.Bounds = cell;
            this.editor = editor;
            editSubItem = subItem;
            editor.PreviewKeyDown += Editor_PreviewKeyDown;
            editor.KeyDown += Editor_KeyDown;
            editor.Leave += Editor_Leave;
            var combo = editor as ComboBox;
            if (combo != null) combo.SelectionChangeCommitted += Editor_Committed;
            editor.Visible = true;
            editor.BringToFront();
            editor.Focus();
        }

        internal override void Rebuild()
        {
            EndEditing(true); // rows may move
            base.Rebuild();
        }

        /// <summary>Ends the current edit, writing the editor's text into the cell if commit.</summary>
        private void EndEditing(bool commit)
        {
            Control control = editor;
            if (control == null) return;
            editor = null;
            control.PreviewKeyDown -= Editor_PreviewKeyDown;
            control.KeyDown -= Editor_KeyDown;
            control.Leave -= Editor_Leave;
            var combo = control as ComboBox;
            if (combo != null) combo.SelectionChangeCommitted -= Editor_Committed;
            if (commit)
                editSubItem.Text = combo != null && combo.SelectedIndex >= 0 ? combo.GetItemText(combo.SelectedItem) : control.Text;
            bool hadFocus = control.ContainsFocus;
            control.Visible = false;
            if (hadFocus) Focus();
        }

        private void Editor_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape) e.IsInputKey = true; // not the form's Accept/Cancel buttons
        }

        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter && e.KeyCode != Keys.Escape) return;
            e.Handled = e.SuppressKeyPress = true;
            EndEditing(e.KeyCode == Keys.Enter);
        }

        private void Editor_Leave(object sender, EventArgs e) { EndEditing(true); }

        private void Editor_Committed(object sender, EventArgs e) { EndEditing(true); }
    }
}
