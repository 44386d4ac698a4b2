/*
 * Menu commands for the alarm linkage list. Each Run takes the control of the shared
 * ServerAlarmLinkageViewContent instance and casts it to ServerAlarmLinkageView. If the cast gives
 * null, the command does nothing; otherwise it forwards to the view's LinkageView. Any exception
 * is shown to the user as an error message and is not passed on. Delete asks for confirmation
 * first, the step command opens a modal form for the view's alarm device, and the property command
 * edits the linkage of the first selected row.
 */
using System;
using System.Text;

using System.Windows.Forms;
using ICSharpCode.Core;
using BinaryComponents.SuperList;
using ListControl = BinaryComponents.SuperList.ListControl;
using ICSharpCode.SharpDevelop.Gui;
using TORTAVIA.NetView.Utility;

namespace ServerAlarmLinkageAddin
{
    #region --ListView告警联动相关的菜单命令---
    public class DeleteCommand : AbstractMenuCommand
    {
        /// <summary>
        /// 执行
        /// </summary>
        public override void Run()
        {
            try
            {
                // If Instance is null, reading Control throws, and the catch below shows that as
                // an error.
                ServerAlarmLinkageView view = ServerAlarmLinkageViewContent.Instance.Control as ServerAlarmLinkageView;
                if (view != null)
                {
                    // Deletion goes ahead only when the user confirms the question, whose text is
                    // looked up in the resource service under this key.
                    if (MessageService.AskQuestion(ResourceService.GetString("ServerAlarmLinkageAddin.AskBeforeDelete")))
                    {
                        // Acts on whatever is selected in the linkage list at the moment the user
                        // confirms.
                        view.LinkageView.DeleteSelections();
                    }
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(e.Message);
            }
            
        }
    }
    /// <summary>
    /// 按告警类型分组命令
    /// </summary>
    public class GroupByAlarmTypeCommand : AbstractMenuCommand
    {
        /// <summary>
        /// 执行
        /// </summary>
        public override void Run()
        {
            try
            {
                ServerAlarmLinkageView view = ServerAlarmLinkageViewContent.Instance.Control as ServerAlarmLinkageView;
                if (view != null)
                {
                    // The grouping commands below repeat this pattern and differ only in which
                    // grouping method of LinkageView they call.
                    view.LinkageView.GroupByAlarmType();
                }
            }
            catch (Exception e)
            {

                MessageService.ShowError(e.Message);
            }
            
        }

    }
    public class GroupByLinkageTypeCommand : AbstractMenuCommand
    {
        /// <summary>
        /// 执行
        /// </summary>
        public override void Run()
        {
            try
            {
                ServerAlarmLinkageView view = ServerAlarmLinkageViewContent.Instance.Control as ServerAlarmLinkageView;
                if (view != null)
                {
                    view.LinkageView.GroupByLinkageType();
                }
            }
            catch (Exception e)
            {

                MessageService.ShowError(e.Message);
            }

        }

    }
    public class GroupByTriggerCommand : AbstractMenuCommand
    {
        /// <summary>
        /// 执行
        /// </summary>
        public override void Run()
        {
            try
            {
                ServerAlarmLinkageView view = ServerAlarmLinkageViewContent.Instance.Control as ServerAlarmLinkageView;
                if (view != null)
                {
                    view.LinkageView.GroupByTrigger();
                }
            }
            catch (Exception e)
            {

                MessageService.ShowError(e.Message);
            }

        }

    }
    public class NoGroupCommand : AbstractMenuCommand
    {
        /// <summary>
        /// 执行
        /// </summary>
        public override void Run()
        {
            try
            {
                ServerAlarmLinkageView view = ServerAlarmLinkageViewContent.Instance.Control as ServerAlarmLinkageView;
                if (view != null)
                {
                    view.LinkageView.NoGroup();
                }
            }
            catch (Exception e)
            {

                MessageService.ShowError(e.Message);
            }

        }

    }
    public class EditDOStepCommand : AbstractMenuCommand
    {
        /// <summary>
        /// 执行
        /// </summary>
        public override void Run()
        {
            try
            {
                ServerAlarmLinkageView view = ServerAlarmLinkageViewContent.Instance.Control as ServerAlarmLinkageView;
                if (view != null)
                {
                    ServerAlarmLinkageAddin.Src.StepEditForm form = new ServerAlarmLinkageAddin.Src.StepEditForm();
                    // The device shown by the list is handed to the form before it opens, so the
                    // dialog works on that device.
                    form.AlarmDevice = view.LinkageView.AlarmDevice;
                    form.ShowDialog();
                    // A form shown with ShowDialog is not disposed when it closes, so it is
                    // disposed here. If ShowDialog throws, this line is skipped and the catch
                    // reports the error.
                    form.Dispose();
                }
            }
            catch (Exception e)
            {

                MessageService.ShowError(e.Message);
            }

        }

    }
    public class ShowPropertyCommand : AbstractMenuCommand
    {
        /// <summary>
        /// 执行
        /// </summary>
        public override void Run()
        {
            try
            {
                ServerAlarmLinkageView view = ServerAlarmLinkageViewContent.Instance.Control as ServerAlarmLinkageView;
                if (view != null)
                {
                   // The owner is treated as the list the menu belongs to. The next line repeats
                   // the check done by PropertyConditionEvaluator.
                   ListControl listControl =  (this.Owner as ListControl);
                   if ((listControl.SelectedItems.Count > 0) && (listControl.SelectedItems[0].ColumnGroup == null))
                   {
                       // For an entry without a ColumnGroup, Items[0] holds the bound object. The
                       // as-cast gives null for any other type, and that null is passed on
                       // unchanged.
                       AlarmLinkage alarmLinkage = listControl.SelectedItems[0].Items[0] as AlarmLinkage;
                       view.LinkageView.EditALinkage(alarmLinkage);
                   }

                }
            }
            catch (Exception e)
            {

                // Only the exception message is shown, not its type or stack trace.
                MessageService.ShowError(e.Message);
            }

        }

    }
    #endregion
}
