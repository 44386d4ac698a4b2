/*
 * Lets the user reorder the output linkages of one alarm device, changing nothing until OK. The
 * caller sets AlarmDevice. Load copies the step of each output linkage not marked deleted into
 * m_Steps. FillList always rebuilds the list from m_Steps, sorted so each alarm type and trigger
 * pair forms one block in step order. MoveSelected swaps step numbers inside a block and refills.
 * OK writes every copied step back and saves inside one BeginEdit/EndEdit; Cancel just closes.
 */
namespace ServerAlarmLinkageAddin.Src
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;

    using TORTAVIA.NetView.Module.Entity;
    using ICSharpCode.Core;

    /// <summary>
    /// Dialog that orders the output linkages of one alarm device: one sequence per alarm type and
    /// trigger, in step order. Up and Down swap steps within a sequence; OK saves them.
    /// </summary>
    public class StepEditForm : Form
    {
        private IContainer components;
        private ListView listView1;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private Button btUp, btDown, btCancel, btOk;
        private Device m_AlarmDevice;
        /// <summary>
        /// Fetched once in Load; btOk_Click writes through the same bag.
        /// </summary>
        private AlarmLinkagePropertyBag PropertyBag;

        /// <summary>
        /// The steps as edited here; written into the linkages only on OK.
        /// </summary>
        private Dictionary<DOLinkage, int> m_Steps = new Dictionary<DOLinkage, int>();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // Removes the static language handler added in the constructor, whether or not
            // disposing is true.
            ResourceService.LanguageChanged -= new EventHandler(ResourceService_LanguageChanged);
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.btUp = new System.Windows.Forms.Button();
            this.btDown = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(12, 12);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(440, 300);
            this.listView1.TabIndex = 0;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.columnHeader1.Text = "告警类型";
            this.columnHeader1.Width = 100;
            this.columnHeader2.Text = "触发事件";
            this.columnHeader2.Width = 80;
            this.columnHeader3.Text = "联动设备";
            this.columnHeader3.Width = 100;
            this.columnHeader4.Text = "联动";
            this.columnHeader4.Width = 80;
            this.columnHeader5.Text = "执行步骤";
            this.columnHeader5.Width = 70;
            // 
            // btUp
            // 
            this.btUp.Location = new System.Drawing.Point(462, 12);
            this.btUp.Name = "btUp";
            this.btUp.Size = new System.Drawing.Size(75, 23);
            this.btUp.TabIndex = 1;
            this.btUp.Text = "上移";
            this.btUp.UseVisualStyleBackColor = true;
            this.btUp.Click += new System.EventHandler(this.btUp_Click);
            // 
            // btDown
            // 
            this.btDown.Location = new System.Drawing.Point(462, 41);
            this.btDown.Name = "btDown";
            this.btDown.Size = new System.Drawing.Size(75, 23);
            this.btDown.TabIndex = 2;
            this.btDown.Text = "下移";
            this.btDown.UseVisualStyleBackColor = true;
            this.btDown.Click += new System.EventHandler(this.btDown_Click);
            // 
            // btOk
            // 
            this.btOk.Location = new System.Drawing.Point(381, 322);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 3;
            this.btOk.Text = "确定";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(462, 322);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 4;
            this.btCancel.Text = "取消";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // StepEditForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(549, 357);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.listView1, this.btUp, this.btDown, this.btOk, this.btCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StepEditForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "编辑开关量输出执行步骤";
            this.Load += new System.EventHandler(this.StepEditForm_Load);
            this.ResumeLayout(false);
        }

        public StepEditForm()
        {
            InitializeComponent();
            // Replaces the designer captions with resource strings; needs the controls
            // InitializeComponent made.
            InitText();
            ResourceService.LanguageChanged += new EventHandler(ResourceService_LanguageChanged);
        }

        void ResourceService_LanguageChanged(object sender, EventArgs e)
        {
            InitText();
        }

        private void InitText()
        {
            this.Text = ResourceService.GetString("ServerAlarmLinkageAddin.EditDOStep");
            columnHeader1.Text = ResourceService.GetString("ServerAlarmLinkageAddin.AlarmType");
            columnHeader2.Text = ResourceService.GetString("ServerAlarmLinkageAddin.TriggerEvent");
            columnHeader3.Text = ResourceService.GetString("ServerAlarmLinkageAddin.LinkageDevice");
            columnHeader4.Text = ResourceService.GetString("ServerAlarmLinkageAddin.Linkage");
            columnHeader5.Text = ResourceService.GetString("ServerAlarmLinkageAddin.Step");
            btUp.Text = ResourceService.GetString("ServerAlarmLinkageAddin.MoveUp");
            btDown.Text = ResourceService.GetString("ServerAlarmLinkageAddin.MoveDown");
            btOk.Text = ResourceService.GetString("Global.OKButtonText");
            btCancel.Text = ResourceService.GetString("Global.CancelButtonText");
        }

        public Device AlarmDevice
        {
            get { return m_AlarmDevice; }
            set { m_AlarmDevice = value; }
        }

        private void StepEditForm_Load(object sender, EventArgs e)
        {
            // Throws if AlarmDevice was not set before the form loads.
            PropertyBag = m_AlarmDevice.PropertyBags.GetPropertyBag<AlarmLinkagePropertyBag>();
            foreach (AlarmLinkage al in PropertyBag.AlarmLinkages)
            {
                // Deleted linkages are left out, so they are not listed, never become swap
                // partners and are not rewritten on OK.
                if (al is DOLinkage && al.ActiveState != ItemState.Deleted)
                {
                    m_Steps[(DOLinkage)al] = al.Step;
                }
            }
            FillList(null);
        }

        /// <summary>
        /// Lists the linkages by alarm type, then trigger, then step, and selects the given one.
        /// </summary>
        private void FillList(DOLinkage selected)
        {
            List<DOLinkage> list = new List<DOLinkage>(m_Steps.Keys);
            list.Sort(delegate(DOLinkage x, DOLinkage y)
            {
                // Ordinal comparison of the fault type IDs groups rows by alarm type. Ties fall to
                // the trigger's enum value, then to the edited step. For example, two linkages of
                // one type and trigger with steps 3 and 1 list as 1, 3.
                int c = String.CompareOrdinal(x.AlarmType.ID, y.AlarmType.ID);
                if (c == 0)
                    c = x.Trigger.CompareTo(y.Trigger);
                return c != 0 ? c : m_Steps[x].CompareTo(m_Steps[y]);
            });
            listView1.Items.Clear();
            foreach (DOLinkage al in list)
            {
                ListViewItem item = new ListViewItem(new string[] {
                    al.AlarmType.Name,
                    ServerAlarmLinkageService.GetTriggerString(al.Trigger),
                    al.LinkageDevice.Name,
                    al.GetLinkageString(),
                    m_Steps[al].ToString() });
                item.Tag = al;
                // Reselecting the moved linkage lets repeated Up or Down clicks keep moving the
                // same row.
                item.Selected = al == selected;
                listView1.Items.Add(item);
            }
        }

        /// <summary>
        /// Swaps the chosen linkage's step with the nearest one before (-1) or after (+1) it in the
        /// same alarm type and trigger.
        /// </summary>
        private void MoveSelected(int direction)
        {
            if (listView1.SelectedItems.Count == 0)
            {
                return;
            }
            DOLinkage al = (DOLinkage)listView1.SelectedItems[0].Tag;
            DOLinkage neighbour = null;
            foreach (DOLinkage other in m_Steps.Keys)
            {
                // Picks the linkage of the same alarm type and trigger whose step lies nearest on
                // the chosen side. With steps 1, 3 and 5 and the middle one selected, direction -1
                // gives (1-3)*-1 = 2 > 0 for step 1 and -2 for step 5, so step 1 wins; direction
                // +1 picks 5. An equal step gives 0 and is never picked. Alarm types are compared
                // with ==, not by ID as in the sort.
                if (other.AlarmType == al.AlarmType && other.Trigger == al.Trigger
                    && (m_Steps[other] - m_Steps[al]) * direction > 0
                    && (neighbour == null || (m_Steps[other] - m_Steps[neighbour]) * direction < 0))
                {
                    neighbour = other;
                }
            }
            // The first or last linkage of a block has no neighbour, so the click changes nothing.
            if (neighbour != null)
            {
                // A swap keeps the block's set of step numbers, gaps included: steps 1 and 3
                // become 3 and 1.
                int step = m_Steps[al];
                m_Steps[al] = m_Steps[neighbour];
                m_Steps[neighbour] = step;
                FillList(al);
            }
        }

        private void btUp_Click(object sender, EventArgs e)
        {
            MoveSelected(-1);
        }

        private void btDown_Click(object sender, EventArgs e)
        {
            MoveSelected(1);
        }

        /// <summary>
        /// Writes the steps and saves inside one edit of the collection, rolled back if anything throws.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            try
            {
                // Every copied step is written, changed or not, so every listed linkage passes
                // through this edit.
                PropertyBag.AlarmLinkages.BeginEdit();
                foreach (KeyValuePair<DOLinkage, int> step in m_Steps)
                {
                    step.Key.Step = step.Value;
                }
                PropertyBag.Save();
                // EndEdit comes only after Save succeeded; a throw from either goes to the catch.
                PropertyBag.AlarmLinkages.EndEdit();
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                LoggingService.Error(ex.Message);
                // Ends the edit started above through CancelEdit. The dialog stays open and
                // m_Steps keeps the user's order, so OK can be pressed again.
                PropertyBag.AlarmLinkages.CancelEdit();
                MessageService.ShowError(ex.Message);
            }
        }
    }
}
