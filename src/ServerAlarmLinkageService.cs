/*
 * Holds the fixed set of linkage registers, in which each linkage's Name is looked up by its ID,
 * and turns a Trigger into localized text.
 */
using System;

using ICSharpCode.Core;
using TORTAVIA.NetView.Module.Collection;

namespace ServerAlarmLinkageAddin
{
    /// <summary>
    /// The registered linkage kinds, keyed by the stored linkage_type, and the trigger texts.
    /// </summary>
    public static class ServerAlarmLinkageService
    {
        /// <summary>
        /// Built once by the static initializer. A linkage type that is not added here has no
        /// register to supply its name.
        /// </summary>
        private static readonly IDNameCollection<IAlarmLinkageRegister> m_Registers = new IDNameCollection<IAlarmLinkageRegister>
        {
            new PresetPositionLinkageRegister(),
            new DOLinkageRegister(),
            new RecordLinkageRegister()
        };

        public static IDNameCollection<IAlarmLinkageRegister> Registers
        {
            get { return m_Registers; }
        }

        /// <summary>
        /// 告警产生 / 告警消除; empty for no trigger (0).
        /// </summary>
        public static string GetTriggerString(Trigger trigger)
        {
            switch (trigger)
            {
                case Trigger.AlarmArise:
                    return ResourceService.GetString("ServerAlarmLinkageAddin.AlarmArise");
                case Trigger.AlarmEliminated:
                    return ResourceService.GetString("ServerAlarmLinkageAddin.AlarmEliminate");
                // Trigger 0, as a record linkage carries, and any other undefined value fall here.
                default:
                    return String.Empty;
            }
        }
    }
}
