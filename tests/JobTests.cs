/*
 * Drives the alarm-linkage view through the menus, toolbars, context-menu commands and dialogs a
 * user would use, one test per job, each run on the shared UI thread by Ui.Run. A test seeds
 * server records with Ui.Store, opens the view with Ui.OpenView and picks an alarm device with
 * Ui.Select. It queues dialog answers with Ui.OnDialog before the click that opens the dialog,
 * then checks both the stored records (Ui.Stored) and the visible cells. The view is reused while
 * its workbench stays open, so tests that change grouping call NoGroup before they end.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ICSharpCode.Core;
using ICSharpCode.SharpDevelop.Gui;
using ServerAlarmLinkageAddin;
using TORTAVIA.NetView.Module;
using TORTAVIA.NetView.Module.Entity;
using Xunit;

/// <summary>One test per job, each through the host stand-in and on its own alarm device.</summary>
public class JobTests
{
    /// <summary>
    /// Flattens the visible rows into their sub-item texts, one array per row in display order, so
    /// a whole row can be matched with Assert.Contains.
    /// </summary>
    static string[][] Cells(ServerAlarmLinkageView view)
    {
        return Ui.Rows(view).Select(r => r.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
    }

    [Fact]
    public void MainMenuOpensTheViewOnceAndBringsItToTheFront()
    {
        Ui.Run(() =>
        {
            ServerAlarmLinkageView view = Ui.OpenView();
            // The view control sits in a tab page whose parent is the workbench's TabControl; a
            // second tab is selected so that reopening has something to switch away from.
            TabControl tabs = (TabControl)view.Parent.Parent;
            Assert.Equal("告警联动", tabs.SelectedTab.Text);
            tabs.TabPages.Add(new TabPage("other"));
            tabs.SelectedIndex = 1;

            // Opening again must return the same view and reselect tab 0 rather than add a view;
            // the extra tab is removed so later tests see one tab.
            Assert.Same(view, Ui.OpenView());
            Assert.Equal(0, tabs.SelectedIndex);
            tabs.TabPages.RemoveAt(1);
        });
    }

    [Fact]
    public void DeviceTreeShowsAlarmDevicesFollowsNewOnesAndMovesThroughHistory()
    {
        Ui.Run(() =>
        {
            ServerAlarmLinkageView view = Ui.OpenView();
            TreeView tree = Ui.Find<TreeView>(view);
            // Nodes walks the tree depth-first, so devices at any depth are checked; the first two
            // names must be listed and the last two must not.
            string[] names = Ui.Nodes(tree.Nodes).Select(n => n.Text).ToArray();
            Assert.Contains("一号喇叭", names);
            Assert.Contains("烟感", names);
            Assert.DoesNotContain("空局站", names);
            Assert.DoesNotContain("排风扇", names);

            EncoderDevice encoder = (EncoderDevice)ModuleManager.Instance.GetItem("30");
            // A camera added to ModuleManager after the view is open must get a node under its
            // encoder without the view being reopened.
            ModuleManager.Instance.AddItem(new CameraDevice { ID = "39", Name = "新摄像机", EncoderDevice = encoder, ParentOffice = encoder.ParentOffice });
            Assert.Equal("西区编码器", Ui.Nodes(tree.Nodes).Single(n => n.Text == "新摄像机").Parent.Text);

            // Only the navigation toolbar has a Back item; selecting 31 and then 32 gives the
            // history two entries to move through.
            ToolStrip bar = Ui.AllControls(view).OfType<ToolStrip>().Single(t => t.Items["Back"] != null);
            Ui.Select(view, "31");
            Ui.Select(view, "32");
            // Back returns to 31 and the linkage view follows it; Front goes to 32 again; Up then
            // selects the node above 32, which is expected to be encoder 30.
            bar.Items["Back"].PerformClick();
            Assert.Same(ModuleManager.Instance.GetItem("31"), view.LinkageView.AlarmDevice);
            bar.Items["Front"].PerformClick();
            Assert.Same(ModuleManager.Instance.GetItem("32"), tree.SelectedNode.Tag);
            bar.Items["Up"].PerformClick();
            Assert.Same(encoder, view.LinkageView.AlarmDevice);
        });
    }

    [Fact]
    public void SelectingADeviceShowsItsStoredRulesInEightColumnsAndStepSortsAsANumber()
    {
        Ui.Run(() =>
        {
            // Record arguments are alarm device, alarm type, trigger, linkage type, linkage
            // device, step and value; all four rules belong to device 11.
            Ui.Store(Ui.Record("11", "101", 1, "1", "12", 10, "2"), Ui.Record("11", "101", 1, "1", "11", 9, "1"),
                Ui.Record("11", "101", 2, "2", "15", 1, "1"), Ui.Record("11", "102", 0, "3", "11", 2, null));
            ServerAlarmLinkageView view = Ui.OpenView();
            Ui.Select(view, "11");

            string[][] rows = Cells(view);
            // The columns are alarm type, linkage type, trigger, linkage device, its encoder, its
            // office, value and step. For example, the first record (trigger 1, type 1, preset 2,
            // step 10) reads 告警产生, 预置位联动, "2 门口", "10"; trigger 0 shows an empty cell.
            Assert.Contains(new[] { "视频丢失", "预置位联动", "告警产生", "机房摄像机", "东区编码器", "东区局站", "2 门口", "10" }, rows);
            Assert.Contains(new[] { "视频丢失", "开关量输出联动", "告警消除", "警灯", "东区编码器", "东区局站", "打开", "1" }, rows);
            Assert.Contains(new[] { "移动侦测", "录像联动", "", "大门摄像机", "东区编码器", "东区局站", "录像", "2" }, rows);

            // Column 7 holds the step. As text the order would be 1, 10, 2, 9, so the expected 1,
            // 2, 9, 10 proves a numeric comparison.
            Ui.Call(Ui.List(view).Controls[0], "OnColumnClick", new ColumnClickEventArgs(7));
            Assert.Equal(new[] { "1", "2", "9", "10" }, Cells(view).Select(r => r[7]));
        });
    }

    [Fact]
    public void FaultTypeSubmenuOpensTheDialogWhoseOkSavesNumberedRules()
    {
        Ui.Run(() =>
        {
            ServerAlarmLinkageView view = Ui.OpenView();
            Ui.Select(view, "12");
            // The handler is queued before the submenu click because the dialog is modal and is
            // answered by the timer only after it is shown.
            Ui.OnDialog(form =>
            {
                Assert.Equal("视频丢失", ((AddLinkageForm)form).AlarmType.Name);
                // The expected records below show how the columns map: column 1 gives trigger 1,
                // column 2 gives trigger 2, and the check mark in column 3 gives a record rule
                // with trigger 0; 打开 is stored as state 1 and 关闭 as state 0.
                Ui.SetCell(form, "11", 1, "1 大门");
                Ui.SetCell(form, "11", 3, "√");
                Ui.SetCell(form, "15", 2, "打开");
                Ui.SetCell(form, "16", 1, "关闭");
                form.AcceptButton.PerformClick();
            });
            Ui.OpenFaultTypeMenu(view, 0);

            // Arise and record count in one sequence, cleared in another.
            Assert.Equal(new[] { "1/11/1/1/1", "2/15/2/1/1", "2/16/1/3/0", "3/11/0/2/" }, Ui.Stored("12"));
            // One row per saved rule shows that the list reloads after OK.
            Assert.Equal(4, Ui.Rows(view).Length);
        });
    }

    [Fact]
    public void PropertyCommandAndDoubleClickEditOneRuleThatOkSavesAndCancelLeaves()
    {
        Ui.Run(() =>
        {
            Ui.Store(Ui.Record("13", "201", 1, "1", "11", 1, "1"));
            ServerAlarmLinkageView view = Ui.OpenView();
            Ui.Select(view, "13");
            Ui.SelectRows(view, 0);

            // Cancel after changing the combo must leave both the stored record and the shown
            // preset "1 大门" as they were.
            Ui.OnDialog(form => { Ui.Find<ComboBox>(form).SelectedIndex = 1; form.CancelButton.PerformClick(); });
            // Double-clicking a selected row opens the same property dialog as the Property
            // command.
            Ui.Call(Ui.List(view), "OnDoubleClick", EventArgs.Empty);
            Assert.Equal(new[] { "1/11/1/1/1" }, Ui.Stored("13"));
            Assert.Equal("1 大门", Cells(view)[0][6]);

            Ui.OnDialog(form =>
            {
                Assert.Equal("开关量告警", Ui.AllControls(form).Single(c => c.Name == "lbAlarmType").Text);
                // Combo index 1 is preset 2, stored as value 2 and then shown as "2 停车场".
                Ui.Find<ComboBox>(form).SelectedIndex = 1;
                form.AcceptButton.PerformClick();
            });
            Ui.MenuItem(view, "Property").PerformClick();
            Assert.Equal(new[] { "1/11/1/1/2" }, Ui.Stored("13"));
            Assert.Equal("2 停车场", Cells(view)[0][6]);
        });
    }

    [Fact]
    public void DeleteAsksThenRemovesTheRuleAndMovesLaterStepsDown()
    {
        Ui.Run(() =>
        {
            // All four rules are trigger 1, with steps 1 to 4 on devices 15, 16, 33 and 11; device
            // 16 is the one named 警铃.
            Ui.Store(Ui.Record("14", "201", 1, "2", "15", 1, "1"), Ui.Record("14", "201", 1, "2", "16", 2, "1"), Ui.Record("14", "201", 1, "2", "33", 3, "0"),
                Ui.Record("14", "201", 1, "1", "11", 4, "1"));
            ServerAlarmLinkageView view = Ui.OpenView();
            Ui.Select(view, "14");
            // The row is found by its device column because the list's row order is not the stored
            // order.
            Ui.SelectRows(view, Array.FindIndex(Cells(view), r => r[3] == "警铃"));

            Ui.OnDialog(box => box.DialogResult = DialogResult.Yes);
            Ui.MenuItem(view, "Delete").PerformClick();

            // Removing step 2 moves the later steps down by one: device 33 goes from 3 to 2 and
            // camera 11 from 4 to 3, so no gap is left.
            Assert.Equal(new[] { "1/11/1/3/1", "2/15/1/1/1", "2/33/1/2/0" }, Ui.Stored("14"));
            Assert.Equal(new[] { "1", "2", "3" }, Cells(view).Select(r => r[7]).OrderBy(s => s));

            // A group header and a row under it, both selected: each rule is deleted once.
            Ui.MenuItem(view, "GroupByLinkageType").PerformClick();
            // A header row's RowIdentifier lists the rules of its group. The header with two items
            // is the output group (15 and 33), and the row after it is one of those same rules.
            int header = Array.FindIndex(Ui.Rows(view), r => ((BinaryComponents.SuperList.RowIdentifier)r.Tag).Items.Length == 2);
            Ui.SelectRows(view, header, header + 1);
            Ui.OnDialog(box => box.DialogResult = DialogResult.Yes);
            Ui.MenuItem(view, "Delete").PerformClick();
            Assert.Equal(new[] { "1/11/1/1/1" }, Ui.Stored("14"));
            // Grouping is reset so that later tests, and the layout saved on close, start
            // ungrouped.
            view.LinkageView.NoGroup();
        });
    }

    [Fact]
    public void GroupingCommandsInsertHeaderRowsAndAnAlarmTypeHeaderOpensTheDialog()
    {
        Ui.Run(() =>
        {
            Ui.Store(Ui.Record("22", "401", 1, "1", "11", 1, "1"), Ui.Record("22", "401", 2, "2", "15", 1, "1"));
            ServerAlarmLinkageView view = Ui.OpenView();
            Ui.Select(view, "22");
            // Only header rows carry a ColumnGroup in their RowIdentifier.
            Func<int> headers = () => Ui.Rows(view).Count(r => ((BinaryComponents.SuperList.RowIdentifier)r.Tag).ColumnGroup != null);

            Ui.MenuItem(view, "GroupByLinkageType").PerformClick();
            // Both rules share alarm type 401 but differ in linkage type and trigger. Three
            // headers match one alarm-type header plus two sub-headers, and grouping by alarm type
            // alone gives one; the layout test likewise sees two grouped columns after
            // GroupByTrigger.
            Assert.Equal(3, headers());
            Ui.MenuItem(view, "GroupByTrigger").PerformClick();
            Assert.Equal(3, headers());
            Ui.MenuItem(view, "NoGroup").PerformClick();
            Assert.Equal(0, headers());
            Ui.MenuItem(view, "GroupByAlarmType").PerformClick();
            Assert.Equal(1, headers());

            // Row 0 is the alarm-type header. Double-clicking it opens the add dialog for that
            // fault type instead of a rule's property dialog.
            Ui.SelectRows(view, 0);
            FaultType shown = null;
            Ui.OnDialog(form => { shown = ((AddLinkageForm)form).AlarmType; form.CancelButton.PerformClick(); });
            Ui.Call(Ui.List(view), "OnDoubleClick", EventArgs.Empty);
            Assert.Equal("喇叭故障", shown.Name);
            view.LinkageView.NoGroup();
        });
    }

    [Fact]
    public void StepEditorMovesAnOutputRuleUpWithinItsSequence()
    {
        Ui.Run(() =>
        {
            // Trigger 1 runs 15 then 16, while trigger 2 has only 33.
            Ui.Store(Ui.Record("10", "301", 1, "2", "15", 1, "1"), Ui.Record("10", "301", 1, "2", "16", 2, "1"), Ui.Record("10", "301", 2, "2", "33", 1, "0"));
            ServerAlarmLinkageView view = Ui.OpenView();
            Ui.Select(view, "10");

            Ui.OnDialog(form =>
            {
                ListView list = Ui.Find<ListView>(form);
                list.Items.Cast<ListViewItem>().Single(i => i.SubItems[2].Text == "警铃").Selected = true;
                // btUp swaps 警铃 (device 16, step 2) with 警灯 (device 15, step 1) inside trigger 1;
                // the trigger-2 rule keeps its step 1.
                Ui.AllControls(form).OfType<Button>().Single(b => b.Name == "btUp").PerformClick();
                Ui.AllControls(form).OfType<Button>().Single(b => b.Name == "btOk").PerformClick();
            });
            Ui.MenuItem(view, "EditDOStep").PerformClick();

            Assert.Equal(new[] { "2/15/1/2/1", "2/16/1/1/1", "2/33/2/1/0" }, Ui.Stored("10"));
            Assert.Equal("1", Cells(view).Single(r => r[3] == "警铃")[7]);
        });
    }

    [Fact]
    public void ListLayoutIsSavedOnCloseAndRestoredOnOpen()
    {
        Ui.Run(() =>
        {
            ServerAlarmLinkageView view = Ui.OpenView();
            // A changed width and grouping must be saved when the workbench closes and restored in
            // the new view that reopening builds.
            Ui.List(view).Columns[1].Width = 123;
            view.LinkageView.GroupByTrigger();
            Ui.CloseWorkbench();

            view = Ui.OpenView();
            Assert.Equal(123, Ui.List(view).Columns[1].Width);
            Assert.Equal(2, Ui.List(view).Columns.GroupedItems.Count);
            view.LinkageView.NoGroup();
        });
    }

    [Fact]
    public void TextsFollowTheLanguageChangedEvent()
    {
        Ui.Run(() =>
        {
            ServerAlarmLinkageView view = Ui.OpenView();
            IViewContent content = WorkbenchSingleton.Workbench.ViewContentCollection.Single();
            // Both texts are overwritten first, so the assertions pass only if the LanguageChanged
            // handler rewrites them.
            content.TitleName = "x";
            Ui.List(view).Columns[7].Caption = "x";

            // Setting ResourceService.Language raises its LanguageChanged event.
            ResourceService.Language = "zh-CN";
            Assert.Equal("告警联动", content.TitleName);
            Assert.Equal("执行步骤", Ui.List(view).Columns[7].Caption);
        });
    }
}
