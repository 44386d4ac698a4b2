/*
 * Shows the alarm linkage view, either by selecting an open one or by creating one. The static
 * constructor registers the add-in's string resources before the command is first used.
 */
using System;
using System.Windows.Forms;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop.Gui;

namespace ServerAlarmLinkageAddin
{
    public class ShowAlarmLinkageCommand : AbstractMenuCommand
    {
        static ShowAlarmLinkageCommand()
        {
            ICSharpCode.Core.ResourceService.RegisterStrings("ServerAlarmLinkageAddin.StringResources", typeof(ShowAlarmLinkageCommand).Assembly);
        }
        public override void Run()
        {
            try
            {
                // The first match is brought to the front and the method returns, so a second view
                // is not created when one is already open.
                foreach (IViewContent viewContent in WorkbenchSingleton.Workbench.ViewContentCollection)
                {
                    if (viewContent is ServerAlarmLinkageViewContent)
                    {
                        viewContent.WorkbenchWindow.SelectWindow();
                        return;
                    }
                }
                ServerAlarmLinkageViewContent view = new ServerAlarmLinkageViewContent();
                WorkbenchSingleton.Workbench.ShowView(view);
            }
            catch (Exception e)
            {
                MessageService.ShowError(e.Message);
            }
        }
    }
}
