namespace ServerAlarmLinkageAddin
{
    partial class LinkageView
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            ICSharpCode.Core.ResourceService.LanguageChanged -= new System.EventHandler(ResourceService_LanguageChanged);
            if (PropertyBag != null)
                PropertyBag.Updated -= new System.EventHandler<System.EventArgs>(UpdateView);
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            BinaryComponents.SuperList.Sections.SectionFactory sectionFactory1 = new BinaryComponents.SuperList.Sections.SectionFactory();
            this.listControl1 = new BinaryComponents.SuperList.ListControl();
            this.SuspendLayout();
            // 
            // listControl1
            // 
            this.listControl1.AllowDrop = true;
            this.listControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listControl1.FocusedItem = null;
            this.listControl1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.listControl1.Location = new System.Drawing.Point(0, 0);
            this.listControl1.MultiSelect = true;
            this.listControl1.Name = "listControl1";
            this.listControl1.SectionFactory = sectionFactory1;
            this.listControl1.ShowCustomizeSection = false;
            this.listControl1.ShowHeaderSection = true;
            this.listControl1.Size = new System.Drawing.Size(513, 382);
            this.listControl1.TabIndex = 2;
            this.listControl1.DoubleClick += new System.EventHandler(this.listControl1_DoubleClick_1);
            // 
            // LinkageView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listControl1);
            this.Name = "LinkageView";
            this.Size = new System.Drawing.Size(513, 382);
            this.ResumeLayout(false);

        }

        #endregion

        internal BinaryComponents.SuperList.ListControl listControl1;
        private BinaryComponents.SuperList.Column AlarmTypeColumn;
        private BinaryComponents.SuperList.Column LinkageDeviceColumn;
        private BinaryComponents.SuperList.Column PUColumn;
        private BinaryComponents.SuperList.Column OfficeColumn;
        private BinaryComponents.SuperList.Column LinkageTypeColumn;
        private BinaryComponents.SuperList.Column TriggerColumn;
        private BinaryComponents.SuperList.Column LinkageColumn;
        private BinaryComponents.SuperList.Column StepColumn;
    }
}
