// Stand-in for the BinaryComponents.SuperList list control, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BinaryComponents.SuperList.Sections
{
    /// <summary>Placeholder; the stand-in has no customisable sections.</summary>
    public class SectionFactory
    {
    }
}

namespace BinaryComponents.SuperList
{
    public delegate object ColumnItemValueAccessor(object item);
    public delegate int ColumnItemComparer(object x, object y);

    /// <summary>A list column: a caption, a width and a way to read a cell value from an item.</summary>
    public class Column
    {
        public enum MoveToGroupBehaviour { Move, Disallow }

        private readonly ColumnItemValueAccessor accessor;
        private string caption;
        private int width;
        internal ColumnHeader Header;

        public Column(string name, string caption, int width, ColumnItemValueAccessor accessor)
        {
            Name = name;
            this.caption = caption;
            this.width = width;
            this.accessor = accessor;
        }

        public string Name { get; }
        public ColumnItemComparer Comparitor { get; set; }
        public MoveToGroupBehaviour MoveBehaviour { get; set; } = MoveToGroupBehaviour.Move;

        public string Caption
        {
            get => caption;
            set { caption = value; if (HeaderAlive) Header.Text = value; }
        }

        public int Width
        {
            get => width;
            set { width = value; if (HeaderAlive) Header.Width = value; }
        }

        private bool HeaderAlive => Header?.ListView != null && !Header.ListView.IsDisposed;

        // Takes the width the user gave the header, without writing back to it.
        internal void TakeWidth(int value) => width = value;

        // Cell text of an item; an accessor that throws gives an empty cell.
        internal string TextOf(object item)
        {
            try { return accessor?.Invoke(item)?.ToString() ?? ""; }
            catch (Exception) { return ""; }
        }
    }

    /// <summary>A plain row (one item, no group) or a group header (its column and all its items).</summary>
    public class RowIdentifier
    {
        internal RowIdentifier(object[] items, Column columnGroup)
        {
            Items = items;
            ColumnGroup = columnGroup;
        }

        public object[] Items { get; }
        public Column ColumnGroup { get; }
    }

    /// <summary>The items shown by a ListControl, in insertion order.</summary>
    public class ItemList
    {
        private readonly ListControl owner;
        private IComparer objectComparer;
        internal readonly List<object> List = new List<object>();

        internal ItemList(ListControl owner) => this.owner = owner;

        public int Count => List.Count;

        public IComparer ObjectComparer
        {
            get => objectComparer;
            set { objectComparer = value; owner.Rebuild(); }
        }

        public void Clear()
        {
            List.Clear();
            owner.Rebuild();
        }

        public void AddRange(IEnumerable items)
        {
            List.AddRange((items ?? throw new ArgumentNullException(nameof(items))).Cast<object>());
            owner.Rebuild();
        }
    }

    /// <summary>The columns of a ListControl, plus the columns it groups by.</summary>
    public class ColumnList
    {
        private readonly ListControl owner;
        internal readonly List<Column> List = new List<Column>();

        internal ColumnList(ListControl owner)
        {
            this.owner = owner;
            GroupedItems = new GroupedColumnList(owner);
        }

        public GroupedColumnList GroupedItems { get; }
        public int Count => List.Count;
        public Column this[int index] => List[index];

        public void Add(Column column)
        {
            List.Add(column ?? throw new ArgumentNullException(nameof(column)));
            owner.AddHeader(column);
        }
    }

    /// <summary>The grouping levels, outermost first.</summary>
    public class GroupedColumnList
    {
        private readonly ListControl owner;
        internal readonly List<Column> List = new List<Column>();

        internal GroupedColumnList(ListControl owner) => this.owner = owner;

        public int Count => List.Count;

        public void Clear()
        {
            List.Clear();
            owner.Rebuild();
        }

        public void Add(Column column)
        {
            List.Add(column ?? throw new ArgumentNullException(nameof(column)));
            owner.Rebuild();
        }
    }

    /// <summary>The selected rows in row order; each access reads the current selection.</summary>
    public class SelectedItemList : IEnumerable
    {
        private readonly ListControl owner;

        internal SelectedItemList(ListControl owner) => this.owner = owner;

