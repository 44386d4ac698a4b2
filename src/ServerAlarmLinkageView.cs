/*
 * Pairs a tree of alarm devices with the linkage list of the device picked in it. The constructor
 * hooks the tree's selection event, and the handler hands the selected device to both views.
 */
using System;
using System.Windows.Forms;

using TORTAVIA.NetView.Module.Entity;
using TORTAVIA.NetView.Utility.Base;

namespace ServerAlarmLinkageAddin
{
    /// <summary>
    /// 告警联动视图：device tree on the left, the selected device's linkages on the right.
    /// </summary>
    public class ServerAlarmLinkageView : UserControl
    {
        private SplitContainer splitContainer1;
        private AlarmDeviceTreeView alarmDeviceTreeView1;
        private LinkageView linkageView1;

        public ServerAlarmLinkageView()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, which creates the tree.
            alarmDeviceTreeView1.AlarmDeviceSelectChanged += new EventHandler<EntityEventArgs<SubItem>>(alarmDeviceTreeView1_AlarmDeviceSelectChanged);
        }

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.alarmDeviceTreeView1 = new ServerAlarmLinkageAddin.AlarmDeviceTreeView();
            this.linkageView1 = new ServerAlarmLinkageAddin.LinkageView();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.alarmDeviceTreeView1);
            this.splitContainer1.Panel2.Controls.Add(this.linkageView1);
            this.splitContainer1.Size = new System.Drawing.Size(800, 500);
            this.splitContainer1.SplitterDistance = 220;
            this.splitContainer1.TabIndex = 0;
            // 
            // alarmDeviceTreeView1
            // 
            this.alarmDeviceTreeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.alarmDeviceTreeView1.Name = "alarmDeviceTreeView1";
            this.alarmDeviceTreeView1.TabIndex = 0;
            // 
            // linkageView1
            // 
            this.linkageView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.linkageView1.Name = "linkageView1";
            this.linkageView1.TabIndex = 0;
            // 
            // ServerAlarmLinkageView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "ServerAlarmLinkageView";
            this.Size = new System.Drawing.Size(800, 500);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Gives code hosting this view access to the right-hand linkage list.
        /// </summary>
        public LinkageView LinkageView
        {
            get { return linkageView1; }
        }

        /// <summary>
        /// Only a device is an alarm device; selecting an office leaves the list as it is.
        /// </summary>
        void alarmDeviceTreeView1_AlarmDeviceSelectChanged(object sender, EntityEventArgs<SubItem> e)
        {
            Device device = e.Entity as Device;
            if (device != null)
            {
                alarmDeviceTreeView1.AlarmDevice = device;
                linkageView1.AlarmDevice = device;
                // The list's toolbar is refreshed only after the list holds the new device.
                linkageView1.UpdateToolBar();
            }
        }

        /// <summary>
        /// Calls LinkageView's own Dispose through a LinkageView reference, so the list layout is saved.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                linkageView1.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
