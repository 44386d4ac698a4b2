/*
 * Base type for one alarm linkage: the alarm device and fault type it reacts to, the linked
 * device, the trigger and its step within that trigger. Its ActiveState is what the property bag
 * and the Step setter use to decide what is sent to the server. The virtual ID, Name, XML and
 * display-string members return empty strings here and are meant for derived linkages to override.
 */
using System;

using TORTAVIA.NetView.Module;
using TORTAVIA.NetView.Module.Entity;
using TORTAVIA.NetView.Utility;

namespace ServerAlarmLinkageAddin
{
    public class AlarmLinkage : EditableObject
    {
        #region 字段
        ItemState m_ActiveState;
        FaultType m_AlarmType;
        Device m_AlarmDevice;
        Device m_LinkageDevice;
        Trigger m_Trigger;
        //每个告警触发（产生或消除）时的联动顺序
        private Int32 m_Step;
        #endregion

        #region 属性

        /// <summary>
        /// 指示该联动在实体集中的活动状态
        /// </summary>
        public ItemState ActiveState
        {
            get { return m_ActiveState; }
            // Settable from this assembly as well as from derived types; the property bag drives
            // the Added, Deleted and Detached transitions through it.
            protected internal set { m_ActiveState = value; }
        }

        /// <summary>
        /// 被联动告警类型
        /// </summary>
        public FaultType AlarmType
        {
            get { return m_AlarmType; }
            protected set { m_AlarmType = value; }
        }

        /// <summary>
        /// 被联动告警设备
        /// </summary>
        public Device AlarmDevice
        {
            get { return m_AlarmDevice; }
            protected set { m_AlarmDevice = value; }
        }

        /// <summary>
        /// 联动设备
        /// </summary>
        public Device LinkageDevice
        {
            get { return m_LinkageDevice; }
            protected set { m_LinkageDevice = value; }
        }

        /// <summary>
        /// 触发方式
        /// </summary>
        public Trigger Trigger
        {
            get { return m_Trigger; }
            protected set { m_Trigger = value; }
        }

        /// <summary>
        /// 联动的相对顺序
        /// </summary>
        public Int32 Step
        {
            get { return m_Step; }
            set 
            {
                // Only a real change of an Unchanged item moves it to Modified; Added and Deleted
                // items keep their state, so renumbering a new linkage still sends it as an
                // addition.
                if (m_Step != value)
                {
                    m_Step = value;
                    if (m_ActiveState == ItemState.Unchanged)
                    {
                        this.m_ActiveState = ItemState.Modified;
                    }
                }
            }

        }

        //由派生联动提供ID
        public virtual string ID
        {
            get { return string.Empty; }
        }

        //由派生联动提供名称
        public virtual string Name
        {
            get { return string.Empty; }
        }

        #endregion

        public virtual string GetUpdateXml()
        {
            return string.Empty;
        }

        public virtual string GetDeleteXml()
        {
            return string.Empty;
        }

        public virtual string GetLinkageString()
        {
            return String.Empty;
        }
    }
}
