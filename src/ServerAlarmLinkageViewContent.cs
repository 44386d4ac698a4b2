/*
 * Hosts a ServerAlarmLinkageView as the workbench view for alarm linkage, filling the whole view
 * area. The constructor stores each new instance in a static field, so Instance always points at
 * the most recently built one, which ToolStripItemBuilder reads. The title is reloaded from
 * resources whenever the UI language changes.
 */
using System;
using System.Windows.Forms;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop.Gui;
using ServerAlarmLinkageAddin;
using TORTAVIA.NetView.AddIn;

namespace ServerAlarmLinkageAddin
{
    [LogoutClosed]
    class ServerAlarmLinkageViewContent : AbstractViewContent, IDisposable
    {
        static ServerAlarmLinkageViewContent m_Instance = null;

        /// <summary>
        /// 当前实例
        /// </summary>
        internal static ServerAlarmLinkageViewContent Instance
        {
            get { return ServerAlarmLinkageViewContent.m_Instance; }
        }

        private ServerAlarmLinkageView m_AlarmLinkageView = new ServerAlarmLinkageView();

        public ServerAlarmLinkageViewContent()
        {

            TitleName = ResourceService.GetString("TORTAVIA.NetView.AddIns.ServerAlarmLinkageAddin.LinkageText");

            m_AlarmLinkageView.Dock = DockStyle.Fill;
            m_Instance = this;

            // This subscription is removed in Dispose. Otherwise the static event would keep this
            // object reachable.
            ResourceService.LanguageChanged += new EventHandler(ResourceService_LanguageChanged);  
        }

        
        private void ResourceService_LanguageChanged(object sender, EventArgs e)
        {
            TitleName = ResourceService.GetString("TORTAVIA.NetView.AddIns.ServerAlarmLinkageAddin.LinkageText");
        }
        
        public override Control Control
        {
            get { return m_AlarmLinkageView; }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            base.Dispose();
            // Removal works with a new delegate because delegates compare equal by target and
            // method.
            ResourceService.LanguageChanged -= new EventHandler(ResourceService_LanguageChanged);
            m_AlarmLinkageView.Dispose();
        }
    }

}
