/*
 * Shows the alarm linkages of one device in a SuperList grid with eight columns, each reading its
 * text from an AlarmLinkage through a delegate. Setting AlarmDevice fills the grid from that
 * device's AlarmLinkagePropertyBag and subscribes to the bag's Updated event, which clears and
 * refills the grid on each change. Toolbar and context-menu commands call the public methods to
 * delete selected linkages (renumbering steps), edit one, or regroup rows. The column layout is
 * read from a per-user file during construction and written back by Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.IO;

using TORTAVIA.NetView.Module;
using TORTAVIA.NetView.Module.Entity;
using ICSharpCode.Core;

using ServerAlarmLinkageAddin.Src;

namespace ServerAlarmLinkageAddin
{
    public partial class LinkageView : UserControl, IDisposable
    {      
        /// <summary>
        /// The order matters: FileName must be set before InitSuperListControl, because its
        /// LoadView call reads the layout file. The columns must exist before InitializeComponent's
        /// listControl1 receives them and before InitText sets their captions.
        /// </summary>
        public LinkageView()
        {
            AlarmTypeColumn = new BinaryComponents.SuperList.Column("AlarmType",
                    "告警类型", 100, delegate(object item) { return ((AlarmLinkage)item).AlarmType.Name; });
            LinkageDeviceColumn = new BinaryComponents.SuperList.Column("LinkageDevice",
                    "联动设备", 100, delegate(object item) { return ((AlarmLinkage)item).LinkageDevice.Name; });
            // The linkage device is cast to EncoderChildrenDevice, and the text is the name of the
            // encoder that device belongs to.
            PUColumn = new BinaryComponents.SuperList.Column("PU", "所属PU", 100, 
                    delegate(object item) { return (((AlarmLinkage)item).LinkageDevice as EncoderChildrenDevice).EncoderDevice.Name; });
            OfficeColumn = new BinaryComponents.SuperList.Column("Office", "局站", 100,
                    delegate(object item) { return ((AlarmLinkage)item).LinkageDevice.ParentOffice.Name; });
            LinkageTypeColumn = new BinaryComponents.SuperList.Column("LinkageType", "联动类型", 100,
                    delegate(object item) { return ((AlarmLinkage)item).Name; });
            TriggerColumn = new BinaryComponents.SuperList.Column("Trigger", "触发事件", 100,
                    delegate(object item) { return ServerAlarmLinkageService.GetTriggerString(((AlarmLinkage)item).Trigger); });
            LinkageColumn = new BinaryComponents.SuperList.Column("Linkage", "联动", 110,
                    delegate(object item) { return ((AlarmLinkage)item).GetLinkageString(); });
            StepColumn = new BinaryComponents.SuperList.Column("Step", "执行步骤", 100,
                    delegate(object item) { return ((AlarmLinkage)item).Step.ToString(); });

            // Add-in tree paths from which CreateToolBars and CreateContextMenu build their
            // controls.
            ToolBarPath = "/Zxvnms/Workbench/ServerAlarmLinkage/LinkageView/ToolBars";
            ContextMenuPath = "/Zxvnms/Workbench/ServerAlarmLinkage/LinkageView/ContextMenu";
            m_Comparitor = new Comparitor();
            // Per-user layout file shared by LoadView and SaveView.
            FileName = FileUtility.Combine(
                ModuleManager.Instance.Context.User.PropertyService.ConfigDirectory, "SuperListConfig");

            this.InitializeComponent();

            ResourceService.LanguageChanged += new EventHandler(ResourceService_LanguageChanged);

            CreateToolBars();
            CreateContextMenu();
            InitSuperListControl();
            InitText();
        }

        /// <summary>
        /// Keeps the captions in step with the UI language. Dispose in the designer file removes
        /// this handler again.
        /// </summary>
        void ResourceService_LanguageChanged(object sender, EventArgs e)
        {
            InitText();
        }

        /// <summary>
        /// The Chinese captions passed to the Column constructors are replaced here by resource
        /// strings, both at startup and on each language change.
        /// </summary>
        private void InitText()
        {
            AlarmTypeColumn.Caption = ResourceService.GetString("ServerAlarmLinkageAddin.AlarmType");
            LinkageDeviceColumn.Caption = ResourceService.GetString("ServerAlarmLinkageAddin.LinkageDevice");
            PUColumn.Caption = ResourceService.GetString("ServerAlarmLinkageAddin.ParentEncoder");
            OfficeColumn.Caption = ResourceService.GetString("ServerAlarmLinkageAddin.ParentOffice");
            LinkageTypeColumn.Caption = ResourceService.GetString("ServerAlarmLinkageAddin.LinkageType");
            TriggerColumn.Caption = ResourceService.GetString("ServerAlarmLinkageAddin.TriggerEvent");
            LinkageColumn.Caption = ResourceService.GetString("ServerAlarmLinkageAddin.Linkage");
            StepColumn.Caption = ResourceService.GetString("ServerAlarmLinkageAddin.Step");
        }


        private void InitSuperListControl()
        {
            // Comparitor reports every pair as equal, so items get no default ordering of their
            // own.
            this.listControl1.Items.ObjectComparer = m_Comparitor;
            // Sorts by execution step, ascending. Steps 2 and 5 give 2 - 5 = -3, so the step-2
            // linkage comes first.
            StepColumn.Comparitor =  delegate(object x, object y) 
            { 
                int i = (x as AlarmLinkage).Step;
                int j = (y as AlarmLinkage).Step;
                return i-j;
            };
            // The order in which columns are added sets the indexes the Group methods and the
            // double-click handler rely on: 0 alarm type, 1 linkage type, 2 trigger.
            listControl1.Columns.Add(AlarmTypeColumn);
            listControl1.Columns.Add(LinkageTypeColumn);
            listControl1.Columns.Add(TriggerColumn);
            listControl1.Columns.Add(LinkageDeviceColumn);
            listControl1.Columns.Add(PUColumn);
            listControl1.Columns.Add(OfficeColumn);
            listControl1.Columns.Add(LinkageColumn);
            listControl1.Columns.Add(StepColumn);
            for (int i = 0; i < listControl1.Columns.Count; i++)
            {
                listControl1.Columns[i].MoveBehaviour =
                    BinaryComponents.SuperList.Column.MoveToGroupBehaviour.Disallow;
            }
            // Restores the saved layout after the columns exist. ShowCustomizeSection is then
            // forced off again, whatever the restored state held.
            LoadView();
            listControl1.ShowCustomizeSection = false;
        }

        private void CreateToolBars()
        {
            ToolBars = ToolbarService.CreateToolbars(listControl1, ToolBarPath);

            // When the add-in tree yields no toolbars, ToolBars stays null and nothing is added.
            if (ToolBars != null)
            {
                foreach (ToolStrip ts in ToolBars)
                {
                    this.Controls.Add(ts);
                }
            }
        }

        /// <summary>
        /// Re-evaluates the toolbar items' state, for example after the selection changes, and
        /// repaints each strip.
        /// </summary>
        public void UpdateToolBar()
        {
            foreach (ToolStrip ts in ToolBars)
            {
                ToolbarService.UpdateToolbar(ts);
                ts.Refresh();
            }
        }

        private void CreateContextMenu()
        {
            if (AddInTree.ExistsTreeNode(ContextMenuPath))
            {
                ContextMenuStrip ctxMenu = MenuService.CreateContextMenu(listControl1, ContextMenuPath);
                // A menu is attached only when it has at least one item, so an empty path leaves
                // the list without a context menu.
                if (ctxMenu != null && ctxMenu.Items.Count > 0)
                {
                    listControl1.ContextMenuStrip = ctxMenu;
                }
            }
        }

        public Device AlarmDevice
        {
            get { return m_AlarmDevice; }
            set
            {
                // Errors here are logged and shown rather than thrown. If the device is null or
                // has no bag, the grid stays cleared.
                try
                {
                    m_AlarmDevice = value;
                    // Detaches from the previous device's bag so its updates no longer refill this
                    // grid.
                    if (PropertyBag != null)
                        PropertyBag.Updated -= new EventHandler<EventArgs>(UpdateView);
                    this.listControl1.Items.Clear();               
                    PropertyBag = m_AlarmDevice.PropertyBags.GetPropertyBag<AlarmLinkagePropertyBag>();
                    PropertyBag.Updated += new EventHandler<EventArgs>(UpdateView);
                    this.listControl1.Items.AddRange(PropertyBag.AlarmLinkages);
                }
                catch (Exception e)
                {
                    LoggingService.Error(e.Message);
                    MessageService.ShowError(e.Message);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole list from the bag on every Updated event rather than applying single
        /// changes.
        /// </summary>
        private void UpdateView(object sender, EventArgs e)
        {
            listControl1.Items.Clear();
            listControl1.Items.AddRange(PropertyBag.AlarmLinkages);
        }

        public void DeleteSelections()
        {
            try
            {
                // The collection edit groups all deletions together. They are saved and ended
                // together, or cancelled together on any exception.
                this.PropertyBag.AlarmLinkages.BeginEdit();
                // Each selected row can be a group row carrying several items. Every AlarmLinkage
                // under it is deleted, so deleting a group header removes the whole group. An entry
                // already deleted under another selected row is skipped.
                foreach (BinaryComponents.SuperList.RowIdentifier ri in this.listControl1.SelectedItems)
                {
                    foreach (object o in ri.Items)
                    {
                        AlarmLinkage al = o as AlarmLinkage;
                        // Skipping Deleted and Detached entries keeps an item reached through two
                        // selected rows from being deleted, and its steps shifted, twice.
                        if (al != null && al.ActiveState != ItemState.Deleted && al.ActiveState != ItemState.Detached)
                        {
                            this.PropertyBag.DeleteAlarmLinkage(al);
                            UpdateSteps(al);
                        }
                    }
                }
                this.PropertyBag.Save();
                this.PropertyBag.AlarmLinkages.EndEdit();
            }
            catch (Exception e)
            {
                LoggingService.Error(e.Message);
                this.PropertyBag.AlarmLinkages.CancelEdit();
                MessageService.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Closes the gap left in the step sequence of linkages that share the deleted one's alarm
        /// type and trigger. With steps 1, 2 and 3, deleting step 2 turns step 3 into 2, and the
        /// deleted linkage gets step -1.
        /// </summary>
        private void UpdateSteps(AlarmLinkage ToBeDeleted)
        {
            foreach (AlarmLinkage a in this.PropertyBag.AlarmLinkages)
            {
                if (a.AlarmType == ToBeDeleted.AlarmType
                    && a.Trigger == ToBeDeleted.Trigger
                    && a.Step > ToBeDeleted.Step)
                {
                    a.Step -= 1;

                }
            }
            ToBeDeleted.Step = -1;
        }
    
        /// <summary>
        /// Removes all grouping so every linkage shows as a flat row.
        /// </summary>
        public void NoGroup()
        {
            this.listControl1.Columns.GroupedItems.Clear();
        }

        public void GroupByAlarmType()
        {
            this.listControl1.Columns.GroupedItems.Clear();
            // Groups by the column at index 0, the alarm type column.
            this.listControl1.Columns.GroupedItems.Add(this.listControl1.Columns[0]);
        }

        public void GroupByLinkageType()
        {
            this.listControl1.Columns.GroupedItems.Clear();
            this.listControl1.Columns.GroupedItems.Add(this.listControl1.Columns[0]);
            // Nests the linkage type groups (index 1) inside the alarm type groups.
            this.listControl1.Columns.GroupedItems.Add(this.listControl1.Columns[1]);
        }

        public void GroupByTrigger()
        {
            this.listControl1.Columns.GroupedItems.Clear();
            this.listControl1.Columns.GroupedItems.Add(this.listControl1.Columns[0]);
            // Nests the trigger groups (index 2) inside the alarm type groups.
            this.listControl1.Columns.GroupedItems.Add(this.listControl1.Columns[2]);
        }

        internal void SaveView()
        {
            try
            {
                // File.CreateText overwrites any existing layout file. Failures are shown to the
                // user and not rethrown, so Dispose still continues.
                using (TextWriter writer = File.CreateText(FileName))
                {
                    listControl1.SerializeState(writer);
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex.Message);
            }
        }
        private void LoadView()
        {
            try
            {
                // A missing file leaves the layout as InitSuperListControl built it.
                if (System.IO.File.Exists(FileName))
                {
                    using (TextReader reader = System.IO.File.OpenText(FileName))
                    {
                        listControl1.DeSerializeState(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageService.ShowError(ex.Message);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// The layout is saved first, while the list still exists, and the list is disposed
        /// afterwards. Because of the `new` modifier, this only runs when called through a
        /// LinkageView or IDisposable reference, not through a Control or Component reference.
        /// </summary>
        new public void Dispose()
        {
            SaveView();
            base.Dispose();
        }

        #endregion

        #region Private Members
        private readonly string ToolBarPath;
        private readonly string ContextMenuPath;
        private Device m_AlarmDevice;
        private AlarmLinkagePropertyBag PropertyBag;
        private ToolStrip[] ToolBars;
        private IComparer m_Comparitor;
        private string FileName;
        #endregion

        private void listControl1_DoubleClick_1(object sender, EventArgs e)
        {
            if (listControl1.SelectedItems.Count > 0)
            {
                BinaryComponents.SuperList.RowIdentifier rowId = listControl1.SelectedItems[0];
                // A row with no ColumnGroup is an ordinary linkage row, so it is edited. A group
                // header of the alarm type column opens AddLinkageForm for that device and alarm
                // type instead. Other group headers do nothing.
                if (rowId.ColumnGroup == null)
                {
                    AlarmLinkage al = (AlarmLinkage)rowId.Items[0];
                    EditALinkage(al);
                }
                else if (rowId.ColumnGroup == listControl1.Columns[0])
                {
                    // The header's first item supplies the alarm type the whole group shares.
                    FaultType type = (rowId.Items[0] as AlarmLinkage).AlarmType;
                    if (type != null)
                    {
                        try
                        {
                            AddLinkageForm linkageForm = new AddLinkageForm(m_AlarmDevice, type);
                            linkageForm.ShowDialog();
                            linkageForm.Dispose();
                        }
                        catch (Exception ex)
                        {
                            LoggingService.Error(ex.Message);
                            MessageService.ShowError(ex.Message);
                        }
                    }
                }
            }
        }

        public void EditALinkage(AlarmLinkage al)
        {
            // The edit is begun before the dialog opens. It is ended only when the user confirms
            // and the save succeeds, and cancelled when the dialog is closed without OK or anything
            // throws.
            al.BeginEdit();
            try
            {
                LinkageEditForm form = new LinkageEditForm();
                form.AlarmLinkage = al;
                form.ShowDialog();
                if (form.DialogResult == DialogResult.OK)
                {
                    // While saving, the bag's Updated event is left unhandled, so the save does
                    // not clear and refill the list before the edited item is focused. The finally
                    // block re-subscribes even when Save throws.
                    PropertyBag.Updated -= new EventHandler<EventArgs>(UpdateView);
                    try
                    {
                        PropertyBag.Save();
                        this.listControl1.Focus();
                        this.listControl1.FocusedItem = al;
                    }
                    finally
                    {
                        PropertyBag.Updated += new EventHandler<EventArgs>(UpdateView);
                    }
                    al.EndEdit();
                }
                else
                {
                    al.CancelEdit();
                }
                form.Dispose();
            }
            catch (Exception ep)
            {
                al.CancelEdit();
                LoggingService.Error(ep.Message);
                MessageService.ShowError(ep.Message);
            }
        }

        /// <summary>
        /// Used as the list's ObjectComparer. It returns 0 for any pair.
        /// </summary>
        class Comparitor:IComparer
        {
            #region IComparer Members

            public int Compare(object x, object y)
            {
                return 0;
            }

            #endregion

        }
    }
}
