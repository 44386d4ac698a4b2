using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ICSharpCode.Core;
using TORTAVIA.NetView.Module;
using TORTAVIA.NetView.Module.Collection;
using TORTAVIA.NetView.Module.Entity;

namespace ServerAlarmLinkageAddin
{
	/// <summary>
	/// Builds the fault-type submenu for the device currently selected in the alarm linkage view;
	/// each item opens the add-linkage dialog for that device and fault type.
	/// </summary>
	public class ToolStripItemBuilder : ISubmenuBuilder
	{
        private Device m_alarmDevice;
		void tsm_Click(object sender, EventArgs e)
		{
        	try
            {
                ToolStripMenuItem tsm = sender as ToolStripMenuItem;
               
                if(tsm != null)
                {
                    FaultType ft = tsm.Tag as FaultType;
                    // The device is read from the field at click time, so it is whichever device
                    // the last submenu build saw, not necessarily the one selected now.
                    AddLinkageForm frm = new AddLinkageForm(m_alarmDevice,ft);
                    frm.ShowDialog();
                    frm.Dispose();
                    
                }
                
            }catch(Exception ee)
            {
            	MessageService.ShowError(ee.Message);
                return;
            }
		}

        

        public ToolStripItem[] BuildSubmenu(ICSharpCode.Core.Codon codon, object owner)
        {
            List<ToolStripItem> lst = new List<ToolStripItem>();


            ServerAlarmLinkageView control = ServerAlarmLinkageViewContent.Instance.Control as ServerAlarmLinkageView;
            // Captured here so the click handler, which gets only the menu item, knows which
            // device the linkage is for.
            m_alarmDevice = control.LinkageView.AlarmDevice;


            // With no device selected the submenu is built empty rather than failing.
            if (m_alarmDevice != null)
            {
                IDNameCollection<FaultType> faultTypes = Alarm.GetFaultTypes(m_alarmDevice.GetType());
                foreach (FaultType ft in faultTypes)
                {
                    ToolStripMenuItem tsm = new ToolStripMenuItem();
                    tsm.Name = ft.Name;
                    tsm.Text = ft.Name;
                    try
                    {
                        // A missing bitmap only loses the icon; the error is logged so one bad
                        // resource key does not stop the rest of the menu.
                        tsm.Image = ResourceService.GetBitmap("TORTAVIA.NetView." + ft.GetType().Name);
                    }catch(Exception ee)
                    {
                        LoggingService.Error(ee);
                    }
                    // The fault type travels in Tag so the shared click handler can tell the items
                    // apart.
                    tsm.Tag = ft;
                    tsm.Click += new EventHandler(tsm_Click);
                    lst.Add(tsm);
                }
            }

            return lst.ToArray();
        }


	}
}
