/*
 * Checks the rules under the jobs directly: how AlarmLinkagePropertyBag tracks each rule's
 * ItemState and what Save sends, and how the view drops stored rows it cannot resolve. It also
 * checks that the add dialog leaves nothing behind when an output label cannot be read, and how
 * the condition evaluators read a ListControl's state. Like the job tests, each test runs through
 * Ui.Run and reads the server through Ui.Stored.
 */
using System.Linq;
using System.Windows.Forms;
using BinaryComponents.SuperList;
using ServerAlarmLinkageAddin;
using TORTAVIA.NetView.Module;
using TORTAVIA.NetView.Module.Entity;
using Xunit;
using ListControl = BinaryComponents.SuperList.ListControl;

/// <summary>The rules the jobs rest on: rule states, stored rows, the dialog's rollback, the evaluators.</summary>
public class RuleTests
{
    [Fact]
    public void PropertyBagTracksAddedDeletedAndReAddedRulesAndSaveSendsThem()
    {
        Ui.Run(() =>
        {
            // The device is built here and not added to ModuleManager; only its bag and its
            // records under ID 90 are used.
            CameraDevice alarmDevice = new CameraDevice { ID = "90" };
            FaultType type = Alarm.GetFaultTypes(typeof(CameraDevice))["101"];
            AlarmLinkagePropertyBag bag = alarmDevice.PropertyBags.GetPropertyBag<AlarmLinkagePropertyBag>();
            RecordLinkage added = new RecordLinkage(alarmDevice, type, (CameraDevice)ModuleManager.Instance.GetItem("11"));
            RecordLinkage saved = new RecordLinkage(alarmDevice, type, (CameraDevice)ModuleManager.Instance.GetItem("12"));

            // An unsaved rule that is added and then deleted becomes Detached and leaves the list,
            // so Save never sends it.
            bag.AddAlarmLinkage(added);
            bag.DeleteAlarmLinkage(added);
            Assert.Equal(ItemState.Detached, added.ActiveState);
            Assert.False(bag.AlarmLinkages.Contains(added));

            bag.AddAlarmLinkage(saved);
            bag.Save();
            // The saved rule is a record rule (type 3) on camera 12, with trigger 0, step 0 and no
            // value.
            Assert.Equal(new[] { "3/12/0/0/" }, Ui.Stored("90"));
            bag.DeleteAlarmLinkage(saved);
            // Deleting and re-adding a rule that is already saved leaves it Modified rather than
            // Added.
            bag.AddAlarmLinkage(saved);
            Assert.Equal(ItemState.Modified, saved.ActiveState);

            bag.DeleteAlarmLinkage(saved);
            // Saving a deleted rule removes its server record and drops it from the bag's list.
            bag.Save();
            Assert.Empty(Ui.Stored("90"));
            Assert.Equal(0, bag.AlarmLinkages.Count);
        });
    }

    [Fact]
    public void StoredRowsOfAnUnknownKindFaultTypeOrDeviceAreLeftOut()
    {
        Ui.Run(() =>
        {
            // Only the first record resolves. The others use linkage type 9, alarm type 999 or
            // device 999 and must be skipped without any dialog, since Run fails on unexpected
            // ones.
            Ui.Store(Ui.Record("21", "501", 1, "2", "15", 1, "1"), Ui.Record("21", "501", 1, "9", "15", 1, "1"),
                Ui.Record("21", "999", 1, "2", "15", 1, "1"), Ui.Record("21", "501", 1, "2", "999", 1, "1"));
            ServerAlarmLinkageView view = Ui.OpenView();
            Ui.Select(view, "21");
            Assert.Equal("警灯", Ui.Rows(view).Single().SubItems[3].Text);
        });
    }

    [Fact]
    public void DialogRollsBackWhenAnOutputLabelCannotBeRead()
    {
        Ui.Run(() =>
        {
            ServerAlarmLinkageView view = Ui.OpenView();
            Ui.Select(view, "20");
            string error = null;
            Ui.OnDialog(form =>
            {
                // Camera 11's preset rule is set before the unreadable "?" for output 15, so the
                // checks below show that the earlier rule is rolled back too.
                Ui.SetCell(form, "11", 1, "1 大门");
                Ui.SetCell(form, "15", 1, "?");
                // Queued inside the handler so that it answers the error box OK opens; the box's
                // texts are kept to prove a message was shown.
                Ui.OnDialog(box => { error = string.Join(" ", Ui.AllControls(box).Select(c => c.Text)); box.DialogResult = DialogResult.OK; });
                form.AcceptButton.PerformClick();
                // The failed OK leaves the dialog open, so Cancel is what closes it.
                form.CancelButton.PerformClick();
            });
            Ui.OpenFaultTypeMenu(view, 0);

            Assert.NotNull(error);
            Assert.Empty(Ui.Stored("20"));
            Assert.Equal(0, ((ModuleManager.Instance.GetItem("20") as Device).PropertyBags.GetPropertyBag<AlarmLinkagePropertyBag>()).AlarmLinkages.Count);
        });
    }

    [Fact]
    public void EvaluatorsFollowTheListsStateSelectionAndRowKind()
    {
        Ui.Run(() =>
        {
            // The inner ListView at Controls[0] holds the visible rows that the evaluators look
            // at.
            ListControl list = new ListControl();
            list.Columns.Add(new Column("A", "A", 50, item => item));
            AlarmDeviceConditionEvaluator device = new AlarmDeviceConditionEvaluator();
            DeleteConditionEvaluator delete = new DeleteConditionEvaluator();
            PropertyConditionEvaluator property = new PropertyConditionEvaluator();
            HasDataConditionEvaluator hasData = new HasDataConditionEvaluator();

            // The device evaluator is false when the caller is not a ListControl or the list is
            // disabled.
            Assert.True(device.IsValid(list, null));
            Assert.False(device.IsValid("list", null));
            list.Enabled = false;
            Assert.False(device.IsValid(list, null));

            // With no items there is no data and nothing to delete.
            Assert.False(hasData.IsValid(list, null));
            Assert.False(delete.IsValid(list, null));
            list.Items.AddRange(new object[] { "x", "y" });
            Assert.True(hasData.IsValid(list, null));

            ListView rows = (ListView)list.Controls[0];
            rows.Items[0].Selected = true;
            Assert.True(delete.IsValid(list, null));
            Assert.True(property.IsValid(list, null));
            Assert.False(property.IsValid("list", null));

            // Once a column is grouped, row 0 is no longer a plain item row, and Property refuses
            // it even while it is selected.
            list.Columns.GroupedItems.Add(list.Columns[0]);
            rows.Items[0].Selected = true;
            Assert.False(property.IsValid(list, null));
        });
    }
}