        public int Count => owner.SelectedRows().Count;
        public RowIdentifier this[int index] => owner.SelectedRows()[index];
        public IEnumerator GetEnumerator() => owner.SelectedRows().GetEnumerator();
    }

    /// <summary>Items in columns, with sorting and grouping, shown in a details ListView (Controls[0]).</summary>
    public class ListControl : UserControl
    {
        private readonly ListView view;
        private object focusedItem;
        private Column sortColumn;
        private bool sortDescending;

        public ListControl()
        {
            Items = new ItemList(this);
            Columns = new ColumnList(this);
            SelectedItems = new SelectedItemList(this);
            view = new ListView { View = View.Details, FullRowSelect = true, HideSelection = false, Dock = DockStyle.Fill };
            view.ColumnClick += (sender, e) => SortBy(Columns[e.Column]);
            view.ColumnWidthChanged += (sender, e) =>
            {
                if (e.ColumnIndex < Columns.Count && e.ColumnIndex < view.Columns.Count)
                    Columns[e.ColumnIndex].TakeWidth(view.Columns[e.ColumnIndex].Width);
            };
            view.DoubleClick += (sender, e) => OnDoubleClick(e);
            Controls.Add(view);
        }

        public ItemList Items { get; }
        public ColumnList Columns { get; }
        public SelectedItemList SelectedItems { get; }
        /// <summary>
        /// The value is only stored and never read, so nothing changes on screen; SuperList shows
        /// its customise section above the list when this is true.
        /// </summary>
        public bool ShowCustomizeSection { get; set; }
        /// <summary>
        /// The factory is only stored and never used, because the rows are built directly in
        /// Rebuild; SuperList uses its section factory to create the sections it draws.
        /// </summary>
        public Sections.SectionFactory SectionFactory { get; set; }

        public bool ShowHeaderSection
        {
            get => view.HeaderStyle != ColumnHeaderStyle.None;
            set => view.HeaderStyle = value ? ColumnHeaderStyle.Clickable : ColumnHeaderStyle.None;
        }

        public bool MultiSelect
        {
            get => view.MultiSelect;
            set => view.MultiSelect = value;
        }

        /// <summary>The item of the focused or first selected plain row, else the last value set.</summary>
        public object FocusedItem
        {
            get
            {
                if (view.IsDisposed) return focusedItem;
                ListViewItem focused = view.FocusedItem;
                RowIdentifier row = focused != null && focused.Selected ? (RowIdentifier)focused.Tag : null;
                if (row == null || row.ColumnGroup != null)
                    row = SelectedRows().FirstOrDefault(r => r.ColumnGroup == null);
                return row != null ? row.Items[0] : focusedItem;
            }
            set
            {
                focusedItem = value;
                if (view.IsDisposed) return;
                ListViewItem target = null;
                view.BeginUpdate();
                foreach (ListViewItem lvi in view.Items)
                {
                    RowIdentifier row = (RowIdentifier)lvi.Tag;
                    string[] texts = RowTexts(row);
                    for (int i = 0; i < texts.Length && i < lvi.SubItems.Count; i++)
                        lvi.SubItems[i].Text = texts[i];
                    lvi.Selected = target == null && value != null && row.ColumnGroup == null && Equals(row.Items[0], value);
                    if (lvi.Selected) target = lvi;
                }
                view.EndUpdate();
                if (target == null) return;
                target.Focused = true;
                target.EnsureVisible();
            }
        }

        /// <summary>Writes a "column, Name, Width" line per column and a "group, Name" line per grouping level.</summary>
        public void SerializeState(TextWriter writer)
        {
            foreach (Column column in Columns.List)
                writer.WriteLine("column\t{0}\t{1}", column.Name, column.Width);
            foreach (Column column in Columns.GroupedItems.List)
                writer.WriteLine("group\t{0}", column.Name);
        }

