/*
 * Builds three kinds of alarm linkage: camera preset, switch output and recording. Each register
 * has two paths. CreateAlarmLinkage wraps properties the caller set beforehand.
 * CreateAlarmLinkageFromDataRow rebuilds a linkage from a stored row. Every row path goes through
 * StoredRow.Read, which turns the row's id columns back into live objects from ModuleManager. The
 * register returns null instead of a linkage when a lookup finds nothing or the linkage device is
 * of the wrong class. The remaining columns are read only after that check.
 */
using System;
using System.Data;

using ICSharpCode.Core;
using TORTAVIA.NetView.Module;
using TORTAVIA.NetView.Module.Entity;

namespace ServerAlarmLinkageAddin
{
    /// <summary>
    /// 预置位联动注册：builds preset linkages from the dialog's choices or from stored rows.
    /// </summary>
    public class PresetPositionLinkageRegister : IAlarmLinkageRegister
    {
        /// <summary>
        /// Returned by ID; the three registers here use the distinct codes "1", "2" and "3".
        /// </summary>
        internal const string LinkageType = "1";

        /// <summary>
        /// Read only by CreateAlarmLinkage, which passes all four on unchecked, so set them before
        /// calling it.
        /// </summary>
        public Device AlarmDevice { get; set; }
        public FaultType AlarmType { get; set; }
        public CameraDevice Camera { get; set; }
        public Trigger Trigger { get; set; }

        public string ID
        {
            get { return LinkageType; }
        }

        public string Name
        {
            get { return ResourceService.GetString("ServerAlarmLinkageAddin.PresetPositionLinkage"); }
        }

        public AlarmLinkage CreateAlarmLinkage()
        {
            return new PresetPositionLinkage(AlarmDevice, AlarmType, Camera, Trigger);
        }

        public AlarmLinkage CreateAlarmLinkageFromDataRow(DataRow dr)
        {
            Device alarmDevice;
            FaultType alarmType;
            // The cast gives null both when Read found nothing and when the linkage device exists
            // but is not a camera; either way no linkage is built.
            CameraDevice camera = StoredRow.Read(dr, out alarmDevice, out alarmType) as CameraDevice;
            if (camera == null)
            {
                return null;
            }
            // The trigger column holds the enum's integer value. A DBNull there or in step makes
            // Convert.ToInt32 throw rather than return null.
            PresetPositionLinkage al = new PresetPositionLinkage(alarmDevice, alarmType, camera, (Trigger)Convert.ToInt32(dr["trigger"]));
            // The preset is matched by comparing each preset's ID with the preset_id column as
            // text.
            al.PresetPosition = camera.PreSetPositions.Find(p => p.ID == dr["preset_id"].ToString());
            al.Step = Convert.ToInt32(dr["step"]);
            return al;
        }
    }

    /// <summary>
    /// 开关量输出联动注册
    /// </summary>
    public class DOLinkageRegister : IAlarmLinkageRegister
    {
        internal const string LinkageType = "2";

        public Device AlarmDevice { get; set; }
        public FaultType AlarmType { get; set; }
        public DODevice DO { get; set; }
        public Trigger Trigger { get; set; }

        public string ID
        {
            get { return LinkageType; }
        }

        public string Name
        {
            get { return ResourceService.GetString("ServerAlarmLinkageAddin.DOLinkage"); }
        }

        public AlarmLinkage CreateAlarmLinkage()
        {
            return new DOLinkage(AlarmDevice, AlarmType, DO, Trigger);
        }

        public AlarmLinkage CreateAlarmLinkageFromDataRow(DataRow dr)
        {
            Device alarmDevice;
            FaultType alarmType;
            // Same pattern as the preset register, except the linkage device must be a DODevice.
            DODevice dO = StoredRow.Read(dr, out alarmDevice, out alarmType) as DODevice;
            if (dO == null)
            {
                return null;
            }
            DOLinkage al = new DOLinkage(alarmDevice, alarmType, dO, (Trigger)Convert.ToInt32(dr["trigger"]));
            // do_state holds the DIDOState integer value.
            al.DOState = (DIDOState)Convert.ToInt32(dr["do_state"]);
            al.Step = Convert.ToInt32(dr["step"]);
            return al;
        }
    }

    /// <summary>
    /// 录像联动注册
    /// </summary>
    public class RecordLinkageRegister : IAlarmLinkageRegister
    {
        internal const string LinkageType = "3";

        public Device AlarmDevice { get; set; }
        public FaultType AlarmType { get; set; }
        public CameraDevice Camera { get; set; }

        public string ID
        {
            get { return LinkageType; }
        }

        public string Name
        {
            get { return ResourceService.GetString("ServerAlarmLinkageAddin.RecordLinkage"); }
        }

        public AlarmLinkage CreateAlarmLinkage()
        {
            return new RecordLinkage(AlarmDevice, AlarmType, Camera);
        }

        public AlarmLinkage CreateAlarmLinkageFromDataRow(DataRow dr)
        {
            Device alarmDevice;
            FaultType alarmType;
            // A recording linkage has no trigger, so only the step column is read after the device
            // check.
            CameraDevice camera = StoredRow.Read(dr, out alarmDevice, out alarmType) as CameraDevice;
            if (camera == null)
            {
                return null;
            }
            RecordLinkage al = new RecordLinkage(alarmDevice, alarmType, camera);
            al.Step = Convert.ToInt32(dr["step"]);
            return al;
        }
    }

    internal static class StoredRow
    {
        /// <summary>
        /// Finds a stored record's alarm device, fault type and linkage device; gives null when any
        /// of them no longer exists.
        /// </summary>
        internal static Device Read(DataRow dr, out Device alarmDevice, out FaultType alarmType)
        {
            alarmDevice = ModuleManager.Instance.GetItem(dr["alarm_device_id"].ToString()) as Device;
            // alarmType is forced to null whenever the device is missing, so the single check
            // below covers both lookups. Fault types are found per device class, keyed by the
            // alarm_type column's text.
            alarmType = alarmDevice == null ? null : Alarm.GetFaultTypes(alarmDevice.GetType())[dr["alarm_type"].ToString()];
            if (alarmType == null)
            {
                return null;
            }
            // May still be null or a device of another class; each caller checks by casting with
            // as.
            return ModuleManager.Instance.GetItem(dr["linkage_device_id"].ToString()) as Device;
        }
    }
}
