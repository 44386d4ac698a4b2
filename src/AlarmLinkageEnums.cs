namespace ServerAlarmLinkageAddin
{
    /// <summary>
    /// Tracks a linkage against its stored copy, in the same manner as a data row's state.
    /// </summary>
    public enum ItemState
    {
        Unchanged,
        Modified,
        Added,
        Deleted,
        Detached
    }

    /// <summary>
    /// Values start at 1, so a zero value is neither trigger.
    /// </summary>
    public enum Trigger
    {
        /// <summary>
        /// 报警产生
        /// </summary>
        AlarmArise = 1,
        /// <summary>
        /// 报警消除
        /// </summary>
        AlarmEliminated = 2
    }

}
