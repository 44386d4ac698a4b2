/*
 * Defines three kinds of alarm linkage: moving a camera to a preset position, switching an output
 * on or off, and recording on a camera. Each kind ties an alarm device and fault type to a linked
 * device. Each kind gets its ID from its register's LinkageType and looks up its display Name in
 * ServerAlarmLinkageService.Registers by that ID. LinkageRecord builds the XML fields each kind
 * sends to the server: the key alone for a delete, and the key plus the step and the kind's own
 * value for an update.
 */
using System;
using System.Security;

using ICSharpCode.Core;
using TORTAVIA.NetView.Module;
using TORTAVIA.NetView.Module.Entity;

namespace ServerAlarmLinkageAddin
{
    /// <summary>
    /// 预置位联动：告警产生或消除时摄像机转到预置位
    /// </summary>
    public class PresetPositionLinkage : AlarmLinkage
    {
        /// <summary>
        /// The linked preset. Null means none is set: the linkage string is then empty and the
        /// update sends an empty preset_id.
        /// </summary>
        private PreSetPosition m_PresetPosition;

        /// <summary>
        /// The trigger is set here and becomes part of the record key. The preset is not a
        /// constructor argument, so a new linkage starts with none until PresetPosition is set.
        /// </summary>
        public PresetPositionLinkage(Device alarmDevice, FaultType alarmType, CameraDevice camera, Trigger trigger)
        {
            AlarmDevice = alarmDevice;
            AlarmType = alarmType;
            LinkageDevice = camera;
            Trigger = trigger;
        }

        /// <summary>
        /// 联动的预置位；as with Step, only a real change marks an Unchanged linkage Modified.
        /// </summary>
        public PreSetPosition PresetPosition
        {
            get { return m_PresetPosition; }
            set
            {
                if (m_PresetPosition != value)
                {
                    m_PresetPosition = value;
                    // A linkage that is already Added, Deleted or Detached keeps that state after
                    // the change.
                    if (ActiveState == ItemState.Unchanged)
                    {
                        ActiveState = ItemState.Modified;
                    }
                }
            }
        }

        public override string ID
        {
            // Every instance of this class shares this ID, and LinkageRecord writes it as
            // linkage_type.
            get { return PresetPositionLinkageRegister.LinkageType; }
        }

        public override string Name
        {
            // The name comes from the register stored under this class's ID in the service's
            // static collection.
            get { return ServerAlarmLinkageService.Registers[ID].Name; }
        }

        /// <summary>
        /// "ID Name", the label AddLinkageForm parses back; empty when no preset is set.
        /// </summary>
        public override string GetLinkageString()
        {
            // For example, a preset with ID "3" and name "Gate" gives "3 Gate".
            return m_PresetPosition == null ? String.Empty : m_PresetPosition.ID + " " + m_PresetPosition.Name;
        }

        public override string GetUpdateXml()
        {
            // With no preset set, String.Empty is passed, so the element is written as
            // <preset_id></preset_id>.
            return LinkageRecord.Update(this, "preset_id", m_PresetPosition == null ? String.Empty : m_PresetPosition.ID);
        }

        public override string GetDeleteXml()
        {
            // A delete sends only the key fields, with no step and no kind-specific value.
            return LinkageRecord.Key(this);
        }
    }

    /// <summary>
    /// 开关量输出联动：告警产生或消除时打开或关闭输出
    /// </summary>
    public class DOLinkage : AlarmLinkage
    {
        /// <summary>
        /// The output state. It is sent as its integer value in do_state.
        /// </summary>
        private DIDOState m_DOState;

        public DOLinkage(Device alarmDevice, FaultType alarmType, DODevice dO, Trigger trigger)
        {
            AlarmDevice = alarmDevice;
            AlarmType = alarmType;
            LinkageDevice = dO;
            Trigger = trigger;
        }

