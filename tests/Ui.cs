/*
 * Hosts every test on one STA background thread that runs queued actions in order, so WinForms
 * controls are created and used on the thread that owns them. The first action starts the host
 * program with the add-in file and a new temp config path, then starts a 50 ms timer that hands
 * each new modal dialog to the next handler queued by OnDialog. A modal form shown with no handler
 * left is recorded and cancelled, and Run then fails the test. The other helpers find controls,
 * click items as a user would, and write or read alarm-linkage records through DataService.Proxy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ListControl = BinaryComponents.SuperList.ListControl;
using ICSharpCode.SharpDevelop.Gui;
using NetViewHost;
using ServerAlarmLinkageAddin;
using TORTAVIA.NetView.Controls;
using TORTAVIA.NetView.Module;
using TORTAVIA.NetView.Module.Entity;
using TORTAVIA.NetView.Proxy;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs each test on one UI thread, with the add-in loaded into the host stand-in as it starts it,
/// and answers the modal dialogs a test expects.
/// </summary>
static class Ui
{
    /// <summary>
    /// Work for the UI thread; callers only add to it, and the UI thread runs each item in turn.
    /// </summary>
    static readonly BlockingCollection<Action> s_Work = new BlockingCollection<Action>();
    /// <summary>
    /// Dialog handlers in the order the dialogs are expected.
    /// </summary>
    static readonly Queue<Action<Form>> s_Dialogs = new Queue<Action<Form>>();
    /// <summary>
    /// Forms already answered, so a dialog still open on a later tick is not answered twice.
    /// </summary>
    static readonly HashSet<Form> s_Seen = new HashSet<Form>();
    /// <summary>
    /// Descriptions of dialogs that opened with no handler; Run checks and clears them after each
    /// test.
    /// </summary>
    static readonly List<string> s_Unexpected = new List<string>();
    /// <summary>
    /// Kept between tests; OpenView creates a new one only when it is null or disposed.
    /// </summary>
    static WorkbenchForm s_Workbench;

    static Ui()
    {
        // Runs forever; as a background thread it does not keep the test process alive.
        Thread thread = new Thread(() => { foreach (Action a in s_Work.GetConsumingEnumerable()) a(); });
        thread.IsBackground = true;
        // WinForms needs a single-threaded apartment for things such as the clipboard, drag and
        // drop and common dialogs.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        s_Work.Add(() =>
        {
            // The GUID gives each process its own config path.
            string config = Path.Combine(Path.GetTempPath(), "alarm-linkage-tests-" + Guid.NewGuid().ToString("N"));
            Program.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerAlarmLinkageAddin.addin"), config);
            // A WinForms timer also ticks inside a dialog's modal loop, which is how a dialog
            // opened by a test step is answered while that step is blocked in ShowDialog.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate { AnswerDialogs(); };
            timer.Start();
        });
    }

    /// <summary>
    /// Queues the test and blocks the caller for up to 60 seconds. An exception is caught on the UI
    /// thread and rethrown here wrapped, with the original as inner exception. Leftover handlers
    /// are cleared so they cannot answer the next test's dialogs.
    /// </summary>
    public static void Run(Action test)
    {
        Exception error = null;
        using (ManualResetEventSlim done = new ManualResetEventSlim())
        {
            s_Work.Add(() =>
            {
                try { test(); } catch (Exception e) { error = e; }
                s_Dialogs.Clear();
                done.Set();
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "The test did not finish: a dialog is left open.");
        }
        if (error != null)
            throw new Exception(error.Message, error);
        // Unexpected dialogs fail the test only after the test body has passed.
        string[] unexpected = s_Unexpected.ToArray();
        s_Unexpected.Clear();
        Assert.Empty(unexpected);
    }

    /// <summary>The next modal dialog that opens is handed to this action.</summary>
    public static void OnDialog(Action<Form> handler) { s_Dialogs.Enqueue(handler); }

    static void AnswerDialogs()
    {
        // ToArray takes a snapshot because cancelling a form here changes OpenForms.
        foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
        {
            // Non-modal or hidden forms are skipped, and Add returns false for a form answered on
            // an earlier tick.
            if (!form.Modal || !form.Visible || !s_Seen.Add(form))
                continue;
            // BeginInvoke runs the handler after this tick returns, from the dialog's own message
            // loop, so a handler can open and answer a nested dialog.
            if (s_Dialogs.Count > 0)
                form.BeginInvoke(s_Dialogs.Dequeue(), form);
            else
            {
                s_Unexpected.Add(form.GetType().Name + ": " + string.Join(" ", AllControls(form).Select(c => c.Text)));
                // Setting DialogResult on a modal form closes it.
                form.DialogResult = DialogResult.Cancel;
            }
        }
    }

    public static void Pump()
    {
        // Several rounds let messages posted while earlier ones were handled run as well.
        for (int i = 0; i < 5; i++)
            Application.DoEvents();
    }

    /// <summary>Opens the view from the main menu, as the user does, in a workbench that is shown.</summary>
    public static ServerAlarmLinkageView OpenView()
    {
        if (s_Workbench == null || s_Workbench.IsDisposed)
        {
            s_Workbench = new WorkbenchForm();
            s_Workbench.Show();
        }
        // Single fails if the click opened a second view instead of reusing the first.
        MainMenuItem("ShowAlarmLinkage").PerformClick();
        Pump();
        return (ServerAlarmLinkageView)WorkbenchSingleton.Workbench.ViewContentCollection.Single().Control;
    }

    public static void CloseWorkbench()
    {
        s_Workbench.Close();
        Pump();
    }

    public static ToolStripMenuItem MainMenuItem(string name)
    {
        // Expects exactly one top-level menu item; Single throws otherwise.
        return (ToolStripMenuItem)s_Workbench.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single().DropDownItems[name];
    }

    public static IEnumerable<Control> AllControls(Control parent)
    {
        // Yields in pre-order, each control before its children.
        foreach (Control c in parent.Controls)
        {
            yield return c;
            foreach (Control child in AllControls(c))
                yield return child;
        }
    }

    public static T Find<T>(Control parent) where T : Control
    {
        return AllControls(parent).OfType<T>().First();
    }

    public static ListControl List(ServerAlarmLinkageView view) { return Find<ListControl>(view.LinkageView); }

    /// <summary>The list's rows as the user sees them.</summary>
    public static ListViewItem[] Rows(ServerAlarmLinkageView view)
    {
        // The ListControl keeps its visible rows, group headers included, in the ListView at
        // Controls[0].
        return ((ListView)List(view).Controls[0]).Items.Cast<ListViewItem>().ToArray();
    }

    public static ToolStripItem ToolItem(ServerAlarmLinkageView view, string name)
    {
        return AllControls(view.LinkageView).OfType<ToolStrip>().Single().Items[name];
    }

    public static ToolStripItem MenuItem(ServerAlarmLinkageView view, string name)
    {
        // The menu is shown and then closed, so the item is read after the menu has gone through
        // an opening, as on a right click.
        ContextMenuStrip menu = List(view).ContextMenuStrip;
        menu.Show(List(view), 0, 0);
        menu.Close();
        return menu.Items[name];
    }

    /// <summary>Opens the toolbar's fault-type submenu and picks one, as the user does.</summary>
    public static void OpenFaultTypeMenu(ServerAlarmLinkageView view, int index)
    {
        // The dropdown is shown first, as a user would open it; the index picks a fault type in
        // menu order.
        ToolStripDropDownItem add = (ToolStripDropDownItem)ToolItem(view, "AddLinkage");
        add.ShowDropDown();
        add.DropDownItems[index].PerformClick();
        add.HideDropDown();
    }

    /// <summary>Writes a cell of the add-linkage dialog, as its in-cell editor does.</summary>
    public static void SetCell(Form form, string deviceId, int column, string text)
    {
        // Finds the dialog row tagged with the ModuleManager item by reference and writes its
        // sub-item text, which the dialog reads when OK is clicked.
        TreeListViewHelper.GetNodeByTag(Find<TreeListViewEx>(form), ModuleManager.Instance.GetItem(deviceId)).SubItems[column].Text = text;
    }

    /// <summary>Selects the device's node in the view's device tree, as a click does.</summary>
    public static void Select(ServerAlarmLinkageView view, string deviceId)
    {
        TreeView tree = Find<TreeView>(view);
        // Nodes are matched by reference to the ModuleManager item; First throws if the device has
        // no node. Pump lets the selection's events update the list.
        tree.SelectedNode = Nodes(tree.Nodes).First(n => n.Tag == ModuleManager.Instance.GetItem(deviceId));
        Pump();
    }

    public static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
    {
        foreach (TreeNode node in nodes)
        {
            yield return node;
            foreach (TreeNode child in Nodes(node.Nodes))
                yield return child;
        }
    }

    public static void SelectRows(ServerAlarmLinkageView view, params int[] rows)
    {
        // Every row is set, so rows not listed are deselected; an index past the end matches
        // nothing.
        ListViewItem[] items = Rows(view);
        for (int i = 0; i < items.Length; i++)
            items[i].Selected = rows.Contains(i);
    }

    public static object Call(object target, string method, params object[] args)
    {
        // Finds public or non-public instance methods by name, which reaches protected handlers
        // such as OnColumnClick and OnDoubleClick.
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }

    /// <summary>Stores records on the server stand-in, as another client would.</summary>
    public static void Store(params string[] records)
    {
        // All records are sent in a single set request.
        DataService.Proxy.ProcessToDataSet("<Request code=\"51439\"><IE_COMMON_ALARM_LINKAGE_SET>"
            + string.Concat(records.Select(r => "<ALARM_LINKAGE_RECORD>" + r + "</ALARM_LINKAGE_RECORD>"))
            + "</IE_COMMON_ALARM_LINKAGE_SET></Request>");
    }

    /// <summary>The server's records of one alarm device, as "linkage_type/linkage_device_id/trigger/step/value".</summary>
    public static string[] Stored(string alarmDeviceId)
    {
        ProtocolBuilder builder = new ProtocolBuilder(51437);
        builder.CreateNode("IE_COMMON_ALARM_LINKAGE_QUERY").AddAttribute("alarm_device_id", alarmDeviceId);
        System.Data.DataTable table = DataService.Proxy.ProcessToDataSet(builder.GetXML()).Tables[0];
        // A column that is missing, or null in a row, adds nothing, and the lines are sorted so
        // that the server's row order does not matter. For example, a preset rule on camera 11
        // with trigger 1, step 1 and preset 1 reads "1/11/1/1/1".
        return table.Rows.Cast<System.Data.DataRow>().Select(r => r["linkage_type"] + "/" + r["linkage_device_id"] + "/" + r["trigger"] + "/" + r["step"]
            + "/" + (table.Columns.Contains("preset_id") ? r["preset_id"] : "") + (table.Columns.Contains("do_state") ? r["do_state"] : "")).OrderBy(s => s).ToArray();
    }

    public static string Record(string alarmDevice, string alarmType, int trigger, string linkageType, string linkageDevice, int step, string value)
    {
        // Linkage type "1" carries preset_id and every other type carries do_state; a null value
        // leaves the element out, as for a record rule.
        string valueName = linkageType == "1" ? "preset_id" : "do_state";
        return "<alarm_device_id>" + alarmDevice + "</alarm_device_id><alarm_type>" + alarmType + "</alarm_type><trigger>" + trigger
            + "</trigger><linkage_type>" + linkageType + "</linkage_type><linkage_device_id>" + linkageDevice + "</linkage_device_id><step>" + step + "</step>"
            + (value == null ? "" : "<" + valueName + ">" + value + "</" + valueName + ">");
    }
}
