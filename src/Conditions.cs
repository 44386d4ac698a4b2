/*
 * Decides whether list-related commands are enabled, by checking the state of the ListControl
 * passed in as the caller. Each evaluator casts the caller and returns false when it is not a
 * ListControl. The checks are, in order of the classes: the list is enabled, it has any selection,
 * its first selected entry has no ColumnGroup, and it has any items. The condition argument is
 * never read, and three of the evaluators turn any exception into false.
 */
using ICSharpCode.Core;

using ICSharpCode.SharpDevelop.Gui;

using BinaryComponents.SuperList;
namespace ServerAlarmLinkageAddin
{
    public class AlarmDeviceConditionEvaluator : IConditionEvaluator
    {
        #region IConditionEvaluator 成员

        public bool IsValid(object caller, Condition condition)
        {
            // A null caller, or any other type, makes the cast give null and the method returns
            // false.
            ListControl listControl = caller as ListControl;
            if (listControl != null && listControl.Enabled)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
    public class DeleteConditionEvaluator : IConditionEvaluator
    {
        #region IConditionEvaluator 成员

        public bool IsValid(object caller, Condition condition)
        {
            try
            {
                ListControl listControl = caller as ListControl;
                // Any selection passes, including entries that carry a ColumnGroup.
                if ((listControl != null) && listControl.SelectedItems.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                // Any exception while reading the list state counts as not valid, so the check
                // never throws into its caller.
                return false;
            }
        }

        #endregion
    }
    public class PropertyConditionEvaluator : IConditionEvaluator
    {
        #region IConditionEvaluator 成员

        public bool IsValid(object caller, Condition condition)
        {
            try
            {
                ListControl listControl = caller as ListControl;
                // Only the first selected entry is checked, so a selection led by an entry with a
                // ColumnGroup fails even if later entries have none.
                if (listControl != null && listControl.SelectedItems.Count > 0 && listControl.SelectedItems[0].ColumnGroup == null)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
    public class HasDataConditionEvaluator : IConditionEvaluator
    {
        #region IConditionEvaluator 成员

        public bool IsValid(object caller, Condition condition)
        {
            try
            {
                ListControl listControl = caller as ListControl;
                // Counts all items, whether or not any are selected.
                if ((listControl != null) && (listControl.Items.Count > 0))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