        /// <summary>
        /// 输出状态；as with Step, only a real change marks an Unchanged linkage Modified.
        /// </summary>
        public DIDOState DOState
        {
            get { return m_DOState; }
            set
            {
                if (m_DOState != value)
                {
                    m_DOState = value;
                    if (ActiveState == ItemState.Unchanged)
                    {
                        ActiveState = ItemState.Modified;
                    }
                }
            }
        }

        public override string ID
        {
            get { return DOLinkageRegister.LinkageType; }
        }

        public override string Name
        {
            get { return ServerAlarmLinkageService.Registers[ID].Name; }
        }

        /// <summary>
        /// The TurnOn / TurnOff text, the labels AddLinkageForm parses back.
        /// </summary>
        public override string GetLinkageString()
        {
            // Any state other than ON shows the TurnOff text.
            return ResourceService.GetString(m_DOState == DIDOState.ON ? "ServerAlarmLinkageAddin.TurnOn" : "ServerAlarmLinkageAddin.TurnOff");
        }

        public override string GetUpdateXml()
        {
            // The cast makes the element hold the enum's number. Convert.ToString on the enum
            // itself would write the member's name.
            return LinkageRecord.Update(this, "do_state", (int)m_DOState);
        }

        public override string GetDeleteXml()
        {
            return LinkageRecord.Key(this);
        }
    }

    /// <summary>
    /// 录像联动：告警时摄像机录像；no trigger, so its Trigger stays 0.
    /// </summary>
    public class RecordLinkage : AlarmLinkage
    {
        /// <summary>
        /// This constructor takes no trigger, so the key sent by LinkageRecord carries trigger 0.
        /// </summary>
        public RecordLinkage(Device alarmDevice, FaultType alarmType, CameraDevice camera)
        {
            AlarmDevice = alarmDevice;
            AlarmType = alarmType;
            LinkageDevice = camera;
        }

        public override string ID
        {
            get { return RecordLinkageRegister.LinkageType; }
        }

        public override string Name
        {
            get { return ServerAlarmLinkageService.Registers[ID].Name; }
        }

        public override string GetLinkageString()
        {
            return ResourceService.GetString("ServerAlarmLinkageAddin.VideoRecord");
        }

        public override string GetUpdateXml()
        {
            // A null valueName means nothing is appended after the step element.
            return LinkageRecord.Update(this, null, null);
        }

        public override string GetDeleteXml()
        {
            return LinkageRecord.Key(this);
        }
    }

    /// <summary>
    /// The record fields of the server's alarm-linkage requests, one element per field.
    /// </summary>
    internal static class LinkageRecord
    {
        /// <summary>
        /// The fields the server keys a record by.
        /// </summary>
        internal static string Key(AlarmLinkage al)
        {
            // The five fields are always written in this order. AlarmDevice, AlarmType and
            // LinkageDevice are dereferenced, so none may be null. The trigger is cast to int, so
            // AlarmArise gives <trigger>1</trigger>.
            return Field("alarm_device_id", al.AlarmDevice.ID)
                + Field("alarm_type", al.AlarmType.ID)
                + Field("trigger", (int)al.Trigger)
                + Field("linkage_type", al.ID)
                + Field("linkage_device_id", al.LinkageDevice.ID);
        }

        /// <summary>
        /// The key, the step and the kind's own value, if it has one.
        /// </summary>
        internal static string Update(AlarmLinkage al, string valueName, object value)
        {
            // Step comes from the base linkage. For example, a DO linkage whose state is 1 yields
            // the key, then <step>…</step>, then <do_state>1</do_state>.
            return Key(al) + Field("step", al.Step) + (valueName == null ? String.Empty : Field(valueName, value));
        }

        private static string Field(string name, object value)
        {
            // Convert.ToString turns a null object into an empty string, which gives an empty
            // element. The escape rewrites XML special characters, so the value "a<b" is written
            // as <alarm_type>a&lt;b</alarm_type>.
            return "<" + name + ">" + SecurityElement.Escape(Convert.ToString(value)) + "</" + name + ">";
        }
    }
}
