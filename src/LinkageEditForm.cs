/*
 * Dialog for changing one existing linkage; the caller sets AlarmLinkage before showing it. Load
 * fills the read-only labels and puts the choices in the combo box in the order of the values they
 * stand for, so btOk_Click can map the selected index straight back. Cancel closes through the
 * button's DialogResult without touching the linkage. Captions come from resources and are
 * reloaded whenever the language changes.
 */
namespace ServerAlarmLinkageAddin.Src
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    using TORTAVIA.NetView.Module.Entity;
    using ICSharpCode.Core;

    /// <summary>
    /// Dialog that edits one linkage: the preset of a preset linkage or the state of an output
    /// linkage. OK writes the choice into the linkage; the caller saves it.
    /// </summary>
    public class LinkageEditForm : Form
    {
        private IContainer components;
        private Label lbAlarmTypeCaption, lbAlarmType;
        private Label lbTriggerCaption, lbTrigger;
        private Label lbDeviceCaption, lbDevice;
        private Label lbLinkageCaption;
        private ComboBox comboBox1;
        private Button btCancel, btOk;
        private AlarmLinkage m_AlarmLinkage;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // The language event is static, so without this removal it would keep the form
            // referenced and call InitText on it after disposal. This runs whether or not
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
            this.lbAlarmTypeCaption = new System.Windows.Forms.Label();
            this.lbAlarmType = new System.Windows.Forms.Label();
            this.lbTriggerCaption = new System.Windows.Forms.Label();
            this.lbTrigger = new System.Windows.Forms.Label();
            this.lbDeviceCaption = new System.Windows.Forms.Label();
            this.lbDevice = new System.Windows.Forms.Label();
            this.lbLinkageCaption = new System.Windows.Forms.Label();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbAlarmTypeCaption, lbTriggerCaption, lbDeviceCaption, lbLinkageCaption
            // 
            this.lbAlarmTypeCaption.Location = new System.Drawing.Point(12, 15);
            this.lbAlarmTypeCaption.Size = new System.Drawing.Size(80, 20);
            this.lbAlarmTypeCaption.Text = "告警类型";
            this.lbTriggerCaption.Location = new System.Drawing.Point(12, 45);
            this.lbTriggerCaption.Size = new System.Drawing.Size(80, 20);
            this.lbTriggerCaption.Text = "触发事件";
            this.lbDeviceCaption.Location = new System.Drawing.Point(12, 75);
            this.lbDeviceCaption.Size = new System.Drawing.Size(80, 20);
            this.lbDeviceCaption.Text = "联动设备";
            this.lbLinkageCaption.Location = new System.Drawing.Point(12, 105);
            this.lbLinkageCaption.Size = new System.Drawing.Size(80, 20);
            this.lbLinkageCaption.Text = "联动";
            // 
            // lbAlarmType, lbTrigger, lbDevice
            // 
            this.lbAlarmType.Location = new System.Drawing.Point(100, 15);
            this.lbAlarmType.Name = "lbAlarmType";
            this.lbAlarmType.Size = new System.Drawing.Size(180, 20);
            this.lbTrigger.Location = new System.Drawing.Point(100, 45);
            this.lbTrigger.Name = "lbTrigger";
            this.lbTrigger.Size = new System.Drawing.Size(180, 20);
            this.lbDevice.Location = new System.Drawing.Point(100, 75);
            this.lbDevice.Name = "lbDevice";
            this.lbDevice.Size = new System.Drawing.Size(180, 20);
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.Location = new System.Drawing.Point(100, 102);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(180, 20);
            this.comboBox1.TabIndex = 0;
            // 
            // btOk
            // 
            this.btOk.Location = new System.Drawing.Point(124, 140);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(75, 23);
            this.btOk.TabIndex = 1;
            this.btOk.Text = "确定";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(205, 140);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 2;
            this.btCancel.Text = "取消";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // LinkageEditForm
            // 
            this.AcceptButton = this.btOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(294, 176);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.lbAlarmTypeCaption, this.lbAlarmType, this.lbTriggerCaption, this.lbTrigger,
            this.lbDeviceCaption, this.lbDevice, this.lbLinkageCaption, this.comboBox1, this.btOk, this.btCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LinkageEditForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "编辑告警联动";
            this.Load += new System.EventHandler(this.LinkageEditForm_Load);
            this.ResumeLayout(false);
        }

        public LinkageEditForm()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since it writes to the controls made there,
            // replacing the designer captions with resource strings.
            InitText();
            ResourceService.LanguageChanged += new EventHandler(ResourceService_LanguageChanged);
        }

        void ResourceService_LanguageChanged(object sender, EventArgs e)
        {
            InitText();
        }

        private void InitText()
        {
            this.Text = ResourceService.GetString("ServerAlarmLinkageAddin.EditLinkage");
            lbAlarmTypeCaption.Text = ResourceService.GetString("ServerAlarmLinkageAddin.AlarmType");
            lbTriggerCaption.Text = ResourceService.GetString("ServerAlarmLinkageAddin.TriggerEvent");
            lbDeviceCaption.Text = ResourceService.GetString("ServerAlarmLinkageAddin.LinkageDevice");
            lbLinkageCaption.Text = ResourceService.GetString("ServerAlarmLinkageAddin.Linkage");
            btOk.Text = ResourceService.GetString("Global.OKButtonText");
            btCancel.Text = ResourceService.GetString("Global.CancelButtonText");
        }

        public AlarmLinkage AlarmLinkage
        {
            get { return m_AlarmLinkage; }
            set { m_AlarmLinkage = value; }
        }

        /// <summary>
        /// Lists the camera's presets ("ID Name") or the TurnOn / TurnOff texts, in the order OK maps
        /// back; a record linkage has nothing to choose.
        /// </summary>
        private void LinkageEditForm_Load(object sender, EventArgs e)
        {
            // Throws if AlarmLinkage was not set before the form loads.
            lbAlarmType.Text = m_AlarmLinkage.AlarmType.Name;
            lbTrigger.Text = ServerAlarmLinkageService.GetTriggerString(m_AlarmLinkage.Trigger);
            lbDevice.Text = m_AlarmLinkage.LinkageDevice.Name;
            comboBox1.Items.Clear();
            if (m_AlarmLinkage is PresetPositionLinkage)
            {
                // Items are added in the collection's own order, so btOk_Click can use the item
                // index as the preset index.
                foreach (PreSetPosition ps in ((CameraDevice)m_AlarmLinkage.LinkageDevice).PreSetPositions)
                {
                    comboBox1.Items.Add(ps.ID + " " + ps.Name);
                }
            }
            else if (m_AlarmLinkage is DOLinkage)
            {
                // Index 0 is on and 1 is off; btOk_Click maps them back the same way.
                comboBox1.Items.Add(ResourceService.GetString("ServerAlarmLinkageAddin.TurnOn"));
                comboBox1.Items.Add(ResourceService.GetString("ServerAlarmLinkageAddin.TurnOff"));
            }
            else
            {
                comboBox1.Items.Add(m_AlarmLinkage.GetLinkageString());
                comboBox1.Enabled = false;
            }
            // Selects the current choice by exact text. If GetLinkageString matches no item,
            // IndexOf gives -1 and nothing is selected.
            comboBox1.SelectedIndex = comboBox1.Items.IndexOf(m_AlarmLinkage.GetLinkageString());
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            PresetPositionLinkage preset = m_AlarmLinkage as PresetPositionLinkage;
            DOLinkage dO = m_AlarmLinkage as DOLinkage;
            // With nothing selected, the linkage keeps its value, yet the dialog still returns OK.
            if (preset != null && comboBox1.SelectedIndex >= 0)
            {
                // Assumes the camera's preset list is unchanged since Load filled the combo box.
                preset.PresetPosition = ((CameraDevice)preset.LinkageDevice).PreSetPositions[comboBox1.SelectedIndex];
            }
            else if (dO != null && comboBox1.SelectedIndex >= 0)
            {
                dO.DOState = comboBox1.SelectedIndex == 0 ? DIDOState.ON : DIDOState.OFF;
            }
            // btOk has no DialogResult of its own, so the result is set here.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