        /// <summary>Reads what SerializeState wrote; names of columns that do not exist are ignored.</summary>
        public void DeSerializeState(TextReader reader)
        {
            List<Column> groups = new List<Column>();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string[] parts = line.Split('\t');
                Column column = parts.Length < 2 ? null : Columns.List.FirstOrDefault(c => c.Name == parts[1]);
                if (column == null) continue;
                if (parts[0] == "column" && parts.Length > 2 && int.TryParse(parts[2], out int width))
                    column.Width = width;
                else if (parts[0] == "group")
                    groups.Add(column);
            }
            Columns.GroupedItems.List.Clear();
            Columns.GroupedItems.List.AddRange(groups);
            Rebuild();
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            view.ContextMenuStrip = ContextMenuStrip;
            base.OnContextMenuStripChanged(e);
        }

        internal void AddHeader(Column column)
        {
            column.Header = view.Columns.Add(column.Caption, column.Width);
            Rebuild();
        }

        // Read from the items: Mono's ListView.SelectedItems stays empty until the handle exists.
        internal List<RowIdentifier> SelectedRows() =>
            view.Items.Cast<ListViewItem>().Where(i => i.Selected).Select(i => (RowIdentifier)i.Tag).ToList();

        // Recreates all rows from Items, the sort and the grouping levels.
        internal void Rebuild()
        {
            if (view.IsDisposed) return;
            List<ListViewItem> rows = new List<ListViewItem>();
            AddRows(OrderedItems(), 0, rows);
            view.BeginUpdate();
            view.Items.Clear();
            view.Items.AddRange(rows.ToArray());
            view.EndUpdate();
        }

        private void SortBy(Column column)
        {
            sortDescending = column == sortColumn && !sortDescending;
            sortColumn = column;
            Rebuild();
        }

        // Insertion order, stable-sorted by ObjectComparer, then by the sort column.
        // A comparer that throws leaves insertion order.
        private List<object> OrderedItems()
        {
            IEnumerable<object> items = Items.List;
            Column column = sortColumn;
            try
            {
                if (Items.ObjectComparer != null)
                    items = items.OrderBy(o => o, Comparer<object>.Create(Items.ObjectComparer.Compare));
                if (column != null)
                {
                    Comparison<object> compare = column.Comparitor != null
                        ? new Comparison<object>(column.Comparitor)
                        : (x, y) => string.Compare(column.TextOf(x), column.TextOf(y), StringComparison.CurrentCulture);
                    items = items.OrderBy(o => o, Comparer<object>.Create(sortDescending ? (x, y) => compare(y, x) : compare));
                }
                return items.ToList();
            }
            catch (Exception)
            {
                return new List<object>(Items.List);
            }
        }

        // A header row per distinct value of this level (in order of first item), then the level below.
        private void AddRows(List<object> items, int level, List<ListViewItem> rows)
        {
            if (level == Columns.GroupedItems.List.Count)
            {
                rows.AddRange(items.Select(item => NewRow(new RowIdentifier(new[] { item }, null))));
                return;
            }
            Column column = Columns.GroupedItems.List[level];
            foreach (IGrouping<string, object> group in items.GroupBy(o => column.TextOf(o)))
            {
                List<object> members = group.ToList();
                // A group header row here is just a shaded row and cannot be collapsed, so all of
                // its members always follow it; SuperList lets the user expand and collapse each
                // group.
                rows.Add(NewRow(new RowIdentifier(members.ToArray(), column)));
                AddRows(members, level + 1, rows);
            }
        }

        private ListViewItem NewRow(RowIdentifier row)
        {
            ListViewItem lvi = new ListViewItem(RowTexts(row)) { Tag = row };
            if (row.ColumnGroup != null) lvi.BackColor = SystemColors.ControlLight;
            return lvi;
        }

        // One text per column; a group header shows "Caption: value (count)" in its first cell.
        private string[] RowTexts(RowIdentifier row)
        {
            string[] texts = Enumerable.Repeat("", Math.Max(1, Columns.Count)).ToArray();
            if (row.ColumnGroup == null)
            {
                for (int i = 0; i < Columns.Count; i++)
                    texts[i] = Columns[i].TextOf(row.Items[0]);
            }
            else
            {
                Column column = row.ColumnGroup;
                texts[0] = string.Format("{0}: {1} ({2})", column.Caption, column.TextOf(row.Items[0]), row.Items.Length);
            }
            return texts;
        }
    }
}
