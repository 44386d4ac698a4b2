/*
 * Lets the user edit which cameras and DO outputs are linked to one fault type of one alarm
 * device. On load it reads the device's AlarmLinkagePropertyBag, builds the device tree, gives
 * each camera and DO row three cells (alarm arise, alarm eliminate, record) and fills them from
 * the existing linkages, keeping each linkage object in its cell's Tag. Clicks edit those cells in
 * place. OK compares every cell's text with its Tag to add, change or delete linkages, renumbers
 * their steps and saves the bag inside an edit scope that is cancelled on any exception.
 */
namespace ServerAlarmLinkageAddin
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;

    using TORTAVIA.NetView.Controls;
    using TORTAVIA.NetView.Module.Entity;
    using ICSharpCode.Core;

    /// <summary>
    /// Callers can read AlarmDevice and AlarmType back after the dialog closes; DialogResult
    /// becomes OK only after the bag was saved without an exception.
    /// </summary>
    public class AddLinkageForm : Form
    {
        private IContainer components;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader6;
        /// <summary>
        /// Hidden drop-down reused as the in-place editor for arise and eliminate cells; its items
        /// are rebuilt on every edit.
        /// </summary>
        private ComboBox comboBox1;
        private Button btCancel, btOk;
        /// <summary>
        /// Device whose PropertyBags hold the linkages; set once in the constructor and read on
        /// Load.
        /// </summary>
        private TORTAVIA.NetView.Module.Entity.Device m_AlarmDevice;
        /// <summary>
        /// Only linkages with this fault type are shown, so only they can be changed through the
        /// cells.
        /// </summary>
        private TORTAVIA.NetView.Module.FaultType m_AlarmType;
        /// <summary>
        /// Fetched on Load; all later reading and writing of linkages goes through this one
        /// instance.
        /// </summary>
        private AlarmLinkagePropertyBag PropertyBag;

        /// <summary>
        /// Last pointer position over the tree in its client coordinates; Click carries no
        /// coordinates, so treeListView_Click hit-tests with this value.
        /// </summary>
        private Point m_MouseLocation;
        private Panel panel1;
        /// <summary>
        /// Rows are tagged with devices; camera and DO rows carry three extra cells whose Tags hold
        /// the existing linkages.
        /// </summary>
        private TORTAVIA.NetView.Controls.TreeListViewEx treeListView;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            ResourceService.LanguageChanged -= new EventHandler(ResourceService_LanguageChanged);
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer treeListViewItemCollectionComparer = new System.Windows.Forms.TreeListViewItemCollection.TreeListViewItemCollectionComparer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btCancel = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.treeListView = new TORTAVIA.NetView.Controls.TreeListViewEx();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btCancel);
            this.panel1.Controls.Add(this.btOk);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 490);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(543, 43);
            this.panel1.TabIndex = 0;
            // 
            // btCancel
            // 
            this.btCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btCancel.Location = new System.Drawing.Point(452, 8);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 1;
            this.btCancel.Text = "取消";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // btOk
            // 
            this.btOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btOk.Location = new System.Drawing.Point(371, 8);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 0;
            this.btOk.Text = "确定";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // treeListView
            // 
            this.treeListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader4,
            this.columnHeader6});
            treeListViewItemCollectionComparer.Column = 0;
            treeListViewItemCollectionComparer.SortOrder = System.Windows.Forms.SortOrder.None;
            this.treeListView.Comparer = treeListViewItemCollectionComparer;
            this.treeListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeListView.ExpandMethod = System.Windows.Forms.TreeListViewExpandMethod.EntireItemDbleClic;
            this.treeListView.GridLines = true;
            this.treeListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.treeListView.Location = new System.Drawing.Point(0, 0);
            this.treeListView.MultiSelect = false;
            this.treeListView.Name = "treeListView";
            this.treeListView.Size = new System.Drawing.Size(543, 490);
            this.treeListView.Sorting = System.Windows.Forms.SortOrder.None;
            this.treeListView.TabIndex = 2;
            this.treeListView.UseCompatibleStateImageBehavior = false;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "联动设备";
            this.columnHeader1.Width = 182;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "告警产生";
            this.columnHeader2.Width = 117;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "告警消除";
            this.columnHeader4.Width = 117;
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "录像";
            this.columnHeader6.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.columnHeader6.Width = 61;
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(156, 176);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(121, 20);
            this.comboBox1.TabIndex = 3;
            this.comboBox1.Visible = false;
            // 
            // AddLinkageForm
            // 
            this.AcceptButton = this.btOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(543, 533);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.treeListView);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddLinkageForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "设置/添加告警联动";
            this.Load += new System.EventHandler(this.AddLinkageForm_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        public AddLinkageForm(TORTAVIA.NetView.Module.Entity.Device alarmDevice, TORTAVIA.NetView.Module.FaultType alarmType)
        {
            // InitText must follow InitializeComponent because it writes to the controls created
            // there, replacing the designer captions with localized ones.
            InitializeComponent();
            InitText();
            m_AlarmDevice = alarmDevice;
            m_AlarmType = alarmType;
            // Removed again in Dispose, so a closed form is not kept by ResourceService.
            ResourceService.LanguageChanged += new EventHandler(ResourceService_LanguageChanged);
        }

        /// <summary>
        /// Re-applies the localized captions when the UI language changes while the form is open.
        /// </summary>
        void ResourceService_LanguageChanged(object sender, EventArgs e)
        {
            InitText();
        }

        private void InitText()
        {
            this.Text = ResourceService.GetString("TORTAVIA.NetView.AddIns.ServerAlarmLinkageAddin.AddEditLinkage");
            columnHeader1.Text = ResourceService.GetString("ServerAlarmLinkageAddin.LinkageDevice");
            columnHeader2.Text = ResourceService.GetString("ServerAlarmLinkageAddin.AlarmArise");
            columnHeader4.Text = ResourceService.GetString("ServerAlarmLinkageAddin.AlarmEliminate");
            columnHeader6.Text = ResourceService.GetString("ServerAlarmLinkageAddin.VideoRecord");
            btOk.Text = ResourceService.GetString("Global.OKButtonText");
            btCancel.Text = ResourceService.GetString("Global.CancelButtonText");
        }

        public TORTAVIA.NetView.Module.Entity.Device AlarmDevice
        {
            get { return m_AlarmDevice; }
        }

        public TORTAVIA.NetView.Module.FaultType AlarmType
        {
            get { return m_AlarmType; }
        }

        /// <summary>
        /// Order matters: the tree must be filled before its rows are walked, and the three cells
        /// must exist before FullFillTreeListViewSubItems writes to SubItems[1..3]. The click and
        /// mouse handlers are attached last.
        /// </summary>
        private void AddLinkageForm_Load(object sender, EventArgs e)
        {
            PropertyBag = this.m_AlarmDevice.PropertyBags.GetPropertyBag<AlarmLinkagePropertyBag>();
            FillDeviceTree();
            PrepareTreeListViewSubItems();
            FullFillTreeListViewSubItems();
            this.treeListView.Click += new EventHandler(treeListView_Click);
            this.treeListView.SubItemClicked +=new TreeListViewSubItemEventHandler(treeListView_SubItemClicked);
            this.treeListView.MouseMove+=new MouseEventHandler(treeListView_MouseMove);
        }

        private void FillDeviceTree()
        {
            TreeListViewHelper.FillDeviceTree(treeListView);
        }

        /// <summary>
        /// For each linkage of the current fault type, finds the row tagged with its linkage device
        /// and writes it into a cell: preset and DO linkages go to cell 1 when triggered on
        /// AlarmArise and to cell 2 otherwise, and a RecordLinkage puts a check mark in cell 3. The
        /// linkage is stored in the cell's Tag, which UpdatePropertyBag later uses to tell existing
        /// linkages from new ones.
        /// </summary>
        private void FullFillTreeListViewSubItems()
        {
            foreach (AlarmLinkage al in PropertyBag.AlarmLinkages)
            {
                if (al.AlarmType == m_AlarmType)
                {
                    Device device = al.LinkageDevice;
                    TreeListViewItem item = TreeListViewHelper.GetNodeByTag(treeListView, device);
                    // A linkage whose device has no row in the tree is not shown and therefore
                    // never changed by UpdatePropertyBag.
                    if (item != null)
                    {
                        if (al is PresetPositionLinkage || al is DOLinkage)
                        {
                            if (al.Trigger == Trigger.AlarmArise)
                            {
                                item.SubItems[1].Text = al.GetLinkageString();
                                item.SubItems[1].Tag = al;
                            }
                            else
                            {
                                item.SubItems[2].Text = al.GetLinkageString();
                                item.SubItems[2].Tag = al;
                            }
                        }
                        else
                        {
                            if (al is RecordLinkage)
                            {
                                item.SubItems[3].Text = "√";
                                item.SubItems[3].Tag = al;
                            }
                        }
                    }
                }
            }
            //展开全部节点
            treeListView.ExpandAll();
        }

        //准备TreeListViewSubItem需要的子项目。
        private void PrepareTreeListViewSubItems()
        {
            IList<TreeListViewItem> list
            = TreeListViewHelper.GetAllListViewItems(treeListView);

            foreach (TreeListViewItem item in list)
            {
                if ((item.Tag is CameraDevice || item.Tag is DODevice))
                {
                    // Strips every cell but the first (the row text), so each camera or DO row
                    // ends with exactly SubItems[0..3] whatever FillDeviceTree put there; a row
                    // with five sub-items drops to one, then gains three empty ones.
                    while (item.SubItems.Count > 1)
                    {
                        item.SubItems.Remove(item.SubItems[item.SubItems.Count - 1]);
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        item.SubItems.Add("");
                    }
                }
            }
        }

        private void treeListView_MouseMove(object sender, MouseEventArgs e)
        {
            m_MouseLocation = e.Location;
        }

        /// <summary>
        /// Toggles the record mark of a camera row when the click lands on its fourth cell. The Tag
        /// is left untouched, so UpdatePropertyBag reads a cleared mark with a Tag as a deletion
        /// and a new mark without a Tag as an addition. DO rows cannot be toggled here.
        /// </summary>
        private void treeListView_Click(object sender, EventArgs e)
        {
            if (treeListView.SelectedItems.Count > 0)
            {
                TreeListViewItem item = treeListView.SelectedItems[0];
                if (item.Tag is CameraDevice)
                {
                    // The cell under the stored pointer position is compared by reference with
                    // SubItems[3].
                    ListViewItem.ListViewSubItem subItem = item.GetSubItemAt(m_MouseLocation.X, m_MouseLocation.Y);
                    if (item.SubItems[3] == subItem)
                    {
                        if (subItem.Text == "√")
                        {
                            subItem.Text = "";
                        }
                        else
                        {
                            subItem.Text = "√";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers Step from 1 separately for eliminate-triggered linkages and for all others, in
        /// collection order, skipping deleted ones and other fault types. For example arise,
        /// eliminate, arise gives steps 1, 1, 2. Writing an equal value does not mark a linkage
        /// Modified, because the Step setter ignores it.
        /// </summary>
        private void UpdateSteps()
        {
            int alarmEliminatedCount = 0;
            int alarmAriseCount = 0;
            foreach (AlarmLinkage al in PropertyBag.AlarmLinkages)
            {
                if (al.AlarmType == m_AlarmType && al.ActiveState != ItemState.Deleted)
                {
                    if (al.Trigger == Trigger.AlarmEliminated)
                    {
                        alarmEliminatedCount++;
                        al.Step = alarmEliminatedCount;
                    }
                    else
                    {
                        alarmAriseCount++;
                        al.Step = alarmAriseCount;
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles cells 1 to 3 of every camera and DO row with the bag. An empty cell with a
        /// linkage in its Tag deletes it; a filled cell without a Tag creates a linkage through the
        /// matching register; a filled cell with a Tag updates the preset position or DO state in
        /// place. Empty cells without a Tag are left alone.
        /// </summary>
        private void UpdatePropertyBag()
        {
            foreach (TreeListViewItem item in TreeListViewHelper.GetAllListViewItems(treeListView))
            {
                if (item.Tag is CameraDevice || item.Tag is DODevice)
                {
                    for(int i=1;i<=3;i++)
                    {
                        AlarmLinkage al = item.SubItems[i].Tag as AlarmLinkage;
                        if (item.SubItems[i].Text.Trim() != "" || al!=null)
                        {
                            if (item.SubItems[i].Text.Trim() == "" && al != null)
                            {
                                PropertyBag.DeleteAlarmLinkage(al);
                            }
                            if (item.SubItems[i].Text.Trim() != "" && al == null)
                            {
                                // Cells 1 and 2 of a camera hold a preset position label; cell 3
                                // is the record mark.
                                if (item.Tag is CameraDevice && i != 3)
                                {
                                    PresetPositionLinkageRegister rg = new PresetPositionLinkageRegister();
                                    rg.AlarmDevice = m_AlarmDevice;
                                    rg.AlarmType = m_AlarmType;
                                    rg.Camera = item.Tag as CameraDevice;
                                    // The cell index doubles as the Trigger value; since
                                    // FullFillTreeListViewSubItems shows AlarmArise in cell 1,
                                    // reading the linkage back consistently needs Trigger's
                                    // numeric values to match cells 1 and 2.
                                    rg.Trigger = (Trigger)i;
                                    PresetPositionLinkage linkage = rg.CreateAlarmLinkage() as PresetPositionLinkage;
                                    // Resolves the cell text back to a preset by its "ID Name"
                                    // label; gives null when no preset of the camera matches.
                                    PreSetPosition presetPosition = GetPresetPositionFromLabel(item.Tag as CameraDevice, item.SubItems[i].Text);
                                    linkage.PresetPosition = presetPosition;
                                    PropertyBag.AddAlarmLinkage(linkage);
                                }
                                else if (item.Tag is CameraDevice && i == 3)
                                {
                                    // The record register is given no Trigger; the presence of the
                                    // mark is all that is stored.
                                    RecordLinkageRegister rg = new RecordLinkageRegister();
                                    rg.AlarmDevice = m_AlarmDevice;
                                    rg.AlarmType = m_AlarmType;
                                    rg.Camera = item.Tag as CameraDevice;
                                    RecordLinkage linkage = rg.CreateAlarmLinkage() as RecordLinkage;
                                    PropertyBag.AddAlarmLinkage(linkage);
                                }
                                else if (item.Tag is DODevice)
                                {
                                    DOLinkageRegister rg = new DOLinkageRegister();
                                    rg.AlarmDevice = m_AlarmDevice;
                                    rg.AlarmType = m_AlarmType;
                                    rg.Trigger = (Trigger)i;
                                    rg.DO = item.Tag as DODevice;
                                    DOLinkage linkage = rg.CreateAlarmLinkage() as DOLinkage;
                                    // Throws when the text is neither the on nor the off caption;
                                    // btOk_Click catches it and cancels the edit.
                                    linkage.DOState = GetDOStateFromLabel(item.SubItems[i].Text);
                                    PropertyBag.AddAlarmLinkage(linkage); 
                                }
                            }
                            // An existing linkage keeps its identity and only its target value is
                            // replaced; a camera's record cell needs no update.
                            if (item.SubItems[i].Text.Trim() != "" && al != null)
                            {
                                if (item.Tag is CameraDevice && i < 3)
                                {
                                    PresetPositionLinkage linkage = al as PresetPositionLinkage;
                                    PreSetPosition presetPosition = GetPresetPositionFromLabel(item.Tag as CameraDevice, item.SubItems[i].Text);
                                    linkage.PresetPosition = presetPosition;
                                }
                                else if (item.Tag is DODevice)
                                {
                                    DOLinkage linkage = al as DOLinkage;
                                    linkage.DOState = GetDOStateFromLabel(item.SubItems[i].Text);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps the on and off captions offered in the combo box back to DIDOState by exact
        /// comparison with the current language's strings; any other text is logged and thrown.
        /// </summary>
        private DIDOState GetDOStateFromLabel(string p)
        {
            if (p == ResourceService.GetString("ServerAlarmLinkageAddin.TurnOn"))
                return DIDOState.ON;
            else if (p == ResourceService.GetString("ServerAlarmLinkageAddin.TurnOff"))
                return DIDOState.OFF;
            else
            {
                LoggingService.Error("由text转换成DIDOState出错");
                throw new Exception("不能由text转换成DIDOState");
            }
        }
        
        /// <summary>
        /// Runs the whole save inside BeginEdit and EndEdit on the linkage collection. Steps are
        /// renumbered after UpdatePropertyBag so added and deleted linkages are counted, and Save
        /// follows both. On any exception the edit is cancelled, the message logged and shown, and
        /// the dialog stays open.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            try
            {
                PropertyBag.AlarmLinkages.BeginEdit();
                UpdatePropertyBag();
                UpdateSteps();
                PropertyBag.Save();
                PropertyBag.AlarmLinkages.EndEdit();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                LoggingService.Error(ex.Message);
                PropertyBag.AlarmLinkages.CancelEdit();
                MessageService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Linear search over the camera's presets using the same "ID Name" format the combo box
        /// shows; a preset with ID 3 and name Gate matches the label "3 Gate".
        /// </summary>
        private PreSetPosition GetPresetPositionFromLabel(CameraDevice cd, string Label)
        {
            foreach (PreSetPosition ps in cd.PreSetPositions)
            {
                if(Label==ps.ID + " " + ps.Name)
                {
                    return ps;
                }
            }
            return null;
        }

        /// <summary>
        /// Closes without touching the bag; nothing is written to it before OK.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Opens the hidden combo box over an arise or eliminate cell of a camera or DO row.
        /// Cameras offer their presets as "ID Name", DO rows the localized on and off captions, and
        /// an empty entry is appended so the user can clear the cell, which UpdatePropertyBag
        /// treats as a deletion.
        /// </summary>
        private void treeListView_SubItemClicked(object sender,TreeListViewSubItemEventArgs e)
        {

            try
            {
                if (this.treeListView.SelectedItems.Count > 0)
                {
                    TreeListViewItem item = this.treeListView.SelectedItems[0];

                    if (item.Tag is CameraDevice || item.Tag is DODevice)
                    {
                        // Rows that went through PrepareTreeListViewSubItems have four cells;
                        // others are ignored.
                        if (item.SubItems.Count > 3)
                        {

                            if (e.SubItem == item.SubItems[1] || e.SubItem == item.SubItems[2])
                            {
                                comboBox1.Items.Clear();
                                if (item.Tag is CameraDevice)
                                {
                                    CameraDevice cd = item.Tag as CameraDevice;
                                    foreach (PreSetPosition ps in cd.PreSetPositions)
                                    {
                                        comboBox1.Items.Add(ps.ID + " " + ps.Name);
                                    }

                                }
                                else
                                {
                                    comboBox1.Items.Add(ResourceService.GetString("ServerAlarmLinkageAddin.TurnOn"));
                                    comboBox1.Items.Add(ResourceService.GetString("ServerAlarmLinkageAddin.TurnOff"));
                                }
                                comboBox1.Items.Add("");
                                this.treeListView.StartEditing(comboBox1, e.Item, e.SubItem);
                                // Preselects the current text; IndexOf gives -1 for text not in
                                // the list, leaving nothing selected.
                                comboBox1.SelectedIndex = comboBox1.Items.IndexOf(e.SubItem.Text);
                            }
                        }
                    }
                }
            }
            catch (System.Exception x)
            {
                MessageService.ShowError(x.Message);
            }
        }
    }
}
